/*
 * Builds the main window's challenges, analytics, achievements, profiles and settings pages. Each
 * method stacks controls made with the Ui helpers and hands the result to SetPage. They share the
 * window's Profile, Pref, data and teacherUnlocked state, and call Save after most changes.
 * Reports go through ReportService and backups through StorageService. Switching a profile or
 * restoring a backup reapplies appearance, theme and font, then navigates so the new state is
 * drawn.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using VelreRa.Models;
using VelreRa.Services;
using VelreRa.Views;

namespace VelreRa;

public partial class MainWindow : Window
{
    private void ShowChallenges()
    {
        var page = Ui.Stack(Header("Small goals. Lasting progress.", "Daily, weekly and monthly challenges refresh from your computer's calendar. Practice offline.", true));
        foreach (var period in new[]{"Daily","Weekly","Monthly"})
        {
            // The window ends at tomorrow's midnight so that every result from today falls before
            // it.
            var from = Curriculum.PeriodStart(period, DateTime.Today); var to = DateTime.Today.AddDays(1);
            // Typing and word-game durations are added together and converted from seconds to
            // minutes. For example, 900 s of typing plus 300 s of games gives 15 + 5 = 20 minutes.
            double minutes = Profile.History.Where(r => InPeriod(r, from, to)).Sum(r => r.DurationSeconds)/60.0 + Profile.ArcadeHistory.Where(r => InPeriod(r, from, to)).Sum(r => r.DurationSeconds)/60.0;
            // Only the daily goal comes from preferences; the weekly goal is fixed at 60 minutes
            // and the monthly goal at 240.
            int goal = period == "Daily" ? Pref.DailyGoalMinutes : period == "Weekly" ? 60 : 240;
            // The bar value is clamped to the goal, while the text below shows the unclamped
            // total. With 75 minutes against the weekly 60, the bar is full and the text reads
            // 75.0 / 60.
            var bar = new ProgressBar{Maximum=goal,Value=Math.Min(goal,minutes),Margin=new Thickness(0,8,0,12)};
            page.Children.Add(Ui.Card(Ui.Stack(Ui.Text(period + " challenge",24,true,"TextBrush"),Ui.Text($"{minutes:F1} / {goal} practice minutes   •   {(minutes >= goal ? "Goal complete ✓" : "Keep your rhythm")}",16),bar,Ui.Button("Play " + period.ToLowerInvariant() + " passage",()=>StartChallenge(period), true)),22));
        }
        SetPage(page);
    }
    private void ShowAnalytics()
    {
        var page = Ui.Stack(Header("See your rhythm improve.", "Accuracy heatmap, progress trend, finger response, difficult combinations and complete history.", true));
        var kb = new KeyboardView(Pref.Language, false, true); kb.Heatmap(Profile.KeyMistakes, Profile.KeyAttempts);
        page.Children.Add(Ui.Card(kb,22));
        // Only results in the current language with at least 20 attempts are kept. The last 24 are
        // taken in the list's stored order.
        var recent = Profile.History.Where(r => r.Language == Pref.Language && r.Attempts>=20).TakeLast(24).ToList();
        var canvas = new Canvas{Width=760,Height=200,Background=Ui.B("BgBrush")};
        // The floor of 20 keeps a few slow results from filling the chart's height. DefaultIfEmpty
        // stops Max from throwing when there are no results.
        double max = Math.Max(20, recent.Select(x => Pref.Language=="Numeric"?x.Kpm:x.Wpm).DefaultIfEmpty(0).Max());
        var line = new Polyline{Stroke=Ui.B("AccentBrush"),StrokeThickness=3};
        // Points are spread evenly from x=30 to x=720, and Math.Max(1, …) avoids dividing by zero
        // when there is a single result. Y runs from 170 at zero up to 30 at max. With 12 results,
        // index 11 lands at x=720, and a value of 40 against a max of 50 lands at y=58.
        for(int i=0;i<recent.Count;i++){double x=30+i*690.0/Math.Max(1,recent.Count-1), y=value(recent[i]); line.Points.Add(new(x,170-y/max*140));
            // Children[^1] is the ellipse just added. Offsetting it by 4 on both axes (166 = 170 −
            // 4) centres the 8-pixel dot on its line point.
            canvas.Children.Add(new Ellipse{Width=8,Height=8,Fill=Ui.B("Accent2Brush"),ToolTip=$"{recent[i].When:g}: {value(recent[i]):F1}"}); Canvas.SetLeft(canvas.Children[^1],x-4);Canvas.SetTop(canvas.Children[^1],166-y/max*140);}
        // The polyline is added after the dots, so it is drawn over them.
        canvas.Children.Add(line); canvas.Children.Add(Ui.Text(Pref.Language=="Numeric"?"KPM trend":"Net WPM trend",14,true,"TextBrush"));
        // The Viewbox scales the fixed 760×200 canvas uniformly, capped at 240 high.
        page.Children.Add(Ui.Card(new Viewbox{Child=canvas,MaxHeight=240,Stretch=System.Windows.Media.Stretch.Uniform},22));
        page.Children.Add(Ui.Text("FINGER RESPONSE",20,true,"TextBrush"));
        // Average response is Seconds / Attempts × 1000, and a finger with zero attempts shows 0.
        // For example, 3 s over 10 attempts gives 300 ms.
        foreach(var (f,st) in Profile.Fingers.OrderBy(x=>x.Key)) page.Children.Add(Ui.Text($"{f}   •   {st.Attempts} attempts   •   {st.Errors} errors   •   {(st.Attempts==0?0:st.Seconds/st.Attempts*1000):F0} ms average response",14));
        page.Children.Add(Ui.Text("DIFFICULT COMBINATIONS",20,true,"TextBrush"));
        // Shows the 15 combinations with the highest mistake counts, each followed by its count.
        page.Children.Add(Ui.Text(string.Join("   ",Profile.PatternMistakes.OrderByDescending(x=>x.Value).Take(15).Select(x=>$"{x.Key} ({x.Value})")),16));
        // The digest check looks at the last element of History, not at the result with the latest
        // When.
        page.Children.Add(Ui.Row(Ui.Button("Export CSV",ExportCsv),Ui.Button("Save progress certificate PDF",()=>SavePdf()),Ui.Button("Check last result digest",()=>MessageBox.Show(Profile.History.Count==0?"No results yet.":SessionEngine.CheckDigest(Profile.History[^1])?"The local result digest matches.":"This legacy or changed result has no matching digest."))));
        page.Children.Add(Ui.Text("SESSION HISTORY",20,true,"TextBrush"));
        // Lists the 100 newest results by When. Each row's button saves a PDF for that one result.
        foreach(var r in Profile.History.OrderByDescending(x=>x.When).Take(100)) page.Children.Add(Ui.Card(Ui.Row(Ui.Text($"{r.When:g} • {r.Language} • {r.Mode}\n{r.Wpm:F1} WPM / {r.Accuracy:F1}% / {r.Kpm:F0} KPM  •  {r.TestId}",14), Ui.Button("PDF",()=>SavePdf(r))),14));
        // The local function is declared after the loop but is still usable earlier in the method.
        SetPage(page); double value(TestResult r)=>Pref.Language=="Numeric"?r.Kpm:r.Wpm;
    }
    private void ShowAchievements()
    {
        var p = Ui.Stack(Header("Celebrate effort. Collect milestones.","Earn badges with lessons, precision, daily practice and campaign stars.", true));
        if(Profile.Achievements.Count==0)p.Children.Add(Ui.Card(Ui.Text("Your first badge starts with one completed lesson.",21,true),22));
        foreach(var a in Profile.Achievements)p.Children.Add(Ui.Card(Ui.Text("★   "+a,24,true,"AccentBrush"),22));
        p.Children.Add(Ui.Button("Save progress certificate PDF",()=>SavePdf(),true)); SetPage(p);
    }
    private void SavePdf(TestResult? result=null)
    {
        // With no result, a general certificate name is suggested; otherwise the file is named
        // after the result's TestId.
        var dlg=new SaveFileDialog{Filter="PDF document|*.pdf",FileName=result==null?"Renvirio-Progress-Certificate.pdf":result.TestId+".pdf"};
        // A cancelled dialog returns without saving. Only IO and access errors are caught and
        // shown; any other exception propagates.
        if(!dlg.ShowDialog().GetValueOrDefault())return; try{ ReportService.Pdf(Profile,result,dlg.FileName);Status.Text="PDF saved: "+dlg.FileName;}catch(Exception ex)when(ex is IOException or UnauthorizedAccessException){MessageBox.Show(ex.Message);}
    }
    private void ExportCsv()
    {
        var dlg=new SaveFileDialog{Filter="CSV spreadsheet|*.csv",FileName="Renvirio-Progress.csv"}; if(!dlg.ShowDialog().GetValueOrDefault())return;
        // Uses the same error handling as SavePdf, with a fixed suggested file name.
        try{ReportService.Csv(Profile,dlg.FileName);Status.Text="CSV saved.";}catch(Exception ex)when(ex is IOException or UnauthorizedAccessException){MessageBox.Show(ex.Message);}
    }
    private void ShowProfiles()
    {
        var page=Ui.Stack(Header("A place for every learner.","Separate offline profiles keep each student's lessons, history, settings and stars together.", false));
        // Selecting a profile sets the active id, relocks teacher mode, and reapplies appearance,
        // theme and font. It then saves and returns to the Dashboard.
        foreach(var s in data.Students) page.Children.Add(Ui.Card(Ui.Stack(Ui.Text(s.Name+(s.Id==Profile.Id?"   •   ACTIVE":""),23,true),Ui.Text($"{s.CompletedLessonIds.Count} lessons • Level {s.Level}",16),Ui.Button("Use this profile",()=>{data.ActiveStudentId=s.Id;teacherUnlocked=false;Ui.UpgradeAppearance(Pref);Ui.Theme(Pref);FontFamily=new FontFamily(Pref.DyslexiaFont?"Verdana":"Segoe UI");Save();Navigate("Dashboard");})),22));
        var name=new TextBox{MaxLength=60,MaxWidth=360,HorizontalAlignment=HorizontalAlignment.Left}; page.Children.Add(Ui.Text("New student's name",17,true)); page.Children.Add(name);
        // Blank names are ignored and the rest are trimmed. The new profile becomes active, and
        // navigating to Profiles redraws the list with it marked.
        page.Children.Add(Ui.Button("Create profile",()=>{if(string.IsNullOrWhiteSpace(name.Text))return;var profile=new StudentProfile{Name=name.Text.Trim()};data.Students.Add(profile);data.ActiveStudentId=profile.Id;Ui.UpgradeAppearance(Pref);Save();Ui.Theme(Pref);FontFamily=new FontFamily(Pref.DyslexiaFont?"Verdana":"Segoe UI");Navigate("Profiles");},true)); SetPage(page);
    }
    private void ShowSettings()
    {
        var p=Ui.Stack(Header("Make this space yours.","Colours, sound, reading comfort, motion, backup and recovery.", false));
        // A blank name leaves the current name unchanged, but Save still runs.
        var name=new TextBox{Text=Profile.Name,MaxLength=60,MaxWidth=420,HorizontalAlignment=HorizontalAlignment.Left}; p.Children.Add(Ui.Text("Student name",17,true));p.Children.Add(name);p.Children.Add(Ui.Button("Save name",()=>{if(!string.IsNullOrWhiteSpace(name.Text))Profile.Name=name.Text.Trim();Save();}));
        p.Children.Add(Ui.Text("Daily practice goal",17,true));
// The combo offers only these five numeric strings, so int.Parse receives one of them.
p.Children.Add(Ui.Combo(new[]{"5","10","15","20","30"},Pref.DailyGoalMinutes.ToString(),s=>{Pref.DailyGoalMinutes=int.Parse(s);Save();}));
p.Children.Add(Ui.Text("COLOUR & COMFORT",18,true,"AccentBrush"));p.Children.Add(Ui.Text("Choose a palette for every screen, keyboard and game interface. You can also change it from Theme / تھیم in the top bar at any time. Each student keeps their own choice.",15,false,"MutedBrush"));p.Children.Add(ThemeChoices());
        p.Children.Add(Ui.Toggle("Reduce animations / low-power mode",Pref.ReducedMotion,v=>{Pref.ReducedMotion=v;Save();}));
        // The font change is applied to the window at once, not only on the next page.
        p.Children.Add(Ui.Toggle("Larger, clear Verdana font",Pref.DyslexiaFont,v=>{Pref.DyslexiaFont=v;FontFamily=new FontFamily(v?"Verdana":"Segoe UI");Save();}));
        // Ticks of 2 starting at 18 with snapping limit the size to even values from 18 to 36.
        // Each change saves immediately.
        var size=new Slider{Minimum=18,Maximum=36,Value=Pref.TextSize,Width=260,HorizontalAlignment=HorizontalAlignment.Left,TickFrequency=2,IsSnapToTickEnabled=true}; size.ValueChanged += (_,_) => {Pref.TextSize=size.Value;Save();}; p.Children.Add(Ui.Text("Practice text size (18–36)",16)); p.Children.Add(size);
        p.Children.Add(Ui.Toggle("Typing sounds",Pref.Sound,v=>{Pref.Sound=v;Save();}));
        // Volume is a continuous 0–1 value, saved on every slider change.
        var vol=new Slider{Minimum=0,Maximum=1,Value=Pref.Volume,Width=260,HorizontalAlignment=HorizontalAlignment.Left}; vol.ValueChanged += (_,_) => {Pref.Volume=vol.Value;Save();}; p.Children.Add(Ui.Text("Sound volume",16)); p.Children.Add(vol);
        p.Children.Add(Ui.Toggle("Focus mode during practice",Pref.FocusMode,v=>{Pref.FocusMode=v;Save();}));
        p.Children.Add(Ui.Toggle("Hide keyboard legends (blind mode)",Pref.BlindKeyboard,v=>{Pref.BlindKeyboard=v;Save();}));
        p.Children.Add(Ui.Toggle("Allow backspace in normal practice",Pref.Backspace,v=>{Pref.Backspace=v;Save();}));
        AddVoiceSettings(p);
        p.Children.Add(Ui.Text("PROTECT YOUR PROGRESS",18,true,"AccentBrush"));
        // The backup name carries today's date as yyyyMMdd. Restore reads the chosen file first,
        // so a failed read leaves the current data untouched. It then writes the current data to a
        // timestamped file in the data folder before replacing it; if that write fails, the
        // restore stops. Each restored student's settings are upgraded, teacher mode is relocked,
        // and theme and font are reapplied.
        p.Children.Add(Ui.Row(Ui.Button("Back up all profiles",()=>{var dlg=new SaveFileDialog{Filter="Renvirio JSON backup|*.json",FileName="Renvirio-Typing-Backup-"+DateTime.Today.ToString("yyyyMMdd")+".json"};if(!dlg.ShowDialog().GetValueOrDefault())return;try{StorageService.Backup(data,dlg.FileName);Status.Text="Backup saved.";}catch(Exception ex)when(ex is IOException or UnauthorizedAccessException){MessageBox.Show(ex.Message);}}),Ui.Button("Restore backup",()=>{var dlg=new OpenFileDialog{Filter="Renvirio JSON backup|*.json"};if(!dlg.ShowDialog().GetValueOrDefault())return;try{var restored=StorageService.ReadBackup(dlg.FileName);StorageService.Backup(data,System.IO.Path.Combine(StorageService.DataFolder,"before-restore-"+DateTime.Now.ToString("yyyyMMddHHmmss")+".json"));data=restored;foreach(var s in data.Students)Ui.UpgradeAppearance(s.Settings);teacherUnlocked=false;Save();Ui.Theme(Pref);FontFamily=new FontFamily(Pref.DyslexiaFont?"Verdana":"Segoe UI");Navigate("Dashboard");}catch(Exception ex)when(ex is IOException or System.Text.Json.JsonException or InvalidDataException or UnauthorizedAccessException){MessageBox.Show("Backup was not restored: "+ex.Message);}})));
        p.Children.Add(Ui.Text("Auto-save runs every five seconds in active practice. A previous safe data version is retained. Restoring a backup first saves the current profiles.\nData folder: "+StorageService.DataFolder,13,false,"MutedBrush"));
        // The counts are computed each time the page is built, from the loaded lessons and the
        // current data.
        p.Children.Add(Ui.Card(Ui.Stack(Ui.Text("VELRERA 2.6",17,true,"AccentBrush"),Ui.Text($"{lessons.Count} lessons • {lessons.Count(l=>l.Language=="Urdu")} Urdu lessons • 14 game modes + calculator\n{data.Students.Count} offline profiles • {Profile.History.Count} typing records • {Profile.ArcadeHistory.Count} word-game records\nFree for everyone. Created by Renvirio Network Labs.",14),Ui.Button("About Renvirio Network Labs",()=>Navigate("Renvirio Network Labs"))),22)); SetPage(p);
    }
}
