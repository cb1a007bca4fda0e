/*
 * Drives the running main window through a scripted end-to-end smoke pass: it seeds a teacher, a
 * student, a class and an assignment, then visits every page, starts typing sessions and arcade
 * games, and feeds them synthetic WPF text, key and paste events. Each step is awaited so the
 * dispatcher can load and lay out the page before input is raised, and screenshots are taken with
 * numbered names. Outcomes go through Check into the shared checks list, which this method writes
 * out last. Later steps rely on the state earlier ones leave behind, such as the saved recovery
 * records and the toggled teaching language.
 */
using System.IO;
using System.Media;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VelreRa.Models;
using VelreRa.Services;
using VelreRa.Views;

namespace VelreRa;

public partial class MainWindow : Window
{
    /// <summary>
    /// Expects a window that already holds the data lock and has a loaded profile. The steps run in
    /// a fixed order: recovery, language and history checks read whatever the previous steps saved,
    /// so reordering or dropping a step can change what later checks see.
    /// </summary>
    public async Task RunSmoke(string directory)
    {
        // Resets checks to an empty list, which is written to SMOKE-PASS.txt at the end. Reduced
        // motion stays on except in the sections that turn it off on purpose.
        Directory.CreateDirectory(directory); Pref.ReducedMotion = true; checks=[];
        // Another lock is taken while this process already holds one, so the expected outcome is
        // an IOException. The using disposes the gate at once if it was somehow acquired.
        bool locked=false; try { using var gate=StorageService.AcquireDataLock(); } catch(IOException) { locked=true; }
        Check(locked,"Running app protects its data folder from another copy");
        Profile.Name="Ayesha (QA)"; teacherUnlocked=true;
        var student=new StudentProfile { Name="Ali (QA)" }; data.Students.Add(student);
        data.Classes.Add(new SchoolClass { Name="QA Classroom", StudentIds=data.Students.Select(p=>p.Id).ToList() });
        data.Assignments.Add(new Assignment { Name="Shared QA Assessment", ClassId=data.Classes[0].Id, Text=Curriculum.Passage("English",51,150) });
        Width=1280; Height=840; ShowDashboard(); await Snap("01-dashboard");
        Check(Pref.Theme=="Rose" && Pref.AppearanceVersion==1,"New profile uses Rose appearance");
        Check(Icon!=null,"Window loads the supplied bilingual keyboard icon");
        // Each pair is an asset name and the upper-case hex SHA-256 expected for its embedded
        // bytes. Convert.ToHexString returns upper case, so the comparison is exact.
        foreach(var expected in new[]{("typing-keyboard.png","A39302981A1CADFA3B3494281C4F8BCF356E03F90993086D5139000F324006EE"),("typing-banner.png","F02636B673A7868D8911671A12BD4F7B3A71F9EFF6217D7FA512FDAB77A51349")}){
            using var stream=Application.GetResourceStream(new Uri("pack://application:,,,/Assets/"+expected.Item1)).Stream;
            Check(Convert.ToHexString(SHA256.HashData(stream))==expected.Item2,"Embedded artwork matches exact supplied bytes: "+expected.Item1);
        }
        var banner=Descendants<Image>(MainContent).First(i=>(i.Source as BitmapImage)?.UriSource.AbsoluteUri.EndsWith("typing-banner.png")==true);
        // Uniform stretch plus a measured width/height within 0.02 of the fixed ratio means the
        // banner is scaled whole, not cropped or distorted.
        Check(banner.Stretch==Stretch.Uniform && Math.Abs(banner.ActualWidth/banner.ActualHeight-3.002932551319648)<.02,"Full supplied banner keeps its aspect ratio without crop");
        Check(nav["Dashboard"].MinHeight>=48 && nav["Dashboard"].FontWeight==FontWeights.Bold,"Navigation uses larger bold controls");
        // The profile is upgraded once from Forest, then the theme is set to Ocean and upgraded
        // again. The check then shows a profile already at version 1 keeps a later choice instead
        // of being reset.
        var oceanProfile=new Preferences{Theme="Forest"}; Ui.UpgradeAppearance(oceanProfile); oceanProfile.Theme="Ocean"; Ui.UpgradeAppearance(oceanProfile);
        Check(oceanProfile.Theme=="Ocean" && oceanProfile.AppearanceVersion==1,"Appearance upgrade preserves subsequent theme choices");
        var contrastProfile=new Preferences{Theme="High contrast"}; Ui.UpgradeAppearance(contrastProfile);
        Check(contrastProfile.Theme=="High contrast","High contrast survives appearance upgrade");
        Navigate("Renvirio Network Labs"); await Snap("27-renvirio-network-labs");
        // Developer links are the buttons whose Tag holds a Uri. At least two must exist, and all
        // must be https on the expected host.
        var developerLinks=Descendants<Button>(MainContent).Where(b=>b.Tag is Uri).ToArray();
        Check(developerLinks.Length>=2 && developerLinks.All(b=>b.Tag is Uri uri && uri.Scheme=="https" && uri.Host=="zenonetwork.example"),"Developer and complete catalog links use the owner website");

        // Each tuple is a navigation key and the screenshot name taken after that page is shown.
        foreach(var item in new[]{("Lesson Library","02-lessons"),("Keyboard Lab","03-keyboard"),("Smart Tutor","04-smart"),("Speed & Exam","05-tests"),("Game Arcade","06-arcade"),("100-Level Journey","07-campaign"),("Challenges","08-challenges"),("Analytics","09-analytics"),("Achievements","10-achievements"),("Classroom","11-classroom"),("Settings","12-settings"),("Profiles","13-profiles")}) { Navigate(item.Item1); await Snap(item.Item2); }
        Start(new SessionSpec { Text="a < > ?\n1.25", Mode="English QA" });
        // Yielding at ApplicationIdle and then calling UpdateLayout lets the new session's input
        // box load into the visual tree. PresentationSource.FromVisual in the key events below
        // needs that.
        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle); UpdateLayout();
        var text=new TextComposition(InputManager.Current,input,"a");
        // Raising PreviewTextInput directly on the input element goes through the same handler a
        // real keystroke reaches, with no physical keyboard.
        input.RaiseEvent(new TextCompositionEventArgs(Keyboard.PrimaryDevice,text){RoutedEvent=TextCompositionManager.PreviewTextInputEvent});
        Check(engine?.Typed=="a","WPF text event enters English");
        input.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice,PresentationSource.FromVisual(input),Environment.TickCount,Key.Back){RoutedEvent=Keyboard.PreviewKeyDownEvent});
        // After one "a" and one Backspace, Typed is empty while Backspaces counts 1, so the
        // correction is still recorded.
        Check(engine?.Typed==""&&engine.Backspaces==1,"WPF backspace preserves attempts");
        await Snap("14-english-practice");
        // A synthetic paste carrying "blocked" must add the "Blocked paste" flag and leave nothing
        // typed.
        input.RaiseEvent(new DataObjectPastingEventArgs(new DataObject(DataFormats.Text,"blocked"),false,DataFormats.Text){RoutedEvent=DataObject.PastingEvent});
        Check(engine.Flags.Contains("Blocked paste")&&engine.Typed.Length==0,"Paste is blocked and flagged");
        Navigate("Dashboard"); Check(Profile.Recovery!=null,"Navigation stores recovery"); Check(!clock.IsEnabled,"Navigation stops session clock");

        Start(new SessionSpec { Text="ا؛ ابتدائی مشق، درست ٹائپنگ؟", Language="Urdu", Mode="اردو مشق" });
        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle); UpdateLayout();
        // Key.A sent as a key-down, not as text, must map through the built-in phonetic layout to
        // "ا". Key.OemSemicolon then adds "؛".
        input.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice,PresentationSource.FromVisual(input),Environment.TickCount,Key.A){RoutedEvent=Keyboard.PreviewKeyDownEvent});
        Check(engine?.Typed=="ا","WPF built-in phonetic key event enters Urdu");
        input.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice,PresentationSource.FromVisual(input),Environment.TickCount,Key.OemSemicolon){RoutedEvent=Keyboard.PreviewKeyDownEvent});
        Check(engine?.Typed=="ا؛","Urdu OEM aliases use canonical keys");
        await Snap("15-urdu-practice");

        Start(new SessionSpec { Text="ab", LimitSeconds=60, RepeatUntilTime=true, Mode="Full-duration QA" });
        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle); UpdateLayout();
        // The passage "ab" repeats until time runs out. Typing "ab ab " gives TypedLength 6 with
        // the engine still unfinished, which the check treats as going on into the third round.
        foreach(var c in "ab ab ") input.RaiseEvent(new TextCompositionEventArgs(Keyboard.PrimaryDevice,new TextComposition(InputManager.Current,input,c.ToString())){RoutedEvent=TextCompositionManager.PreviewTextInputEvent});
        Check(engine.TypedLength==6 && !engine.Finished && coachLabel.Text.Contains("A"),"Native timed passage continues into third round with guidance");
        // The first inline is kept and a 2-second tick plus a re-render follow. If it is still the
        // same object, an idle tick did not rebuild the passage runs.
        var frozen=passage.Inlines.FirstInline; engine.Tick(2); RenderPractice();
        Check(ReferenceEquals(frozen,passage.Inlines.FirstInline),"Idle timer does not rebuild passage text");
        await Snap("25-repeating-timer");
        // Navigating away saves Profile.Recovery. Starting from it must bring back all 6 typed
        // characters, keep the repeat mode and add the "Recovered session" flag.
        Navigate("Dashboard"); var recovery=Profile.Recovery!; Start(recovery.Spec,recovery);
        Check(engine.TypedLength==6&&engine.Repeating&&engine.Flags.Contains("Recovered session"),"Native repeated-test recovery");
        // RequiredWpm and RequiredAccuracy are 0, so only completion decides the outcome. One "a"
        // out of 100 typed before the 15-second limit leaves the result incomplete, and no
        // "English:99" star entry may appear.
        Start(new SessionSpec { Text=new string('a',100), LimitSeconds=15, RequireTextCompletion=true, CampaignLevel=99, RequiredWpm=0, RequiredAccuracy=0, Mode="Mission timeout QA" });
        Type('a'); engine.Tick(15); Finish();
        Check(lastResult is { Completed:false }&&!Profile.CampaignStars.ContainsKey("English:99"),"Timed-out incomplete campaign awards no stars");
        Check(lastResult!=null&&SessionEngine.CheckDigest(lastResult),"Native result stores the new complete digest");

        // The first lesson with a key sequence must show at most 10 inlines at once.
        StartLesson(lessons.First(l=>l.KeySequence.Count>0)); Check(passage.Inlines.Count<=10,"Long shortcut lesson shows a readable moving window");
        Start(Curriculum.Campaign(100,"Numeric")); await Snap("16-numeric-game");
        Start(Curriculum.Campaign(5,"Urdu")); await Snap("17-urdu-game");
        // The calculator passage must not contain the text "answer: ".
        StartCalculator(); await Snap("18-calculator"); Check(!passage.Text.Contains("answer: "),"Calculator does not expose target answers");
        foreach(var game in Curriculum.Games){
            Start(new SessionSpec{Text="test words",Mode=game,Game=game});
            await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();
            // Each game's 3D world must lay out at least 330 pixels tall with more than 45 meshes.
            Check(world.ActualHeight>=330 && world.MeshCount>45,"Detailed native 3D world "+game);
            await Snap("30-3D-"+game.Replace(" ","-"));
        }
        var englishBest=Profile.BestWpm;
        foreach(var game in ArcadeEngine.Modes){
            StartArcade(new ArcadeSpec{Mode=game,Language="English",Scope="Home row",Seconds=60,Seed=19});
            await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();
            if(game=="Memory Trail") arcade.Tick(5);
            // Typing every character of the current target as text input must clear exactly one
            // target.
            foreach(var c in arcade.Current.Word) arcadeInput.RaiseEvent(new TextCompositionEventArgs(Keyboard.PrimaryDevice,new TextComposition(InputManager.Current,arcadeInput,c.ToString())){RoutedEvent=TextCompositionManager.PreviewTextInputEvent});
            Check(arcade.Cleared==1,"Word-game WPF typing clears target "+game);
            await Snap("21-"+game.Replace(" ","-"));
            // Pausing must set arcadePaused and stop the stopwatch, the clock and the view
            // animations. The second toggle resumes before the next step.
            ToggleArcadePause(); Check(arcadePaused&&!watch.IsRunning&&!clock.IsEnabled&&!arcadeView.AnimationsRunning,"Word-game pause stops time and rendering "+game); ToggleArcadePause();
            // Each navigation overwrites ArcadeRecovery, so after the loop it holds the last mode
            // in ArcadeEngine.Modes.
            Navigate("Game Arcade"); Check(Profile.ArcadeRecovery!=null&&!clock.IsEnabled,"Word-game navigation saves and stops "+game);
        }
        // The restored game must report Recovered and keep its one cleared target. It is then
        // finished with false.
        var arecovery=Profile.ArcadeRecovery!; StartArcade(arecovery.Spec,arecovery); Check(arcade.Recovered&&arcade.Cleared==1,"Word-game recovery restores score"); FinishArcade(false);
        Check(Profile.BestWpm==englishBest,"Arcade scores never alter English test best");
        StartArcade(new ArcadeSpec{Language="Urdu",Scope="Custom keys",CustomKeys="ا",Seconds=60});
        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();
        // The only custom key is "ا", so a physical A key-down must produce that prefix.
        arcadeInput.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice,PresentationSource.FromVisual(arcadeInput),Environment.TickCount,Key.A){RoutedEvent=Keyboard.PreviewKeyDownEvent});Check(arcade.Prefix=="ا","Word-game Urdu physical input");
        await Snap("22-urdu-word-game");
        // A paste must set arcadeAssisted and leave the prefix at the single "ا" typed before.
        arcadeInput.RaiseEvent(new DataObjectPastingEventArgs(new DataObject(DataFormats.Text,"fake"),false,DataFormats.Text){RoutedEvent=DataObject.PastingEvent});
        Check(arcadeAssisted&&arcade.Prefix=="ا","Word-game paste blocked");
        ShowArcadeSetup("Zombie Survival","Urdu");
        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();
        // The first combo box on the Urdu zombie setup page may offer only one language entry.
        Check(Descendants<ComboBox>(MainContent).First().Items.Count==1,"Urdu zombie entry keeps its separate language");
        StartArcade(new ArcadeSpec{Mode="Zombie Survival",Language="Urdu",Scope="Custom keys",CustomKeys="ا",Seconds=90});
        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();
        var urduZombie=arcade.Current.Word;
        // The custom key set is just "ا", so one A key-down is sent per character of the target.
        // That must clear it with no errors and drop exactly one zombie mesh.
        for(int i=0;i<urduZombie.Length;i++) arcadeInput.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice,PresentationSource.FromVisual(arcadeInput),Environment.TickCount,Key.A){RoutedEvent=Keyboard.PreviewKeyDownEvent});
        Check(arcade.Cleared==1&&arcade.Errors==0&&arcadeView.FallenMeshTargets==1,"Urdu physical keyboard defeats a 3D zombie");
        foreach(var zombieLanguage in new[]{"English","Urdu"}){
            Pref.ReducedMotion=false;
            StartArcade(new ArcadeSpec{Mode="Zombie Survival",Language=zombieLanguage,Difficulty="Expert",Scope="Words",Seconds=180,Seed=12});
            // Ticks at 5, 10 and 15 seconds spawn the Expert wave. offset is set to the same 15
            // and the stopwatch restarted before rendering, then pausing freezes the scene for the
            // photo.
            arcade.Tick(5);arcade.Tick(10);arcade.Tick(15);offset=15;watch.Restart();RenderArcade();ToggleArcadePause();
            await Photo(arcade,"31-HD-Zombies-"+zombieLanguage);
            Check(arcade.Targets.Any(t=>t.Brute)&&arcadeView.VisibleTargets==4&&arcadeView.LiveMeshTargets==4,"Four 3D zombies and a brute have word labels "+zombieLanguage);
            Check(!arcadeView.AnimationsRunning&&!clock.IsEnabled&&!watch.IsRunning,"Zombie pause freezes danger and animation "+zombieLanguage);
            // Ticking to the earliest target deadline brings a zombie into contact.
            // FinishArcade(true) must then store the last history entry as defeated and not
            // completed.
            var critical=arcade.Targets.Min(t=>t.Deadline);arcade.Tick(critical);
            await Photo(arcade,"32-HD-Zombie-GameOver-"+zombieLanguage);
            FinishArcade(true);
            Check(Profile.ArcadeHistory[^1].PlayerDefeated&&!Profile.ArcadeHistory[^1].Completed,"Zombie contact persists a loss "+zombieLanguage);
            await Snap("33-Zombie-Result-"+zombieLanguage);
            Check(Descendants<TextBlock>(MainContent).Any(t=>t.Text.StartsWith("PLAYER DOWN")),"Game over shows the defeated player "+zombieLanguage);
        }
        Width=1280;Height=840;Pref.ReducedMotion=false;
        StartArcade(new ArcadeSpec{Mode="Balloon Pop",Seconds=60});
        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();
        Check(arcadeView.AnimationsRunning,"Normal motion attaches word-game rendering");
        // A reference to the current view is kept so the checks after navigation test the instance
        // that was running, not a new one.
        var oldArcadeView=arcadeView;ToggleArcadePause();
        Check(!oldArcadeView.AnimationsRunning,"Pause detaches active 3D and target rendering");
        ToggleArcadePause();Check(oldArcadeView.AnimationsRunning,"Resume reattaches rendering");
        // The yield lets the navigation finish tearing down the game before its animation state is
        // read.
        Navigate("Dashboard");await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
        Check(!oldArcadeView.AnimationsRunning,"Leaving a game releases rendering subscriptions");
        Pref.ReducedMotion=true;

        Navigate("Settings"); await Snap("23-voice-settings");
        Pref.Theme="Sunrise"; Ui.Theme(Pref); ShowArcadeSetup("Balloon Pop"); await Snap("24-sunrise");
        Navigate("Dashboard"); Pref.Theme="High contrast"; Ui.Theme(Pref); await Snap("19-high-contrast");
        Pref.Theme="Rose"; Ui.Theme(Pref); Width=960; Height=720; ShowDashboard(); await Snap("20-small-window");
        Width=1024; Height=700; ShowDashboard(); await Snap("26-1024-dashboard");
        // Content wider than the scroll viewport, allowing 2 pixels of tolerance, would need
        // horizontal scrolling.
        Check(MainContent.DesiredSize.Width<=PageScroll.ViewportWidth+2,"Dashboard fits a 1024-wide window");
        Width=900; Height=680; ShowDashboard(); await Snap("28-900-dashboard");
        Check(MainContent.DesiredSize.Width<=PageScroll.ViewportWidth+2,"Branded dashboard fits minimum window width");
        ShowBrand(); await Snap("29-900-about");
        Check(MainContent.DesiredSize.Width<=PageScroll.ViewportWidth+2,"Developer page fits minimum window width");
        Width=1280; Height=840;
        // The teaching language is set to Urdu so the dropdown below can be shown holding that
        // choice.
        ChangeTeachingLanguage("Urdu"); ShowArcadeSetup("Balloon Pop");
        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();
        var languageChoices=Descendants<ComboBox>(MainContent).ToList();
        var languageChoice=languageChoices[0];
        languageChoice.SelectedItem="Urdu";
        // Finding PART_Popup in the applied template shows the custom theme kept the part a
        // ComboBox needs in order to open.
        Check(languageChoice.SelectedItem?.ToString()=="Urdu" && languageChoice.Template.FindName("PART_Popup",languageChoice)!=null,"Themed dropdown retains selection and popup support");
        languageChoice.IsDropDownOpen=true;await Task.Delay(100);
        Check(languageChoice.IsDropDownOpen,"Themed dropdown opens");
        languageChoice.IsDropDownOpen=false;
        ChangeTeachingLanguage("English");
        Navigate("Lesson Library");
        // English was set just before, so one click on the global language button is expected to
        // switch to Urdu.
        TeachingLanguage.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();
        var lessonChoices=Descendants<ListBox>(MainContent).First().Items.Cast<LessonItem>().ToList();
        // The lesson list must hold more than 100 entries, and all of them must be Urdu.
        Check(Pref.Language=="Urdu" && lessonChoices.Count>100 && lessonChoices.All(x=>x.Lesson.Language=="Urdu"),"One global language button filters the entire lesson list");
        // Reloading from storage shows the language change was saved to the profile's settings,
        // not only held in memory.
        Check(StorageService.Load().Students.First(p=>p.Id==Profile.Id).Settings.Language=="Urdu","Global teaching language survives saving");
        Navigate("Dashboard");
        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();
        // The seeded assignment uses an English passage, so the Urdu dashboard must not list it.
        Check(!Descendants<TextBlock>(MainContent).Any(t=>t.Text=="Shared QA Assessment"),"Dashboard assignments follow the selected teaching language");
        Navigate("Game Arcade"); await Snap("34-global-Urdu-games");
        Check(Descendants<Button>(MainContent).Any(b=>b.Content?.ToString()=="اردو گیم کھیلیں →") && !Descendants<Button>(MainContent).Any(b=>b.Content?.ToString()=="Play English →"),"Game arcade shows only the selected Urdu zombie mode");
        ShowGameStudy("Car Race","Full keyboard");await Snap("35-game-teaching-stages");
        Start(GameLearning.Build("Car Race",Pref.Language,"Function keys",1));await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();
        int xAttempts=Profile.KeyAttempts.GetValueOrDefault("x");
        input.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice,PresentationSource.FromVisual(input),Environment.TickCount,Key.F1){RoutedEvent=Keyboard.PreviewKeyDownEvent});
        // An F1 key-down must count as one typed unit and add to "key:F1" attempts. The count for
        // letter "x" must stay as it was before.
        Check(engine.TypedLength==1&&Profile.KeyAttempts.GetValueOrDefault("key:F1")>0&&Profile.KeyAttempts.GetValueOrDefault("x")==xAttempts,"Game function-key input records F1 without polluting letter x statistics");
        foreach(var zombieLanguage in new[]{"English","Urdu"}){
            StartArcade(new ArcadeSpec{Mode="Zombie Survival",Language=zombieLanguage,Scope="Space / Enter / Tab",Seconds=180});
            await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();
            foreach(var c in arcade.Current.Word){
                // Space, Enter and Tab go as physical keys. Other Urdu characters go as A
                // key-downs, since the custom key set is "ا", and English characters go as text
                // input.
                var key=c==' '?Key.Space:c=='\n'?Key.Enter:c=='\t'?Key.Tab:zombieLanguage=="Urdu"?Key.A:(Key?)null;
                if(key is Key physical) arcadeInput.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice,PresentationSource.FromVisual(arcadeInput),Environment.TickCount,physical){RoutedEvent=Keyboard.PreviewKeyDownEvent});
                else arcadeInput.RaiseEvent(new TextCompositionEventArgs(Keyboard.PrimaryDevice,new TextComposition(InputManager.Current,arcadeInput,c.ToString())){RoutedEvent=TextCompositionManager.PreviewTextInputEvent});
            }
            Check(arcade.Cleared==1&&arcade.Errors==0,"Zombie document practice accepts physical Space Enter Tab in "+zombieLanguage);
        }
        // A second click on the language button toggles from Urdu back to English.
        Navigate("Lesson Library");TeachingLanguage.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();
        Check(Pref.Language=="English" && Descendants<ListBox>(MainContent).First().Items.Cast<LessonItem>().All(x=>x.Lesson.Language=="English"),"Global button switches every lesson back to English");
        await RunFingerSmoke(directory, Check); await RunThemeSmoke(directory, Check);

        // The 150 ms delay lets the window state change settle before it is read. The window is
        // then restored to Normal.
        WindowState=WindowState.Maximized; await Task.Delay(150); Check(WindowState==WindowState.Maximized,"Maximize state"); WindowState=WindowState.Normal;
        // A PDF export is judged by the first four bytes of the file matching the ASCII "%PDF"
        // header.
        ReportService.Pdf(Profile,null,Path.Combine(directory,"certificate.pdf")); Check(File.ReadAllBytes(Path.Combine(directory,"certificate.pdf")).Take(4).SequenceEqual(System.Text.Encoding.ASCII.GetBytes("%PDF")),"PDF export");
        ReportService.Csv(Profile,Path.Combine(directory,"progress.csv")); Check(File.Exists(Path.Combine(directory,"progress.csv")),"CSV export");
        // The name is set to formula-like text only for this export and then put back. The check
        // expects the cell to be written quoted, with a leading apostrophe.
        var originalName=Profile.Name;Profile.Name="=1+1";ReportService.Csv(Profile,Path.Combine(directory,"safe-cells.csv"));Profile.Name=originalName;
        Check(File.ReadAllText(Path.Combine(directory,"safe-cells.csv")).Contains("\"'=1+1\""),"Spreadsheet export keeps formula-like student text as text");
        // Writes every collected check message, one per line.
        File.WriteAllLines(Path.Combine(directory,"SMOKE-PASS.txt"),checks);
    }
}
