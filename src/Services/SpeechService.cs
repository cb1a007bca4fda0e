/*
 * Reads text aloud through the Windows SAPI voice COM object, created by late binding. The Voices
 * property creates that shared speaker on first access and caches the voice list. Read depends on
 * that list: it picks a voice, applies the preferences and speaks. Stop and Dispose reuse the same
 * speaker, and every COM object that is fetched is released in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace VelreRa.Services
{
    public sealed class SpeechService : IDisposable
    {
        private dynamic? speaker;
        private List<OfflineVoice>? voices;

        /// <summary>
        /// Only COM wrappers are released; null and ordinary objects are ignored.
        /// </summary>
        private static void Release(object? value)
        {
            if (value is not null && Marshal.IsComObject(value))
            {
                Marshal.ReleaseComObject(value);
            }
        }

        public IReadOnlyList<OfflineVoice> Voices
        {
            get
            {
                // The list is built once, so an empty or partial result from a failed first
                // attempt stays cached and is never retried.
                if (voices is not null) return voices;
                voices = new List<OfflineVoice>();
                try
                {
                    Type? type = Type.GetTypeFromProgID("SAPI.SpVoice");
                    if (type is null) return voices;
                    speaker = Activator.CreateInstance(type);
                    if (speaker == null) return voices;
                    dynamic collection = speaker.GetVoices();
                    try
                    {
                        for (int i = 0; i < (int)collection.Count; i++)
                        {
                            dynamic item = collection.Item(i);
                            try
                            {
                                voices.Add(new OfflineVoice((string)item.Id, (string)item.GetDescription(), (string)item.GetAttribute("Language")));
                            }
                            finally { Release(item); }
                        }
                    }
                    finally { Release(collection); }
                }
                catch (Exception ex) when (ex is COMException || ex is InvalidOperationException || ex is InvalidCastException)
                {
                    // On failure the speaker is dropped, so Read later returns false, while any
                    // voices read before the error are kept.
                    Release(speaker);
                    speaker = null;
                }
                return voices;
            }
        }

        private static bool UrduVoice(OfflineVoice v)
        {
            // Languages is a semicolon-separated list; each entry is trimmed and stripped of
            // leading zeros, so "0420" matches "420".
            return v.Languages.Split(';').Any(s => s.Trim().TrimStart('0').Equals("420", StringComparison.OrdinalIgnoreCase) || s.Trim().TrimStart('0').Equals("820", StringComparison.OrdinalIgnoreCase));
        }

        public bool Read(string text, string language, Models.Preferences p)
        {
            try
            {
                IReadOnlyList<OfflineVoice> all = Voices;
                // Only the language "Urdu" filters; any other value keeps every voice.
                List<OfflineVoice> candidates = all.Where(v => language != "Urdu" || UrduVoice(v)).ToList();
                // Falls back to the first candidate when the saved VoiceId is not among them.
                OfflineVoice? voice = candidates.FirstOrDefault(v => v.Id == p.VoiceId) ?? candidates.FirstOrDefault();
                if (voice is null || speaker is null) return false;

                dynamic voices = speaker.GetVoices();
                try
                {
                    // The index comes from the cached list, so it assumes a fresh GetVoices
                    // returns voices in the same order.
                    dynamic selected = voices.Item(all.ToList().IndexOf(voice));
                    try
                    {
                        speaker.Voice = selected;
                        speaker.Rate = Math.Clamp(p.VoiceRate, -2, 5);
                        // A volume from 0 to 1 becomes 0 to 100, e.g. 0.75 gives 75.
                        speaker.Volume = (int)(Math.Clamp(p.Volume, 0, 1) * 100);
                    }
                    finally { Release(selected); }
                }
                finally { Release(voices); }
                // Only the first 350 characters are spoken.
                speaker.Speak(text.Length > 350 ? text[..350] : text, 3);
                return true;
            }
            catch (Exception ex) when (ex is COMException || ex is InvalidOperationException || ex is InvalidCastException) { return false; }
        }

        public void Stop()
        {
            // Does nothing if Voices was never read or failed, since speaker is then null.
            try { if (speaker != null) speaker.Speak("", 3); }
            catch (COMException) { }
        }

        public void Dispose() {
            // Stops before releasing the speaker; clearing voices lets a later Voices access
            // rebuild both.
            Stop();
            Release(speaker);
            speaker = null;
            voices = null;
        }
    }
}
