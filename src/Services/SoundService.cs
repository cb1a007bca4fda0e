/*
 * Plays two kinds of short sound, a correct or mistake tone and named game effects, by writing
 * each as a 16-bit mono PCM WAV file in StorageService.DataFolder the first time it is needed and
 * playing that file afterwards. Both methods share one MediaPlayer, so each new sound stops the
 * one before it. Sound is skipped when disabled or when the volume is zero or below, and
 * IOException while writing or opening a file is swallowed so play goes on without sound.
 */
namespace VelreRa.Services;

public sealed class SoundService
{
    readonly System.Windows.Media.MediaPlayer player = new();
    public void Play(bool enabled, double volume, bool correct)
    {
        if (!enabled || volume <= 0) return;
        try
        {
            string path = System.IO.Path.Combine(StorageService.DataFolder, correct ? "correct.wav" : "mistake.wav");
            if (!System.IO.File.Exists(path))
            {
                System.IO.Directory.CreateDirectory(StorageService.DataFolder);
                // The correct tone is 480 samples at 16000 Hz, 30 ms of 700 Hz; the mistake tone
                // is 1100 samples, about 69 ms of 180 Hz.
                int rate = 16000, n = correct ? 480 : 1100;
                using var f = System.IO.File.Create(path);
                using var w = new System.IO.BinaryWriter(f);
                // The RIFF size is 36 header bytes after it plus two bytes per sample; the fmt
                // chunk is 16 bytes: PCM, one channel, the rate, rate*2 bytes a second, 2-byte
                // blocks, 16 bits.
                w.Write(System.Text.Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + n * 2); w.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
                w.Write(System.Text.Encoding.ASCII.GetBytes("data")); w.Write(n * 2);
                // The amplitude starts at 6000 and falls linearly to zero at the last sample,
                // which keeps it well inside the short range.
                for (int i = 0; i < n; i++) w.Write((short)(Math.Sin(i * (correct ? 700 : 180) * 2 * Math.PI / rate) * 6000 * (1 - (double)i / n)));
            }
            player.Stop(); player.Open(new Uri(path)); player.Volume = Math.Clamp(volume, 0, 1); player.Play();
        }
        catch (System.IO.IOException) { }
    }
    public void Stop() => player.Stop();
    public void PlayEffect(bool enabled, double volume, string effect)
    {
        if (!enabled || volume <= 0) return;
        try
        {
            // The cached file name is the effect name plus "-v1.wav"; any unrecognised name gets
            // the 0.22-second sound.
            string path = System.IO.Path.Combine(StorageService.DataFolder, effect + "-v1.wav");
            if (!System.IO.File.Exists(path))
            {
                System.IO.Directory.CreateDirectory(StorageService.DataFolder);
                const int rate = 22050;
                // For example, player-down at 22050 Hz gives (int)(22050 * .65) = 14332 samples.
                int n = (int)(rate * (effect == "player-down" ? .65 : effect == "brute-down" ? .4 : .22));
                using var f = System.IO.File.Create(path);
                using var w = new System.IO.BinaryWriter(f);
                w.Write(System.Text.Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + n * 2);
                w.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt ")); w.Write(16);
                w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2);
                w.Write((short)2); w.Write((short)16); w.Write(System.Text.Encoding.ASCII.GetBytes("data")); w.Write(n * 2);
                // The fixed seed makes the noise, and so the file, the same every time it is
                // built.
                var rnd = new Random(41); double phase = 0;
                for (int i = 0; i < n; i++)
                {
                    double x = (double)i / n;
                    // Sin(pi*x) is zero at both ends, so the sound starts and stops without a
                    // click, and Exp(-3x) makes it fade.
                    double envelope = Math.Sin(Math.PI * x) * Math.Exp(-3 * x);
                    double hz = effect == "player-down" ? 260 - 180 * x : effect == "brute-down" ? 140 - 80 * x : 440 - 300 * x;
                    // The phase is accumulated rather than computed from i, so the falling
                    // frequency sweeps without jumps.
                    phase += hz * 2 * Math.PI / rate;
                    // The mix is at most 1 in size, so scaling by 10000 stays within a short.
                    double sample = (Math.Sin(phase) * .65 + (rnd.NextDouble() * 2 - 1) * .35) * envelope;
                    w.Write((short)(sample * 10000));
                }
            }
            player.Stop(); player.Open(new Uri(path)); player.Volume = Math.Clamp(volume, 0, 1); player.Play();
        }
        catch (System.IO.IOException) { }
    }
}
