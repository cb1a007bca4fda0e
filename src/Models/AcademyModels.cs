using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VelreRa.Models;

/// <summary>
/// The settings of one typing session. SessionEngine rejects null members, so every string and
/// list starts empty.
/// </summary>
public sealed class SessionSpec
{
    public string Text { get; set; } = "";
    public string Mode { get; set; } = "";
    public string Language { get; init; } = "English";
    public int LimitSeconds { get; set; }
    public bool RepeatUntilTime { get; init; }
    /// <summary>
    /// A repeating passage gets a Space between rounds; timed key drills set "".
    /// </summary>
    public string RepeatSeparator { get; init; } = " ";
    public bool RequireTextCompletion { get; init; }
    public bool SuddenDeath { get; set; }
    public bool Exam { get; set; }
    public bool BackspaceAllowed { get; set; } = true;
    public bool Blind { get; set; }
    public List<string> KeySequence { get; init; } = [];
    public List<string> Prompts { get; init; } = [];
    public string Game { get; set; } = "";
    public string GameCourseTrack { get; set; } = "";
    public int GameCourseStage { get; set; }
    public int CampaignLevel { get; set; }
    public string FingerCourseStageId { get; init; } = "";
    public bool FingerCourseTest { get; init; }
    public int LessonId { get; init; }
    public string AssignmentId { get; init; } = "";
    public double RequiredWpm { get; set; }
    public double RequiredKpm { get; set; }
    public double RequiredAccuracy { get; set; } = 90;
    public string ReviewWord { get; set; } = "";
}

/// <summary>
/// An unfinished session. Correct is not kept: SessionEngine.Resume rebuilds it from Typed.
/// </summary>
public sealed class SessionSnapshot
{
    public SessionSpec Spec { get; init; } = new();
    public string Typed { get; init; } = "";
    public double Elapsed { get; init; }
    public int Attempts { get; init; }
    public int Errors { get; init; }
    public int Backspaces { get; init; }
    public List<ProgressSample> Timeline { get; init; } = [];
    public List<string> MissedWords { get; init; } = [];
    public List<string> Flags { get; init; } = [];
}

/// <summary>
/// One timeline point. Its public members, in this order, are part of the result digest.
/// </summary>
public sealed class ProgressSample
{
    public double Seconds { get; init; }
    public int Correct { get; init; }
    public double Wpm { get; init; }
}

/// <summary>
/// A finished typing session. TestId and When are set here because the digest hashes them.
/// </summary>
public sealed class TestResult
{
    public string TestId { get; init; } = Guid.NewGuid().ToString("N");
    public DateTime When { get; init; } = DateTime.Now;
    public int DigestVersion { get; init; }
    public string Digest { get; set; } = "";
    public bool Verified { get; set; }
    public string Mode { get; init; } = "";
    public string Language { get; init; } = "English";
    public string TextHash { get; init; } = "";
    public string AssignmentId { get; init; } = "";
    public double Wpm { get; init; }
    public double RawWpm { get; init; }
    public double Accuracy { get; init; }
    public double Consistency { get; init; }
    public double Cps { get; init; }
    public double Kpm { get; init; }
    public int Errors { get; init; }
    public int Attempts { get; init; }
    public int CorrectCharacters { get; init; }
    public int Backspaces { get; init; }
    public int DurationSeconds { get; init; }
    public int LimitSeconds { get; init; }
    public bool BackspaceAllowed { get; init; }
    public bool Completed { get; init; }
    public bool Eligible { get; set; }
    public bool RepeatUntilTime { get; init; }
    public string RepeatSeparator { get; init; } = " ";
    public bool RequireTextCompletion { get; init; }
    public bool SuddenDeath { get; init; }
    public bool Exam { get; init; }
    public List<string> Flags { get; set; } = [];
    public List<ProgressSample> Timeline { get; set; } = [];
    public List<string> MissedWords { get; set; } = [];
}

public sealed class FingerStat
{
    public int Attempts { get; set; }
    public int Errors { get; set; }
    public double Seconds { get; set; }
}

