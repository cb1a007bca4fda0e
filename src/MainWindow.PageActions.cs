/*
 * Turns page controls into actions on the main window. It filters lessons into a labelled list and
 * builds SessionSpec objects for timed, word-count, ghost-race, custom-text and periodic challenge
 * sessions, each of which is passed to Start. It also manages classes, class membership, a teacher
 * PIN gate and assignments in the shared data. Each of those data changes is followed by Save, and
 * most are then redrawn through ShowClassroom.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VelreRa.Models;
using VelreRa.Services;
using VelreRa.Views;
namespace VelreRa
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// BuildTest copies these flags onto the SessionSpec it creates.
        /// </summary>
        sealed class TestSettings { public bool Backspace, Blind, SuddenDeath, Exam, Punctuation, Numbers; }

        sealed record LessonItem(Lesson Lesson, string Label);
        ListBox list = new(); TextBlock details = new();
        /// <summary>
        /// A label starts with a check mark when the lesson's Id is in Profile.CompletedLessonIds,
        /// for example "✓  Home Row  •  Basics".
        /// </summary>
        void FillLessons(string language, string query, string category, bool onlyOpen) => list.ItemsSource = lessons.Where(l => LessonMatches(l, language, category, query.Trim(), onlyOpen)).Select(l => new LessonItem(l, (Profile.CompletedLessonIds.Contains(l.Id) ? "✓  " : "") + l.Title + "  •  " + l.Category)).ToList();
        void ShowLessonDetails(ListBox list, TextBlock details) { if (list.SelectedItem is LessonItem item) details.Text = $"{item.Lesson.FocusKeys}  •  Accuracy goal {item.Lesson.RequiredAccuracy}%  •  {item.Lesson.RequiredWpm} WPM"; }
        void StartSelectedLesson(ListBox list) { if (list.SelectedItem is LessonItem item) StartLesson(item.Lesson); }
        void SwitchLessonSet(bool numeric) => ShowLessons(!numeric);
        bool LessonMatches(Lesson l, string language, string category, string query, bool onlyOpen)
        {
            // All four tests must pass. "All categories" turns off the category filter, and an
            // empty query matches every lesson. Otherwise the query is a case-insensitive
            // substring search over the title, focus keys and category joined with spaces. With
            // onlyOpen set, completed lessons are dropped.
            return l.Language == language && (category == "All categories" || l.Category == category) && (query.Length == 0 || string.Concat(l.Title, " ", l.FocusKeys, " ", l.Category).Contains(query, StringComparison.OrdinalIgnoreCase)) && (!onlyOpen || !Profile.CompletedLessonIds.Contains(l.Id));
        }

        SessionSpec BuildTest(TestSettings o, int seconds = 0, int words = 120, string mode = "Speed Test")
        {
            string text = Curriculum.Passage(Pref.Language, 73, words);
            // A separator is added after every fifth word (indexes 4, 9, 14…), using the Urdu
            // comma for Urdu and a comma otherwise. A closing full stop is added at the end.
            // Numeric text is skipped.
            if (o.Punctuation && Pref.Language != "Numeric") text = string.Join(" ", text.Split(' ').Select((w, i) => w + (i % 5 == 4 ? (Pref.Language == "Urdu" ? "،" : ",") : ""))) + (Pref.Language == "Urdu" ? "۔" : ".");
            // This runs after punctuation and also applies to Numeric text. After every eighth
            // word a number 100 plus the word's index is inserted, so index 7 gets "107".
            if (o.Numbers) text = string.Join(" ", text.Split(' ').Select((w, i) => w + (i % 8 == 7 ? " " + (100 + i).ToString() : "")));
            SessionSpec spec = Practice(mode, text, seconds); spec.BackspaceAllowed = o.Backspace; spec.Blind = o.Blind; spec.SuddenDeath = o.SuddenDeath; spec.Exam = o.Exam; return spec;
        }
        void StartTimedTest(TestSettings o, TextBox custom)
        {
            // Only 1 to 180 minutes are accepted. For example, 2 minutes gives 120 seconds and
            // max(120, 360) = 360 words, while 1 minute gives 180 words.
            if (int.TryParse(custom.Text, out int m) && m >= 1 && m <= 180) { Start(BuildTest(o, m * 60, Math.Max(120, m * 180), "Speed Test"), null); return; }
            MessageBox.Show("Choose 1–180 minutes.");
        }
        /// <summary>
        /// This overload skips the range check done by the TextBox overload.
        /// </summary>
        void StartTimedTest(TestSettings o, int m) => Start(BuildTest(o, m * 60, Math.Max(120, m * 180), "Speed Test"), null);
        void StartWordTest(TestSettings o, int n) => Start(BuildTest(o, 0, n, "Word test"), null);
        /// <summary>
        /// Game is set after BuildTest, so this 180-second, 70-word session still keeps the chosen
        /// flags.
        /// </summary>
        void StartGhostRace(TestSettings o) { SessionSpec spec = BuildTest(o, 180, 70, "Personal Ghost Race"); spec.Game = "Car Race"; Start(spec, null); }
        void LoadPracticeFile(TextBox textBox)
        {
            Microsoft.Win32.OpenFileDialog d = new() { Filter = "Text files|*.txt;*.csv;*.md|All files|*.*" };
            if (d.ShowDialog().GetValueOrDefault())
            {
                // Files over 400000 bytes are rejected before reading by throwing an IOException.
                // The filter below catches it and shows its message.
                try { if (new FileInfo(d.FileName).Length > 400000L) throw new IOException("Choose a text file smaller than 400 KB."); textBox.Text = File.ReadAllText(d.FileName); }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { MessageBox.Show(ex.Message); }
            }
        }
        void StartCustomText(TestSettings o, TextBox textBox)
        {
            if (string.IsNullOrWhiteSpace(textBox.Text)) { MessageBox.Show("Add your practice text first."); return; }
            // The passage that BuildTest generates is replaced here, and Mode is overwritten,
            // while the option flags are kept.
            SessionSpec spec = BuildTest(o, 0, 120, "Speed Test"); spec.Text = SessionEngine.Normalize(textBox.Text); spec.Mode = "Custom text"; Start(spec, null);
        }

        /// <summary>
        /// Both overloads use the half-open range [from, until) and leave out results with fewer
        /// than 20 attempts.
        /// </summary>
        static bool InPeriod(TestResult x, DateTime from, DateTime until) => x.When >= from && x.When < until && !(x.Attempts < 20);
        static bool InPeriod(ArcadeResult x, DateTime from, DateTime until) => x.When >= from && x.When < until && !(x.Attempts < 20);
        void StartChallenge(string p)
        {
            // The seed comes from the period name and today's date. The session is 80 words over
            // 180 seconds.
            SessionSpec spec = Practice(p + " Challenge", Curriculum.Passage(Pref.Language, Curriculum.PeriodSeed(p, DateTime.Today), 80), 180);
            // Daily maps to Word Garden and Weekly to Treasure Islands. Any other period gets Boss
            // Arena.
            spec.Game = p == "Daily" ? "Word Garden" : p == "Weekly" ? "Treasure Islands" : "Boss Arena"; Start(spec, null);
        }

        /// <summary>
        /// Blank names are ignored, and the stored name is trimmed.
        /// </summary>
        void CreateClass(TextBox className) { if (!string.IsNullOrWhiteSpace(className.Text)) { data.Classes.Add(new SchoolClass { Name = className.Text.Trim() }); Save(); ShowClassroom(); } }
        void LockClassroom() { teacherUnlocked = false; ShowClassroom(); }
        bool AssignmentVisible(Assignment a) => a.Language == Pref.Language || a.Language == "Numeric";
        void UnlockClassroom(PasswordBox pin)
        {
            // With no stored hash, the first PIN entered becomes the teacher PIN. It must be at
            // least four characters, all digits.
            if (data.TeacherPinHash.Length == 0)
            {
                if (pin.Password.Length < 4 || !pin.Password.All(char.IsDigit)) { MessageBox.Show("Use 4–12 digits."); return; }
                StorageService.SetPin(data, pin.Password); Save();
            }
            else if (!StorageService.CheckPin(data, pin.Password)) { MessageBox.Show("PIN did not match."); return; }
            teacherUnlocked = true; ShowClassroom();
        }
        void ShowClassMembers(ComboBox picker, WrapPanel members)
        {
            members.Children.Clear();
            if (picker.SelectedItem is not SchoolClass selected) return;
            // Each student gets one toggle, which starts checked if the student is already a
            // member. Toggling it goes through SetMember.
            foreach (StudentProfile s in data.Students) members.Children.Add(Ui.Toggle(s.Name, selected.StudentIds.Contains(s.Id), v => SetMember(selected, s, v)));
        }
        /// <summary>
        /// Adding skips duplicate ids. Every toggle saves at once.
        /// </summary>
        void SetMember(SchoolClass cl, StudentProfile s, bool v) { if (v && !cl.StudentIds.Contains(s.Id)) cl.StudentIds.Add(s.Id); if (!v) cl.StudentIds.Remove(s.Id); Save(); }
        void AssignToClass(ComboBox picker, TextBox minutes, ComboBox lang, TextBox title, DatePicker due, TextBox custom)
        {
            if (picker.SelectedItem is not SchoolClass cl || !int.TryParse(minutes.Text, out int m) || m < 1 || m > 180) { MessageBox.Show("Choose a class and 1–180 minutes."); return; }
            string language = lang.SelectedItem?.ToString() ?? "English";
            // Language defaults to English and the due date to one week from today. If the custom
            // box is blank, a weekly-seeded passage of max(120, m*180) words is used; otherwise
            // the normalized custom text is used.
            data.Assignments.Add(new Assignment { ClassId = cl.Id, Name = title.Text.Trim(), Language = language, Seconds = m * 60, Due = due.SelectedDate ?? DateTime.Today.AddDays(7), Text = string.IsNullOrWhiteSpace(custom.Text) ? Curriculum.Passage(language, Math.Abs(Curriculum.PeriodSeed("Weekly", DateTime.Today)), Math.Max(120, m * 180)) : SessionEngine.Normalize(custom.Text) });
            Save(); ShowClassroom();
        }
        bool StudentInClass(Assignment a, StudentProfile p) => data.Classes.Any(cl => cl.Id == a.ClassId && cl.StudentIds.Contains(p.Id));
        static bool CountsForAssignment(Assignment a, TestResult r)
        {
            // Every check must hold. For a 10-minute assignment, both LimitSeconds and
            // DurationSeconds must be 600. The run must also use the assignment's exact text hash
            // and language, be in exam mode with repeat-until-time, and have backspace turned off.
            return r.AssignmentId == a.Id && r.Eligible && SessionEngine.CheckDigest(r) && r.TextHash == SessionEngine.Hash(a.Text) && r.Language == a.Language && r.LimitSeconds == a.Seconds && r.DurationSeconds == a.Seconds && r.RepeatUntilTime && r.Exam && !r.BackspaceAllowed;
        }
    }
}
