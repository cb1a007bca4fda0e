/*
 * Builds three main-window pages as WPF element trees: the game study page for one game and track,
 * the dashboard with its seven-day practice chart and resume cards, and the filterable lesson
 * list. Each page method assembles stacks, rows and cards through the Ui helpers and passes the
 * result to SetPage. Buttons capture values when the page is built, then start sessions through
 * Start, StartArcade, StartLesson or StartAssignment, or move on with Navigate. The teaching
 * language lives in Pref.Language, and changing it saves preferences and rebuilds the page named
 * in the page field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using VelreRa.Models;
using VelreRa.Services;
using VelreRa.Views;
namespace VelreRa;

public partial class MainWindow : Window
{
    /// <summary>
    /// If chosenTrack is null or not among the current language's tracks, the page falls back to
    /// "Home row". Picking a track in the combo calls this method again, which rebuilds the whole
    /// page.
    /// </summary>
    void ShowGameStudy(string game, string? chosenTrack = null) { StopActive(); page = "Game Arcade"; string language = Pref.Language; var tracks = GameLearning.Tracks(language); string track = chosenTrack is not null && tracks.Contains(chosenTrack) ? chosenTrack : "Home row";
        var c = Ui.Stack(Header(game + " • Learn every key", language == "Urdu" ? "حروف، الفاظ، جملے، اعداد، رموز اور تمام کیز کی مشق۔" : "Letters → words → sentences → numbers → symbols → complete keyboard skills.", false));
        c.Children.Add(Ui.Text("LANGUAGE: " + language + " • Use the English / اردو button above to change every lesson and game.", 14, bold: true, "AccentBrush"));
        c.Children.Add(Ui.Combo(tracks, track, s => ShowGameStudy(game, s)));
        var coverage = GameLearning.Coverage(Profile, language); c.Children.Add(Ui.Card(Ui.Stack(Ui.Text($"KEY COVERAGE • {coverage.Practiced}/{coverage.Total} practised • {coverage.Strong} strong", 18, true), Ui.Text("Strong means at least 10 attempts and 95% accuracy. Control-key simulators are separate from character coverage. All levels are free.", 13, color: "MutedBrush"))));
        c.Children.Add(Ui.Text(track + " • 12 teaching stages", 22, true));
        c.Children.Add(Ui.Text(GameLearning.IsControlTrack(track) ? "Press the displayed physical keys or shortcut in order. The game simulates the action without editing files or opening another app." : "Learn at your own pace with no countdown. Finish with at least 90% accuracy. The guide shows every next key, Shift, AltGr, Space, Enter and Tab.", 15));
        if (track == "Physical NumPad") c.Children.Add(Ui.Text("Keep Num Lock on for NumPad digit practice.", 15, true, "AccentBrush"));
        // A stage counts as done only when history holds a completed record with that stage's
        // title, the same language, at least 90% accuracy and a passing digest check. The next
        // stage advances only through an unbroken run from stage 1. For example, if stages 1, 2
        // and 4 are done, next becomes 3: at stage 4, next is still 3, so it does not move. Each
        // button captures its own stage and reads Pref.Language when clicked.
        var stages = new WrapPanel(); int next = 1; for (int i=1;i<=12;i++) { int stage=i; string mode=GameLearning.Title(game,track,stage); bool done=Profile.History.Any(r=>r.Mode==mode&&r.Language==language&&r.Completed&&r.Accuracy>=90&&SessionEngine.CheckDigest(r)); if(done&&next==stage)next=stage+1; var b=Ui.Button(stage.ToString("00")+"  "+(done?"✓":"○"),()=>{var s=GameLearning.Build(game,Pref.Language,track,stage);s.Blind=Pref.BlindKeyboard;Start(s);}); b.Width=110;b.ToolTip=game+" • "+language+" • "+track+" • "+stage; stages.Children.Add(b); }
        // recommended stays within 1 to 12, so once all twelve stages are done, next is 13 and the
        // button replays stage 12. "Lesson first" builds the same stage but clears the game-course
        // fields and renames the mode. Its session therefore does not carry the stage title that
        // the check above looks for.
        c.Children.Add(stages); int recommended=Math.Min(next,12); c.Children.Add(Ui.Row(Ui.Button("Start next learning stage →",()=>{var s=GameLearning.Build(game,Pref.Language,track,recommended);s.Blind=Pref.BlindKeyboard;Start(s);},true),Ui.Button("Lesson first",()=>{var s=GameLearning.Build(game,Pref.Language,track,recommended); s.Game="";s.GameCourseTrack="";s.GameCourseStage=0;s.Mode="Guided lesson • "+track;s.Blind=Pref.BlindKeyboard;Start(s);}),Ui.Button("Game arcade",()=>Navigate("Game Arcade"))));
        c.Children.Add(Ui.Text("Windows/Fn and reserved system shortcuts are explained in Keyboard Lab. They remain controlled by Windows or hardware.", 13, color: "MutedBrush")); SetPage(c); }

    /// <summary>
    /// Any value other than English or Urdu is ignored. The active session stops before the
    /// language changes. After saving, Navigate(page) rebuilds the current page in the new
    /// language.
    /// </summary>
    void ChangeTeachingLanguage(string language) { if(language is not ("English"or"Urdu"))return;StopActive();Pref.Language=language;UpdateTeachingLanguage();Save();Navigate(page);}
    /// <summary>
    /// Any unknown stored language is reset to English here. The button shows the current language
    /// first and sets an automation name for screen readers.
    /// </summary>
    void UpdateTeachingLanguage(){if(Pref.Language is not("English"or"Urdu"))Pref.Language="English";TeachingLanguage.Content=Pref.Language=="Urdu"?"اردو  ⇄  English":"English  ⇄  اردو";System.Windows.Automation.AutomationProperties.SetName(TeachingLanguage,Pref.Language+" selected. Change language for all lessons and games.");}
    /// <summary>
    /// Each click switches to the other language.
    /// </summary>
    void TeachingLanguage_Click(object sender,RoutedEventArgs e)=>ChangeTeachingLanguage(Pref.Language=="Urdu"?"English":"Urdu");
    /// <summary>
    /// Draws today's progress against the daily goal and a seven-column bar chart of practice
    /// minutes.
    /// </summary>
    Border WeeklyPracticeCard(){var today=DateTime.Today;double minutes=LearningInsights.MinutesOn(Profile,today);
        var c=Ui.Stack(Ui.Text("YOUR DAILY RHYTHM",13,bold:true,"Accent2Brush"), Ui.Text($"{minutes:F1} / {Pref.DailyGoalMinutes} minutes today   "+(minutes>=Pref.DailyGoalMinutes?"✓ Goal reached":"• One short session moves you forward"),20,bold:true));
        // The bar's value is capped at the goal, so extra minutes do not overflow it.
        c.Children.Add(new ProgressBar{Maximum=Pref.DailyGoalMinutes,Value=Math.Min(Pref.DailyGoalMinutes,minutes),Height=8,Margin=new Thickness(0,4,0,16)});
        // days runs from six days ago up to today, so index 6 is today. The scale max is at least
        // the daily goal, so a week below goal does not draw full-height bars.
        var days=Enumerable.Range(-6,7).Select(i=>today.AddDays(i)).ToList();double max=Math.Max(Pref.DailyGoalMinutes,days.Max(d=>LearningInsights.MinutesOn(Profile,d)));
        var g=new Grid();for(int i=0;i<7;i++){g.ColumnDefinitions.Add(new ColumnDefinition());var d=days[i];double m=LearningInsights.MinutesOn(Profile,d);
            // Bar height is 52 px scaled by minutes over max, with a 3 px floor so empty days stay
            // visible. For example, with a goal of 10 and a best day of 20, a 5-minute day gets
            // 52*5/20 = 13 px. Math.Max(1,max) avoids dividing by zero when the goal is 0.
            var bar=new Border{Background=Ui.B(i==6?"AccentBrush":"Accent2Brush"),CornerRadius=new CornerRadius(4),Height=Math.Max(3,52*m/Math.Max(1,max)),Width=26,VerticalAlignment=VerticalAlignment.Bottom,ToolTip=$"{d:ddd, dd MMM}: {m:F1} minutes"};
            var holder=new Grid{Height=58,Margin=new Thickness(0,0,0,5)};holder.Children.Add(bar);
            var label=Ui.Text(i==6?"TODAY":d.ToString("ddd"),11,bold:i==6,"MutedBrush");label.TextAlignment=TextAlignment.Center;
            var panel=Ui.Stack(holder,label);
            Grid.SetColumn(panel,i);g.Children.Add(panel);}
        AutomationProperties.SetName(g,"Practice minutes over the last seven days");c.Children.Add(g);return Ui.Card(c);}
    /// <summary>
    /// Builds a compact card with the value in large accent text above its title.
    /// </summary>
    Border Stat(string title,string value)=>Ui.Card(Ui.Stack(Ui.Text(value,27,bold:true,"AccentBrush"),Ui.Text(title,12,color:"MutedBrush")),16);
    void ShowDashboard()
    {
        var c = Ui.Stack(Header("A little practice. A bigger future.", "Welcome back, " + Profile.Name + ". Learn with your hands, build confidence with every word.", true));
        c.Children.Add(FingerCourseEntryCard()); c.Children.Add(BrandBanner());
        c.Children.Add(Ui.Row(Ui.Button("Continue learning →", () =>
        {
            // Picks the first lesson, in list order, that is in the current language and not yet
            // completed. When every lesson is done, it opens the library instead.
            var lesson = lessons.FirstOrDefault(x => x.Language == Pref.Language && !Profile.CompletedLessonIds.Contains(x.Id));
            if (lesson is not null) StartLesson(lesson); else Navigate("Lesson Library");
        }, true), Ui.Button("Play & learn", () => Navigate("Game Arcade")), Ui.Button("Meet Renvirio Network Labs", () => Navigate("Renvirio Network Labs"))));
        c.Children.Add(Ui.Card(new WorldView("Keyboard", Pref.ReducedMotion){Height=155},10));
        c.Children.Add(Ui.Row(Stat("ENGLISH PERSONAL BEST", $"{Profile.BestWpm:F0} WPM"), Stat("LESSONS COMPLETE", $"{Profile.CompletedLessonIds.Count}/{lessons.Count}"), Stat("PRACTICE STREAK", $"{LearningInsights.CurrentStreak(Profile,DateTime.Today)} days"), Stat("YOUR LEVEL", Profile.Level.ToString())));
        c.Children.Add(WeeklyPracticeCard());
        // The recovery snapshot is offered in the current language, and also when it holds a
        // Numeric session, which has no teaching language.
        if (Profile.Recovery is { } snapshot && (snapshot.Spec.Language==Pref.Language||snapshot.Spec.Language=="Numeric"))
            c.Children.Add(Ui.Card(Ui.Stack(Ui.Text("Your practice is safe.",21,bold:true),Ui.Text($"Resume {snapshot.Spec.Mode} from {Time((int)snapshot.Elapsed)}. Recovered sessions are practice results."),Ui.Button("Resume saved session",()=>Start(snapshot.Spec,snapshot),true)),22));
        c.Children.Add(Ui.Text("YOUR NEXT SMART STEP", 14, bold: true, "AccentBrush"));
        // A saved arcade game is offered only in the language it was played in.
        if(Profile.ArcadeRecovery is {} gameSave && gameSave.Spec.Language==Pref.Language) c.Children.Add(Ui.Card(Ui.Stack(Ui.Text("Your word adventure is saved.",21,bold:true),Ui.Text(gameSave.Spec.Mode+" • "+gameSave.Score+" points"),Ui.Button("Resume word game",()=>StartArcade(gameSave.Spec,gameSave),true)),22));
        // Mistake keys prefixed "key:" are kept in any language and shown with the prefix removed.
        // Other keys are filtered to the current language and shown through
        // KeyboardCatalog.Visible. Only the five keys with the highest counts appear.
        var missedKeys = Profile.KeyMistakes.Where(x => x.Key.StartsWith("key:") || GameLearning.InLanguage(x.Key, Pref.Language)).OrderByDescending(x => x.Value).Take(5).Select(x => x.Key.StartsWith("key:") ? x.Key[4..] : KeyboardCatalog.Visible(x.Key));
        c.Children.Add(Ui.Card(Ui.Stack(Ui.Text(!missedKeys.Any() ? "Start with accuracy, then build speed." : "Give these keys another chance: " + string.Join("  ", missedKeys), 20, bold: true), Ui.Text("A comfortable posture, light keystrokes and short daily sessions build a steady habit."),
            Ui.Button("Personalized review", () => Start(Practice("Smart Review", Curriculum.Smart(Profile, Pref.Language)))))));
        // Only assignments that are visible and that include this student in their class are
        // listed.
        foreach (var a in data.Assignments.Where(a => AssignmentVisible(a) && StudentInClass(a, Profile)))
            c.Children.Add(Ui.Card(Ui.Stack(Ui.Text(a.Name, 20, bold: true), Ui.Text($"Class assignment • {a.Language} • Due {a.Due:d}"), Ui.Button("Start assignment", () => StartAssignment(a))), 22));
        c.Children.Add(Ui.Text("RECENT SESSIONS", 14, bold: true, "AccentBrush"));
        // Shows the four most recent sessions, newest first.
        foreach (var r in Profile.History.OrderByDescending(x => x.When).Take(4)) c.Children.Add(Ui.Card(Ui.Text($"{r.When:dd MMM}   {r.Language}   {r.Mode}   •   {r.Wpm:F0} WPM / {r.Accuracy:F1}% accuracy", 14), 14));
        SetPage(c);
    }
    void ShowLessons(bool numeric=false)
    {
        // The numeric flag switches the page to the Numeric lesson set without changing
        // Pref.Language.
        string lessonLanguage = numeric ? "Numeric" : Pref.Language;
        var c = Ui.Stack(Header("A complete keyboard. One clear path.", $"{lessons.Count} lessons • Every printable English key, Urdu letters and airaab, numeric entry, shortcuts and real documents.", true));
        if(!numeric)c.Children.Add(FingerCourseEntryCard(true));
        var search=new TextBox{ToolTip="Search lessons",MinWidth=220};AutomationProperties.SetName(search,"Search lessons");
        // Category choices come from the distinct categories of lessons in that set, with "All
        // categories" first.
        var category=Ui.Combo(new[]{"All categories"}.Concat(lessons.Where(l=>l.Language==lessonLanguage).Select(l=>l.Category).Distinct()),"All categories",null);
        // The toggle's own callback does nothing. Filtering runs through the Checked and Unchecked
        // handlers below.
        var only=Ui.Toggle("Show unfinished only",false,_=>{});c.Children.Add(Ui.Row(search,category,only));
        // list is stored in a field shared with the detail, start and fill methods. Items display
        // their Label property, and virtualization keeps a long lesson list responsive.
        list = new();list.Height=420;list.Background=Ui.B("BgBrush");list.Foreground=Ui.B("TextBrush");list.BorderBrush=Ui.B("LineBrush");list.FontSize=17;list.Padding=new Thickness(10);list.DisplayMemberPath="Label";VirtualizingPanel.SetIsVirtualizing(list,true);ScrollViewer.SetCanContentScroll(list,true);
        details=Ui.Text("Select a lesson, then start.", 16, color: "MutedBrush");
        list.SelectionChanged+=(_,_)=>ShowLessonDetails(list,details);
        list.MouseDoubleClick+=(_,_)=>StartSelectedLesson(list);
        // Every filter change refills the list with all four current filter values. The Checked
        // and Unchecked handlers pass the new state directly.
        search.TextChanged+=(_,_)=>FillLessons(lessonLanguage,search.Text,(category.SelectedItem as string)??"All categories",only.IsChecked==true);
        category.SelectionChanged+=(_,_)=>FillLessons(lessonLanguage,search.Text,(category.SelectedItem as string)??"All categories",only.IsChecked==true);
        only.Checked+=(_,_)=>FillLessons(lessonLanguage,search.Text,(category.SelectedItem as string)??"All categories",true);
        only.Unchecked+=(_,_)=>FillLessons(lessonLanguage,search.Text,(category.SelectedItem as string)??"All categories",false);
        // SwitchLessonSet receives the current flag, so this button toggles between the language
        // lessons and the numeric lessons.
        c.Children.Add(list);c.Children.Add(details);c.Children.Add(Ui.Button("Start selected lesson →",()=>StartSelectedLesson(list),true));c.Children.Add(Ui.Button(numeric?"← "+Pref.Language+" lessons":"Numbers / NumPad lessons",()=>SwitchLessonSet(numeric)));
        // The first fill uses no filters and runs before the page is shown.
        FillLessons(lessonLanguage,"","All categories",false);SetPage(c);
    }
}
