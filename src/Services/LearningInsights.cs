/*
 * Summarises a student's practice: minutes practised on a given day, whether the stored streak is
 * still current, and one advice line for a finished test. MinutesOn and CurrentStreak read the
 * profile's history and dates, while Advice compares a result with its session's targets.
 */
using System;
using System.Linq;
using VelreRa.Models;
namespace VelreRa.Services;
public static class LearningInsights
{
    /// <summary>
    /// Only records with at least 20 attempts count. For example, 900 s of lessons plus 300 s of
    /// arcade play on that day gives 1200 / 60 = 20.0 minutes.
    /// </summary>
    public static double MinutesOn(StudentProfile p,DateTime date)=>(p.History.Where(r=>r.When.Date==date.Date&&r.Attempts>=20).Sum(r=>r.DurationSeconds)+p.ArcadeHistory.Where(r=>r.When.Date==date.Date&&r.Attempts>=20).Sum(r=>r.DurationSeconds))/60.0;
    /// <summary>
    /// The stored streak holds only if the last practice was today or yesterday; any other date,
    /// including a later one, gives 0.
    /// </summary>
    public static int CurrentStreak(StudentProfile p,DateTime today)=>p.LastPracticeDate.Date>=today.Date.AddDays(-1)&&p.LastPracticeDate.Date<=today.Date?p.Streak:0;
    /// <summary>
    /// The checks run in priority order and the first match wins, so an unfinished run is reported
    /// before accuracy, and accuracy before speed.
    /// </summary>
    public static string Advice(TestResult r,SessionSpec spec)
    {
        if(!r.Completed&&spec.SuddenDeath&&r.Errors>0)return"Slow down and rebuild a clean rhythm. Try a short practice with Backspace before sudden death.";
        if(!r.Completed&&spec.RequireTextCompletion)return"The passage was not finished. Try an easier stage or practise the same text with Backspace.";
        // The bar is never below 95: a session that asks for 90 is still held to 95.
        if(r.Accuracy<Math.Max(95,spec.RequiredAccuracy))return"Accuracy first: relax your hands, slow down, and retry the missed words before chasing a faster score.";
        if(r.Wpm<spec.RequiredWpm||r.Kpm<spec.RequiredKpm)return"Your accuracy is on track. Repeat this passage and build a steady pace towards the speed goal.";
        // Attempts/5 uses integer division, so 40 attempts need more than 8 backspaces, and fewer
        // than 20 attempts need at least 4.
        if(r.Backspaces>r.Attempts/5&&r.Backspaces>3)return"Good recovery. Use the highlighted next key and finger guide to reduce corrections on your next attempt.";
        return"Keep this clean rhythm. Try the next lesson or a short blind-keyboard session, and take regular breaks.";
    }
}
