/*
 * xUnit checks for SessionEngine: result digests, snapshot resume, backspace rules, sudden death,
 * timed completion, eligibility, finger-course records, and the practice minutes and streak worked
 * out from history.
 */
using System.Text.Json;
using VelreRa.Models;
using VelreRa.Services;
using Xunit;

namespace VelreRa.Tests;

public class SessionEngineTests
{
    /// <summary>
    /// Key i goes in at i * gap seconds, so the last key of n lands at (n - 1) * gap.
    /// </summary>
    static SessionEngine Typed(SessionSpec spec, string text, double gap = 1)
    {
        var engine = new SessionEngine(spec);
        for (int i = 0; i < text.Length; i++) engine.Insert(text[i], i * gap);
        return engine;
    }

    [Fact]
    public void FinishedResultDigestChecksAlsoAfterJsonRoundTrip()
    {
        // The x stands where the space is expected, so the session counts an error but still
        // completes.
        var result = Typed(new SessionSpec { Text = "ab cd", Mode = "Digest QA" }, "abxcd", 1.5).Result();
        Assert.True(result.Completed);
        Assert.True(SessionEngine.CheckDigest(result));
        var copy = JsonSerializer.Deserialize<TestResult>(JsonSerializer.Serialize(result))!;
        Assert.True(SessionEngine.CheckDigest(copy));
        Assert.Equal(result.TestId, copy.TestId);
        // A result whose Mode differs from the one the digest was made for fails the check.
        Assert.False(SessionEngine.CheckDigest(new TestResult { DigestVersion = 3, Digest = copy.Digest, Mode = "changed" }));
    }

    [Fact]
    public void UnfinishedSessionResumesFromItsSavedSnapshotAsRecoveredPractice()
    {
        // The repeating text is "ab ab…", so x at index 3 is wrong where a is expected: 3 correct,
        // 1 error, and the last key lands at 3 seconds.
        var engine = Typed(new SessionSpec { Text = "ab", LimitSeconds = 60, RepeatUntilTime = true }, "ab x");
        var saved = JsonSerializer.Deserialize<SessionSnapshot>(JsonSerializer.Serialize(engine.Snapshot()))!;
        var resumed = SessionEngine.Resume(saved);
        Assert.Equal(("ab x", 3, 1, 3.0), (resumed.Typed, resumed.Correct, resumed.Errors, resumed.Elapsed));
        Assert.Equal('b', resumed.TargetAt(resumed.TypedLength));
        Assert.Contains("Recovered session", resumed.Flags);
        // A snapshot with more errors than attempts is rejected.
        Assert.Throws<ArgumentException>(() => SessionEngine.Resume(new SessionSnapshot { Spec = saved.Spec, Typed = "ab", Attempts = 2, Errors = 3, Elapsed = 1 }));
        // A snapshot whose Elapsed has reached LimitSeconds is rejected too.
        Assert.Throws<ArgumentException>(() => SessionEngine.Resume(new SessionSnapshot { Spec = saved.Spec, Typed = "ab", Attempts = 2, Elapsed = 60 }));
    }

    [Fact]
    public void SessionRulesDecideCompletionAndCorrection()
    {
        var locked = Typed(new SessionSpec { Text = "abc", BackspaceAllowed = false }, "ax");
        // The argument of Backspace is the time; with backspace turned off the typed text stays.
        locked.Backspace(3);
        Assert.Equal("ax", locked.Typed);
        var open = Typed(new SessionSpec { Text = "abc" }, "ax");
        open.Backspace(3);
        // The error stays counted after the x is erased, and the backspace is counted once.
        Assert.Equal(("a", 1, 1, 1), (open.Typed, open.Correct, open.Errors, open.Backspaces));
        var sudden = Typed(new SessionSpec { Text = "abc", SuddenDeath = true }, "ax");
        Assert.True(sudden.Finished && !sudden.Completed);
        // Only half the text is typed when the 3-second limit runs out, so the session ends
        // without completing.
        var mission = Typed(new SessionSpec { Text = "abcdef", LimitSeconds = 3, RequireTextCompletion = true }, "abc");
        mission.Tick(3);
        Assert.True(mission.Finished && !mission.Completed);
        // Thirty keys 0.2 s apart span 5.8 s and give an ineligible result; 1 s apart they span 29
        // s and give an eligible one.
        var short1 = Typed(new SessionSpec { Text = new string('a', 30) }, new string('a', 30), .2).Result();
        var long1 = Typed(new SessionSpec { Text = new string('a', 30) }, new string('a', 30)).Result();
        Assert.False(short1.Eligible);
        Assert.True(long1.Eligible);
        // A key sequence cannot be combined with a repeating timed text.
        Assert.Throws<ArgumentException>(() => new SessionEngine(new SessionSpec { Text = "x y", KeySequence = ["F1", "F2"], LimitSeconds = 60, RepeatUntilTime = true }));
    }

    [Fact]
    public void FingerStagePracticeAndFullLengthTestPassButAnEarlyTestFinishDoesNot()
    {
        var profile = new StudentProfile();
        var stage = FingerCourse.Stages("English")[0];
        var practice = FingerCourse.BuildSpec(stage);
        var engine = new SessionEngine(practice);
        for (double t = 0; !engine.Finished; t += .2) engine.Insert(engine.TargetAt(engine.TypedLength), t);
        Assert.True(FingerCourse.Record(profile, practice, engine.Result()));
        Assert.True(FingerCourse.Progress(profile, stage).PracticeCompleted);
        foreach (var early in new[] { true, false })
        {
            var test = FingerCourse.BuildSpec(stage, true, 60);
            engine = new SessionEngine(test);
            // Keys go in every 0.2 s until just before the 60-second limit; ending early then
            // fails the test, while letting the time run out passes it.
            for (double t = 0; t < 59.9; t += .2) engine.Insert(engine.TargetAt(engine.TypedLength), t);
            if (early) engine.End(false); else engine.Tick(60);
            Assert.Equal(!early, FingerCourse.Record(profile, test, engine.Result()));
            Assert.Equal(!early, FingerCourse.Progress(profile, stage).TestPassed);
        }
    }

    [Fact]
    public void PracticeMinutesAndStreakCountOnlyRealRecentPractice()
    {
        var today = new DateTime(2026, 12, 13);
        var profile = new StudentProfile { LastPracticeDate = today.AddDays(-1), Streak = 4 };
        profile.History.Add(new TestResult { When = today.AddHours(9), Attempts = 20, DurationSeconds = 90 });
        profile.History.Add(new TestResult { When = today.AddHours(10), Attempts = 19, DurationSeconds = 600 });
        profile.ArcadeHistory.Add(new ArcadeResult { When = today.AddHours(11), Attempts = 40, DurationSeconds = 150 });
        // The 90 s and 150 s entries make 240 s, 4 minutes; the 600-second entry with 19 attempts
        // does not count.
        Assert.Equal(4, LearningInsights.MinutesOn(profile, today));
        Assert.Equal(4, LearningInsights.CurrentStreak(profile, today));
        // Practice yesterday keeps the streak of 4 today, but two days after the last practice it
        // is 0.
        Assert.Equal(0, LearningInsights.CurrentStreak(profile, today.AddDays(1)));
    }
}