/// <summary>
/// One learner. Key statistics are keyed by the expected character, or "key:" plus a physical key
/// token.
/// </summary>
public sealed class StudentProfile
{
    public string Id { get; init; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "Student";
    public Preferences Settings { get; init; } = new();
    public List<TestResult> History { get; init; } = [];
    public List<ArcadeResult> ArcadeHistory { get; init; } = [];
    public SessionSnapshot? Recovery { get; set; }
    public ArcadeSnapshot? ArcadeRecovery { get; set; }
    public Dictionary<string, int> KeyAttempts { get; init; } = new();
    public Dictionary<string, int> KeyMistakes { get; init; } = new();
    public Dictionary<string, int> WordMistakes { get; init; } = new();
    public Dictionary<string, int> PatternMistakes { get; init; } = new();
    public Dictionary<string, DateTime> WordReviewDue { get; init; } = new();
    public Dictionary<string, FingerStat> Fingers { get; init; } = new();
    public HashSet<int> CompletedLessonIds { get; init; } = [];
    /// <summary>
    /// Keyed "Language:level", with 1 to 3 stars.
    /// </summary>
    public Dictionary<string, int> CampaignStars { get; init; } = new();
    public List<string> Achievements { get; init; } = [];
    /// <summary>
    /// Null until the first finger-course result; FingerCourse creates it with ordinal keys.
    /// </summary>
    public Dictionary<string, FingerCourseRecord>? FingerCourseProgress { get; set; }
    public double BestWpm { get; set; }
    public double BestAccuracy { get; set; }
    public int Xp { get; set; }
    public int Level { get; set; } = 1;
    public int Streak { get; set; }
    public DateTime LastPracticeDate { get; set; }
    public int GameCoins { get; set; }
}

/// <summary>
/// Each student's own settings.
/// </summary>
public sealed class Preferences
{
    public string Language { get; set; } = "English";
    public string Theme { get; set; } = "Rose";
    public int AppearanceVersion { get; set; }
    public bool ReducedMotion { get; set; }
    public bool DyslexiaFont { get; set; }
    public double TextSize { get; set; } = 24;
    public bool Sound { get; set; } = true;
    public double Volume { get; set; } = .5;
    public bool FocusMode { get; set; }
    public bool BlindKeyboard { get; set; }
    public bool Backspace { get; set; } = true;
    public int DailyGoalMinutes { get; set; } = 10;
    public bool ReadAloud { get; set; }
    public string VoiceId { get; set; } = "";
    public int VoiceRate { get; set; }
}

/// <summary>
/// The whole data file. Loading guarantees at least one student and a matching ActiveStudentId.
/// </summary>
public sealed class AcademyData
{
    public List<StudentProfile> Students { get; init; } = [];
    public string ActiveStudentId { get; set; } = "";
    public List<SchoolClass> Classes { get; init; } = [];
    public List<Assignment> Assignments { get; init; } = [];
    /// <summary>
    /// Empty until the teacher creates a PIN.
    /// </summary>
    public string TeacherPinHash { get; set; } = "";
}

public sealed class SchoolClass
{
    public string Id { get; init; } = Guid.NewGuid().ToString("N");
    public string Name { get; init; } = "";
    public List<string> StudentIds { get; init; } = [];
}

public sealed class Assignment
{
    public string Id { get; init; } = Guid.NewGuid().ToString("N");
    public string ClassId { get; init; } = "";
    public string Name { get; init; } = "";
    public string Language { get; init; } = "English";
    public string Text { get; init; } = "";
    /// <summary>
    /// A timed exam needs a limit, so an assignment defaults to 3 minutes.
    /// </summary>
    public int Seconds { get; init; } = 180;
    public DateTime Due { get; init; } = DateTime.Today.AddDays(7);
}

public sealed class Lesson
{
    public int Id { get; init; }
    public string Title { get; init; } = "";
    public string Category { get; init; } = "";
    public string FocusKeys { get; init; } = "";
    public string Text { get; set; } = "";
    public string Language { get; set; } = "English";
    public double RequiredWpm { get; init; }
    public double RequiredAccuracy { get; init; } = 90;
    public List<string> KeySequence { get; init; } = [];
}

/// <summary>
/// Word-game settings. The defaults are a valid game, so a spec that sets only some members still
/// starts.
/// </summary>
public sealed class ArcadeSpec
{
    public string Mode { get; init; } = "Meteor Defence";
    public string Language { get; init; } = "English";
    public string Difficulty { get; init; } = "Gentle";
    public string Scope { get; init; } = "Words";
    public string CustomKeys { get; init; } = "";
    public int Seconds { get; init; } = 90;
    public int Seed { get; init; }
}

public sealed class WordTarget
{
    public int Id { get; init; }
    public string Word { get; init; } = "";
    public double Born { get; init; }
    public double Deadline { get; init; }
    /// <summary>
    /// The lane centre as a fraction of the width, 0 to 1.
    /// </summary>
    public double X { get; init; }
    public bool Brute { get; init; }
}

public sealed class ArcadeSnapshot
{
    public ArcadeSpec Spec { get; init; } = new();
    public double Elapsed { get; init; }
    public int Attempts { get; init; }
    public int Errors { get; init; }
    public int Cleared { get; init; }
    public int Missed { get; init; }
    public int Score { get; init; }
    public int Combo { get; init; }
    public int BestCombo { get; init; }
    public int SpawnIndex { get; init; }
    public int? SelectedId { get; init; }
    public string Prefix { get; init; } = "";
    public double NextSpawn { get; init; }
    public double RevealUntil { get; init; }
    public int Hints { get; init; }
    public List<WordTarget> Targets { get; init; } = [];
    public List<string> MissedWords { get; init; } = [];
}

public sealed class ArcadeResult
{
    public DateTime When { get; init; } = DateTime.Now;
    public ArcadeSpec Spec { get; init; } = new();
    public int Score { get; init; }
    public int Cleared { get; init; }
    public int Missed { get; init; }
    public int Attempts { get; init; }
    public int Errors { get; init; }
    public int BestCombo { get; init; }
    public int DurationSeconds { get; init; }
    public int Hints { get; init; }
    public int Coins { get; init; }
    public int Stars { get; init; }
    public bool Completed { get; init; }
    public bool PlayerDefeated { get; init; }
    public bool Recovered { get; init; }
    public bool Assisted { get; set; }
    public List<string> MissedWords { get; init; } = [];
    /// <summary>
    /// The engine's formula: 100 with no attempts.
    /// </summary>
    [JsonIgnore] public double Accuracy => Attempts == 0 ? 100 : 100.0 * (Attempts - Errors) / Attempts;
    /// <summary>
    /// Games with the same settings share one personal best.
    /// </summary>
    [JsonIgnore] public string BoardKey => string.Join("|", Spec.Mode, Spec.Language, Spec.Difficulty, Spec.Scope, Spec.CustomKeys, Spec.Seconds);
}
