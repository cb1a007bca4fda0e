/*
 * Tracks one typing session against a SessionSpec. Each keystroke goes through Insert or
 * Backspace, which first call Tick to advance the clock, then compare the character with TargetAt
 * and update the counters, the typed buffer and the per-second Timeline. The session ends once,
 * through End: when the text is fully typed, when a wrong key is hit under sudden death, or when
 * the time limit passes. Result turns the counters into a TestResult sealed with a SHA-256 digest,
 * Snapshot and Resume save and rebuild an unfinished session, and GhostAt replays an earlier
 * result's pace.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using VelreRa.Models;

namespace VelreRa.Services;

public sealed class SessionEngine
{
    readonly StringBuilder typed = new();
    /// <summary>
    /// Cached string form of typed; every change to typed sets this to null so that Typed rebuilds
    /// it on the next read.
    /// </summary>
    string typedCache = "";
    /// <summary>
    /// Elapsed value at the last Insert, used to measure the gap passed to Attempted.
    /// </summary>
    double previousAttempt;
    public SessionSpec Spec { get; }
    public string Typed => typedCache ??= typed.ToString();
    public int TypedLength => typed.Length;
    public char TypedAt(int index) => typed[index];
    /// <summary>
    /// Returns the last count characters, or fewer if less has been typed: count 3 on "hello" gives
    /// "llo".
    /// </summary>
    public string TypedTail(int count) => typed.ToString(
        Math.Max(0, typed.Length - count), Math.Min(count, typed.Length));
    public int Revision { get; private set; }
    public int Attempts { get; private set; }
    public int Errors { get; private set; }
    public int Backspaces { get; private set; }
    public int Correct { get; private set; }
    public double Elapsed { get; private set; }
    public bool Started => Attempts > 0;
    public bool Finished { get; private set; }
    public bool Completed { get; private set; }
    public bool Repeating => Spec.RepeatUntilTime && Spec.LimitSeconds > 0;
    /// <summary>
    /// A separator goes between repeats only when the text does not already end in whitespace:
    /// "cat" with " " gives a cycle of 4 (c, a, t, space), while "cat " stays at 4 with no extra
    /// separator.
    /// </summary>
    public int CycleLength => Spec.Text.Length +
        (Repeating && !char.IsWhiteSpace(Spec.Text[^1]) ? Spec.RepeatSeparator.Length : 0);
    public bool HasTarget => Spec.Text.Length > 0 &&
        (Repeating || typed.Length < Spec.Text.Length);
    public char TargetAt(int position)
    {
        if (position < 0 || Spec.Text.Length == 0) return '\0';
        // With "cat" repeating every 4 positions, position 5 maps to index 1, 'a', and position 3
        // maps to index 3, the separator.
        int index = Repeating ? position % CycleLength : position;
        if (index >= Spec.Text.Length)
            return Repeating && Spec.RepeatSeparator.Length > 0 ? Spec.RepeatSeparator[index - Spec.Text.Length] : '\0';
        return Spec.Text[index];
    }

    /// <summary>
    /// Returns "" outside the sequence; when repeating, the constructor has made the text one
    /// placeholder per key, so key indices line up with TargetAt positions.
    /// </summary>
    public string TargetKeyAt(int position) =>
        position < 0 || Spec.KeySequence.Count == 0 || (!Repeating && position >= Spec.KeySequence.Count)
            ? ""
            : Spec.KeySequence[
                Repeating ? position % Spec.KeySequence.Count : position];

    public string ExpectedWordAt(int position)
    {
        // No word is reported for key practice, for whitespace, or for positions past the text, so
        // the index below always falls inside Spec.Text.
        if (Spec.KeySequence.Count > 0 || char.IsWhiteSpace(TargetAt(position)) ||
            TargetAt(position) == '\0') return "";
        int index = Repeating ? position % CycleLength : position;
        // Scans back and forward to whitespace; in "the cat", position 5 gives start 4 and end 7,
        // so "cat". Words longer than 64 characters yield "".
        int start = index; while (start > 0 && !char.IsWhiteSpace(Spec.Text[start - 1])) { if (index - start >= 64) return ""; start--; }
        int end = index; while (end < Spec.Text.Length && !char.IsWhiteSpace(Spec.Text[end])) { if (end - start >= 64) return ""; end++; }
        return Spec.Text[start..end];
    }
    public List<string> Flags { get; } = [];
    public HashSet<string> MissedWords { get; } = [];
    public List<ProgressSample> Timeline { get; } = [];
    public event Action<char, bool, double>? Attempted;

    public SessionEngine(SessionSpec spec)
    {
        // LimitSeconds 0 means no time limit; repeating requires a limit and no prompts.
        if (spec is null || spec.Text is null || spec.LimitSeconds < 0 || spec.LimitSeconds > 10800 ||
            spec.RepeatSeparator is not ("" or " ") || spec.KeySequence is null ||
            spec.Prompts is null || spec.GameCourseTrack is null ||
            spec.FingerCourseStageId is null || spec.GameCourseStage is < 0 or > 12 ||
            (spec.RepeatUntilTime && (spec.LimitSeconds == 0 || spec.Prompts.Count > 0)))
            throw new ArgumentException("Invalid typing-session settings.");
        Spec = spec;
        // Spec is the caller's object, so the normalized text is written back into it.
        Spec.Text = Normalize(spec.Text);
        if (Spec.RepeatUntilTime && Spec.KeySequence.Count > 0)
        {
            // Each key needs exactly one 'x' placeholder so that text positions and key positions
            // stay equal.
            if (Spec.RepeatSeparator.Length > 0 || Spec.Text.Length != Spec.KeySequence.Count ||
                Spec.Text.Any(c => c != 'x') || Spec.KeySequence.Any(string.IsNullOrWhiteSpace))
                throw new ArgumentException("Timed physical-key practice needs one placeholder per key and no repeat separator.");
        }
        if (Spec.KeySequence.Count > 0) Flag("Physical-key practice");
        // Checked after normalization, once the text is final.
        if (Spec.RepeatUntilTime && Spec.Text.Length == 0) throw new ArgumentException("Add practice text first.");
    }

    /// <summary>
    /// "a\r\nb\rc" becomes "a\nb\nc": pairs are replaced first so that they do not become two
    /// newlines.
    /// </summary>
    public static string Normalize(string s) => s.Replace("\r\n", "\n").Replace('\r', '\n');

    public double Accuracy => Attempts == 0 ? 100.0 : 100.0 * (Attempts - Errors) / Attempts;
    /// <summary>
    /// Elapsed is floored at one second so that rates do not divide by zero or spike in the first
    /// second; 50 correct characters in 30 s gives 50 / 5 / 0.5 = 20 WPM.
    /// </summary>
    public double Minutes => Math.Max(1, Elapsed) / 60.0;
    public double Wpm => Correct / 5.0 / Minutes;
    public double RawWpm => Attempts / 5.0 / Minutes;
    public double Kpm => Attempts / Minutes;
    /// <summary>
    /// Timed repeating sessions measure progress by time, other sessions by correct characters over
    /// text length.
    /// </summary>
    public double Progress => Repeating ? Math.Clamp(Elapsed / Spec.LimitSeconds, 0, 1)
        : Spec.Text.Length == 0 ? 0 : (double)Correct / Spec.Text.Length;
    public bool Insert(char c, double elapsed)
    {
        if (!double.IsFinite(elapsed) || elapsed < 0) return false;
        // Tick runs first, so a key that arrives after the limit ends the session and is rejected.
        // Before the first attempt, Tick does nothing, so the first key leaves Elapsed unchanged.
        Tick(elapsed);
        if (Finished || !HasTarget) return false;
        char expected = TargetAt(typed.Length);
        bool good = c == expected;
        // The gap is clamped to between 30 ms and 5 s, so the first key or a long pause still
        // reports a bounded interval.
        double gap = Math.Clamp(Elapsed - previousAttempt, .030, 5);
        previousAttempt = Elapsed;
        Attempts++;
        // Wrong characters are still appended; only Errors and MissedWords record the miss.
        if (good) Correct++; else { Errors++; string word = ExpectedWordAt(typed.Length); if (word.Length > 0) MissedWords.Add(word); }
        typed.Append(c); typedCache = null; Revision++;
        Attempted?.Invoke(expected, good, gap);
        if (!good && Spec.SuddenDeath) End(false);
        else if (!Repeating && typed.Length >= Spec.Text.Length) End(true);
        return good;
    }
    public void Backspace(double elapsed)
    {
        if (!double.IsFinite(elapsed) || elapsed < 0) return;
        Tick(elapsed);
        if (Finished || !Spec.BackspaceAllowed || typed.Length == 0) return;
        // Correct drops only if the removed character had matched its target; Attempts and Errors
        // stay, so accuracy keeps the mistake.
        if (typed[^1] == TargetAt(typed.Length - 1)) Correct--; Backspaces++; typed.Length--;
        typedCache = null; Revision++;
    }
    public void Flag(string reason) { if (!Flags.Contains(reason)) Flags.Add(reason); }
    public void Tick(double elapsed)
    {
        if (Finished || !Started || !double.IsFinite(elapsed) || elapsed < 0) return;
        // Elapsed never goes backward and stops at the limit.
        Elapsed = Math.Max(Elapsed, Spec.LimitSeconds > 0
            ? Math.Min(Spec.LimitSeconds, elapsed)
            : elapsed);
        // Adds at most one sample per second of elapsed time; the first sample is taken as soon as
        // the timeline is empty.
        if (Started && (Timeline.Count == 0 || Elapsed - Timeline[^1].Seconds >= 1))
            Timeline.Add(new ProgressSample { Seconds = Elapsed, Correct = Correct, Wpm = Wpm });
        // Uses the raw elapsed value, so reaching the limit ends the session. It counts as
        // complete unless text completion is required and text remains.
        if (Started && Spec.LimitSeconds > 0 && elapsed >= Spec.LimitSeconds)
            End(!Spec.RequireTextCompletion ||
                typed.Length >= Spec.Text.Length);
    }
    public void End(bool completed)
    {
        if (Finished) return;
        Completed = completed; Finished = true;
        var final = new ProgressSample { Seconds = Elapsed, Correct = Correct, Wpm = Wpm };
        // The final sample replaces a sample with the same timestamp instead of duplicating it.
        if (Timeline.Count > 0 && Timeline[^1].Seconds == Elapsed) Timeline[^1] = final;
        else Timeline.Add(final);
    }
    public double Consistency
    {
        get
        {
            var rates = new List<double>(); double last = 0; int lastCorrect = 0;
            foreach (var t in Timeline)
            {
                double span = t.Seconds - last;
                // Intervals under half a second are skipped but still move the baseline;
                // backspaced drops count as rate 0.
                if (span >= .5) rates.Add(Math.Max(0, t.Correct - lastCorrect) / span);
                last = t.Seconds;
                lastCorrect = t.Correct;
            }
            if (rates.Count < 2 || rates.Average() <= 0) return 0;
            double avg = rates.Average();
            // Scores 100 times one minus the population coefficient of variation: rates 4 and 6
            // give an average of 5 and a deviation of 1, so 80.
            return Math.Clamp(100 * (1 - Math.Sqrt(rates.Average(x => (x - avg) * (x - avg))) / avg), 0, 100);
        }
    }
    public TestResult Result()
    {
        var r = new TestResult { DigestVersion = 3, RepeatUntilTime = Repeating, RepeatSeparator = Spec.RepeatSeparator, RequireTextCompletion = Spec.RequireTextCompletion, SuddenDeath = Spec.SuddenDeath, Exam = Spec.Exam, Mode = Spec.Mode, Language = Spec.Language, TextHash = Hash(Spec.Text), AssignmentId = Spec.AssignmentId, Wpm = Wpm, RawWpm = RawWpm, Accuracy = Accuracy, Consistency = Consistency, Cps = Attempts / Math.Max(1, Elapsed), Kpm = Kpm, Errors = Errors, Attempts = Attempts, CorrectCharacters = Correct, Backspaces = Backspaces, DurationSeconds = (int)Math.Ceiling(Elapsed), LimitSeconds = Spec.LimitSeconds, BackspaceAllowed = Spec.BackspaceAllowed, Completed = Completed };
        // Any flag, including physical-key practice or a recovered session, makes the result
        // ineligible.
        r.Eligible = Completed && Elapsed >= 15 && Attempts >= 20 && Flags.Count == 0;
        // The digest is computed last, after Eligible, Flags, Timeline and MissedWords are set,
        // since all of them are hashed.
        r.Flags = [.. Flags]; r.Timeline = [.. Timeline.Select(Copy)]; r.MissedWords = [.. MissedWords.OrderBy(w => w, StringComparer.Ordinal)]; r.Verified = false; r.Digest = ResultDigest(r);
        return r;
    }
    /// <summary>
    /// Copies each sample so that results and snapshots do not share sample objects with the
    /// engine.
    /// </summary>
    static ProgressSample Copy(ProgressSample s) => new() { Seconds = s.Seconds, Correct = s.Correct, Wpm = s.Wpm };
    /// <summary>
    /// Correct is not saved; Resume recomputes it from Typed. Spec is passed by reference.
    /// </summary>
    public SessionSnapshot Snapshot() => new() { Spec = Spec, Typed = Typed, Elapsed = Elapsed, Attempts = Attempts, Errors = Errors, Backspaces = Backspaces, Timeline = [.. Timeline.Select(Copy)], MissedWords = [.. MissedWords], Flags = [.. Flags] };
    public static SessionEngine Resume(SessionSnapshot s)
    {
        // Every typed character needs an attempt behind it, and a saved clock at or past the limit
        // means the session had already ended.
        if (s is null || s.Spec is null || s.Typed is null || s.Timeline is null ||
            s.MissedWords is null || s.Flags is null || !double.IsFinite(s.Elapsed) ||
            s.Elapsed < 0 || (s.Attempts == 0 && s.Elapsed != 0) ||
            (s.Spec.LimitSeconds > 0 && s.Elapsed >= s.Spec.LimitSeconds) ||
            s.Attempts < 0 || s.Errors < 0 || s.Errors > s.Attempts ||
            s.Backspaces < 0 || s.Typed.Length > s.Attempts ||
            s.Typed.Length > 1000000 || s.Timeline.Any(t =>
                t is null || !double.IsFinite(t.Seconds) || !double.IsFinite(t.Wpm) ||
                t.Seconds < 0 || t.Seconds > s.Elapsed || t.Correct < 0 || t.Correct > s.Attempts))
            throw new ArgumentException("Invalid saved typing session.");
        // Going through the constructor validates and normalizes the spec again and re-adds its
        // flags.
        var engine = new SessionEngine(s.Spec);
        if (!engine.Repeating && s.Typed.Length >= s.Spec.Text.Length)
            throw new ArgumentException("Saved session has no remaining text.");
        engine.typed.Append(s.Typed);
        engine.typedCache = null;
        // previousAttempt resumes at the saved time, so the first gap is measured from there.
        engine.Elapsed = s.Elapsed; engine.Attempts = s.Attempts; engine.Errors = s.Errors; engine.Backspaces = s.Backspaces; engine.previousAttempt = s.Elapsed;
        // Correct is rebuilt by comparing each saved character with its target.
        for (int i = 0; i < s.Typed.Length; i++) if (s.Typed[i] == engine.TargetAt(i)) engine.Correct++;
        // "Recovered session" is always added, so a resumed session is never eligible.
        engine.Timeline.AddRange(s.Timeline.Select(Copy)); engine.MissedWords.UnionWith(s.MissedWords); foreach (var f in s.Flags) engine.Flag(f); engine.Flag("Recovered session");
        return engine;
    }
    /// <summary>
    /// Uppercase hex SHA-256 of the UTF-8 bytes, 64 characters long.
    /// </summary>
    public static string Hash(string s) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(s)));
    /// <summary>
    /// The field set depends on DigestVersion: 1 joins values with "|" using invariant round-trip
    /// formatting, 2 hashes JSON, and 3 adds RepeatSeparator. Anonymous property order fixes the
    /// JSON text, so reordering changes every digest. Unknown versions give "".
    /// </summary>
    public static string ResultDigest(TestResult r) => r.DigestVersion switch
    {
        1 => Hash(string.Join("|", r.TestId, r.When.ToString("O", System.Globalization.CultureInfo.InvariantCulture), r.Mode, r.Language, r.TextHash, r.AssignmentId, r.Wpm.ToString("R", System.Globalization.CultureInfo.InvariantCulture), r.RawWpm.ToString("R", System.Globalization.CultureInfo.InvariantCulture), r.Accuracy.ToString("R", System.Globalization.CultureInfo.InvariantCulture), r.Attempts, r.Errors, r.CorrectCharacters, r.Backspaces, r.DurationSeconds, r.LimitSeconds, r.BackspaceAllowed, r.Completed, r.Eligible, string.Join(";", r.Flags))),
        3 => Hash(JsonSerializer.Serialize(new { digestVersion = r.DigestVersion, r.TestId, when = r.When.ToUniversalTime().Ticks, r.Mode, r.Language, r.TextHash, r.AssignmentId, r.Wpm, r.RawWpm, r.Accuracy, r.Consistency, r.Cps, r.Kpm, r.Errors, r.Attempts, r.CorrectCharacters, r.Backspaces, r.DurationSeconds, r.LimitSeconds, r.BackspaceAllowed, r.Completed, r.Eligible, r.RepeatUntilTime, r.RepeatSeparator, r.RequireTextCompletion, r.SuddenDeath, r.Exam, r.Flags, r.Timeline, r.MissedWords })),
        2 => Hash(JsonSerializer.Serialize(new { digestVersion = r.DigestVersion, r.TestId, when = r.When.ToUniversalTime().Ticks, r.Mode, r.Language, r.TextHash, r.AssignmentId, r.Wpm, r.RawWpm, r.Accuracy, r.Consistency, r.Cps, r.Kpm, r.Errors, r.Attempts, r.CorrectCharacters, r.Backspaces, r.DurationSeconds, r.LimitSeconds, r.BackspaceAllowed, r.Completed, r.Eligible, r.RepeatUntilTime, r.RequireTextCompletion, r.SuddenDeath, r.Exam, r.Flags, r.Timeline, r.MissedWords })),
        _ => "" };
    /// <summary>
    /// An empty digest never passes, so unknown versions always fail.
    /// </summary>
    public static bool CheckDigest(TestResult r) => !string.IsNullOrEmpty(r.Digest) && r.Digest == ResultDigest(r);
    /// <summary>
    /// Interpolates the correct-character count of an earlier result at the given time: samples (1
    /// s, 5) and (2 s, 12) at 1.5 s give 5 + 7 × 0.5 = 8.5. Before the first sample it interpolates
    /// from (0, 0), and past the last sample it returns the final count.
    /// </summary>
    public static double GhostAt(TestResult ghost, double elapsed)
    {
        if (ghost is null || ghost.Timeline.Count == 0) return 0;
        var next = ghost.Timeline.FirstOrDefault(x => x.Seconds >= elapsed);
        if (next is null) return ghost.Timeline[^1].Correct;
        var prev = ghost.Timeline.LastOrDefault(x => x.Seconds < next.Seconds);
        double a = prev?.Seconds ?? 0, b = prev?.Correct ?? 0;
        return b + (next.Correct - b) * Math.Clamp((elapsed - a) / Math.Max(.001, next.Seconds - a), 0, 1);
    }
}

/// <summary>
/// Positional record, so Id, Name and Languages are init-only and compared by value.
/// </summary>
public record OfflineVoice(string Id, string Name, string Languages);
