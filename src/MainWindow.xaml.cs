/*
 * Provides the main window's shared state and wiring: the stored academy data with the active
 * profile and its preferences, the 80 ms clock and stopwatch that time sessions and games, sidebar
 * navigation, saving and recovery. StopActive is the common teardown: it saves recovery data,
 * stops timers and sounds, clears the session and game engines, and restores the sidebar. Navigate
 * and the arcade start methods call it before building a new page. Theme handling keeps the
 * title-bar picker, the stored preference and the applied palette in step. RunThemeSmoke drives
 * those paths and reports each result through a check callback.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using VelreRa.Models;
using VelreRa.Services;
using VelreRa.Views;

namespace VelreRa;

public partial class MainWindow
{
    /// <summary>
    /// Walks the visual tree depth first and yields each descendant of type T, each one before its
    /// own children. The parent itself is not included.
    /// </summary>
    static IEnumerable<T> Descendants<T>(DependencyObject parent) where T:DependencyObject
    {
        for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is T typed) yield return typed;
            foreach (var item in Descendants<T>(child)) yield return item;
        }
    }
    void InitializeThemePicker()
    {
        ThemePicker.ItemsSource = Ui.ThemeNames;
        ThemePicker.SelectedItem = Pref.Theme;
        ThemePicker.SelectionChanged += (_, _) =>
        {
            // The guard flag stops the picker from re-applying a theme when UpdateThemePicker
            // changes the selection in code.
            if (!updatingThemePicker && ThemePicker.SelectedItem is string theme) ChangeTheme(theme);
        };
    }
    void UpdateThemePicker()
    {
        // Does nothing until the picker has items, or when it already shows the active profile's
        // theme.
        if (ThemePicker.ItemsSource == null || ThemePicker.SelectedItem as string == Pref.Theme) return;
        updatingThemePicker = true;
        try { ThemePicker.SelectedItem = Pref.Theme; }
        finally { updatingThemePicker = false; }
    }
    /// <summary>
    /// Unknown theme names are ignored. A known theme is stored in the active profile's preferences
    /// and applied, and the status line changes only if saving succeeds.
    /// </summary>
    void ChangeTheme(string theme)
    {
        if (!Ui.ThemeNames.Contains(theme)) return;
        Pref.Theme = theme; Pref.AppearanceVersion = 1; Ui.Theme(Pref);
        UpdateThemePicker();
        if (Save()) Status.Text = $"Theme: {theme} • Saved for {Profile.Name}. All screens use this palette.";
    }
    UIElement ThemeChoices()
    {
        var panel = new WrapPanel();
        foreach (var theme in Ui.ThemeNames)
        {
            var selected = theme; var colors = Ui.ThemeColors(theme);
            var swatch = new StackPanel { Orientation = Orientation.Horizontal, Margin = new System.Windows.Thickness(0,0,0,7) };
            // The swatch shows palette colours 0 to 2 and 5 to 6, five chips when the palette has
            // at least seven entries.
            foreach (var color in colors.Take(3).Concat(colors.Skip(5).Take(2)))
                swatch.Children.Add(new Border{Width=24,Height=12,Background=Ui.HexBrush(color),CornerRadius=new System.Windows.CornerRadius(3),Margin=new System.Windows.Thickness(0,0,3,0)});
            var button = Ui.Button("", () => ChangeTheme(selected));
            button.Content = Ui.Stack(swatch, Ui.Text(theme, 14, true, "TextBrush"));
            button.MinWidth = 154; button.HorizontalContentAlignment=System.Windows.HorizontalAlignment.Left;
            button.ToolTip = "Use " + theme + " across the whole app";
            System.Windows.Automation.AutomationProperties.SetName(button,"Use " + theme + " theme");
            panel.Children.Add(button);
        }
        return panel;
    }
    /// <summary>
    /// Self-check of theme behaviour. It switches every theme and checks that the shared panel
    /// brush keeps the same object, that the choice is saved in the stored profile, and that the
    /// window and sidebar follow it. It also checks that a theme change keeps a running lesson and
    /// game, and that the picker fits at a 900 by 680 window. Screenshots are written to the
    /// directory for three themes.
    /// </summary>
    async Task RunThemeSmoke(string directory, Action<bool,string> check)
    {
        Navigate("Dashboard"); var beforePanel = Ui.B("PanelBrush");
        check(ThemePicker.Items.Cast<string>().SequenceEqual(Ui.ThemeNames),"Title-bar selector exposes every supported theme");
        var upgraded = new Preferences{Theme="Forest"}; Ui.UpgradeAppearance(upgraded);
        check(upgraded.Theme=="Forest","Appearance migration preserves an existing non-pink preference");
        foreach (var theme in Ui.ThemeNames)
        {
            ThemePicker.SelectedItem=theme; await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Render); UpdateLayout();
            check(Pref.Theme==theme && ReferenceEquals(beforePanel,Ui.B("PanelBrush")),"Theme changes existing shared UI brushes live: " + theme);
            check(StorageService.Load().Students.First(p=>p.Id==Profile.Id).Settings.Theme==theme,"Theme choice persists in the active profile: " + theme);
            check(Equals(Background,Ui.B("BgBrush")) && Equals(Navigation.Background,Ui.B("PanelBrush")),"Window and sidebar follow the selected palette: " + theme);
            if (theme is "Ocean" or "Light" or "Forest")
            {
                var shot=new System.Windows.Media.Imaging.RenderTargetBitmap((int)ActualWidth,(int)ActualHeight,96,96,System.Windows.Media.PixelFormats.Pbgra32); shot.Render(this);
                var encoder=new System.Windows.Media.Imaging.PngBitmapEncoder(); encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(shot));
                using var stream=File.Create(Path.Combine(directory,"40-theme-"+theme+".png")); encoder.Save(stream);
            }
        }
        // Needs at least one other student profile: it gives that profile the Light theme and
        // makes it active, to check that the picker follows the active profile.
        var selectedProfile=Profile.Id; var other=data.Students.First(p=>p.Id!=selectedProfile); other.Settings.Theme="Light"; data.ActiveStudentId=other.Id;
        Ui.Theme(Pref); Navigate("Dashboard");
        check(Pref.Theme=="Light" && ThemePicker.SelectedItem?.ToString()=="Light","Switching profiles restores its own theme in the selector");
        data.ActiveStudentId=selectedProfile; Ui.Theme(Pref); Navigate("Dashboard");
        ChangeTheme("Midnight");
        // Starts a lesson and types one character, so the later checks can confirm that theme
        // changes leave the engine, the input box, the typed text and the attempt count unchanged.
        Start(new SessionSpec{Text="theme continuity",Mode="Theme continuity QA"}); Type('t');
        var session=engine; var field=input; var attempts=engine.Attempts;
        foreach (var theme in new[]{"Ocean","Light","Rose"})
        {
            ThemePicker.SelectedItem=theme;
            check(ReferenceEquals(engine,session) && ReferenceEquals(input,field) && engine.Typed=="t" && engine.Attempts==attempts,"Changing theme preserves the running lesson and typed input: " + theme);
        }
        StartArcade(new ArcadeSpec{Mode="Balloon Pop",Language="English",Seconds=60});
        var game=arcade; var view=arcadeView;
        ThemePicker.SelectedItem="Forest";
        check(ReferenceEquals(arcade,game) && ReferenceEquals(arcadeView,view),"Changing theme preserves the running word game");
        Navigate("Dashboard");
        Width=900; Height=680; UpdateLayout(); await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Render); UpdateLayout();
        var pickerBounds=ThemePicker.TransformToAncestor(this).TransformBounds(new System.Windows.Rect(0,0,ThemePicker.ActualWidth,ThemePicker.ActualHeight));
        var languageBounds=TeachingLanguage.TransformToAncestor(this).TransformBounds(new System.Windows.Rect(0,0,TeachingLanguage.ActualWidth,TeachingLanguage.ActualHeight));
        // The picker must lie inside the window, end no more than 1 pixel past the left edge of
        // the language selector, and be at least 100 wide.
        check(pickerBounds.Left>=0 && pickerBounds.Right<=languageBounds.Left+1 && ThemePicker.ActualWidth>=100,"Global theme and language controls fit the minimum window width");
        Width=1280; Height=840; ChangeTheme("Rose"); Navigate("Dashboard");
    }
    /// <summary>
    /// Looks up the active student on every access, so profile switches take effect at once; First
    /// throws if no student has the active id.
    /// </summary>
    StudentProfile Profile => data.Students.First(x => x.Id == data.ActiveStudentId);
    Preferences Pref => Profile.Settings;
    readonly SpeechService speech = new();
    readonly Dictionary<string,string> fingerCourseSelections = new();
    readonly Dictionary<string,int> fingerCourseTestDurations = new();
    int fingerDemoMilliseconds = 2400;
    int fingerTestSeconds = 60;
    int renderedRevision = -1;
    sealed partial record FingerStageChoice(FingerCourseStage Stage,string Label);
    /// <summary>
    /// The academy data is loaded while the field initialises, before the constructor body runs, so
    /// the constructor can upgrade each profile's settings.
    /// </summary>
    AcademyData data = StorageService.Load();
    readonly List<Lesson> lessons = Curriculum.All();
    /// <summary>
    /// Fires every 80 ms while a session or game runs and calls Tick.
    /// </summary>
    readonly System.Windows.Threading.DispatcherTimer clock = new() { Interval = TimeSpan.FromMilliseconds(80) };
    /// <summary>
    /// Measures time since the current session or game started or resumed, and is added to offset
    /// to give the current time.
    /// </summary>
    readonly Stopwatch watch = new();
    readonly SoundService sounds = new();
    string page = "Dashboard";
    readonly Dictionary<string,Button> nav = new();
    static readonly Uri BrandWebsite = new("https://zenonetwork.example/");
    static readonly Uri BrandCatalog = new("https://zenonetwork.example/products/");
    static readonly string[] GameDescriptions =
    {
        "Beat your recorded ghost on a glowing 3D course. Accurate keys move your car.",
        "Build a clean combo and cross the checkpoints on your bike.",
        "Power a ship with correct typing. Thirteen mistakes exhaust its shields.",
        "Collect twelve treasures along the islands by completing the passage.",
        "Each correct character reduces the guardian's health. Finish before time expires.",
        "Clear the meteor route with accurate typing. Every three errors cost a life.",
        "Grow a calm garden one word at a time. A gentle mode for beginners.",
        "Keep a clean-key combo while travelling the rhythm course.",
        "Open the gates with precise code and symbol typing.",
        "Race through a numeric data-entry course and build ten-key confidence."
    };
    /// <summary>
    /// Profile settings are upgraded, and the Numeric language becomes English, before any UI reads
    /// them. InitializeComponent must run before the named elements are touched.
    /// </summary>
    public MainWindow()
    {
        foreach (var profile in data.Students) { Ui.UpgradeAppearance(profile.Settings); if (profile.Settings.Language=="Numeric") profile.Settings.Language="English"; }
        InitializeComponent();
        Ui.Theme(Pref); Ui.MotionAllowed = () => !Pref.ReducedMotion;
        FontFamily = new(Pref.DyslexiaFont ? "Verdana" : "Segoe UI");
        UpdateTeachingLanguage();
        InitializeThemePicker();
        var area = SystemParameters.WorkArea;
        // Fits the window to the work area: with a 728-high work area and a height of 840, Height
        // becomes 704 unless MinHeight is larger.
        MinWidth = Math.Min(MinWidth, area.Width);
        MinHeight = Math.Min(MinHeight, area.Height);
        Width = Math.Min(Width, Math.Max(MinWidth, area.Width - 24));
        Height = Math.Min(Height, Math.Max(MinHeight, area.Height - 24));
        foreach (var item in new[] { ("⌂","Dashboard"), ("☞","Finger Training"), ("⌨","Lesson Library"), ("◈","Keyboard Lab"), ("✦","Smart Tutor"), ("◷","Speed & Exam"), ("▶","Game Arcade"), ("◇","100-Level Journey"), ("◎","Challenges"), ("▥","Analytics"), ("☆","Achievements"), ("♙","Classroom"), ("Z","Renvirio Network Labs"), ("⚙","Settings") })
        {
            var key = item.Item2;
            var b = Ui.Button($"{item.Item1}   {key}", () => Navigate(key));
            b.HorizontalContentAlignment=System.Windows.HorizontalAlignment.Left;
            b.Margin=new(0,2,0,2); b.Padding=new(12,9,8,9);
            // Buttons are keyed by page name so Navigate can highlight the current page.
            nav[key] = b; NavItems.Children.Add(b);
        }
        clock.Tick += (_,_) => Tick();
        // Losing focus flags a running exam session and pauses an unpaused game, which also saves
        // its snapshot.
        Deactivated += (_,_) => {
            if (engine?.Started == true && !engine.Finished && engine.Spec.Exam) engine.Flag("Window focus lost");
            if (arcade != null && !arcadePaused) ToggleArcadePause();
        };
        // Recovery data is captured before the final Save, so an unfinished lesson or game is
        // written to disk on close.
        Closing += (_, _) => { StopFingerCourseDemo(false); hands?.Stop(); SaveRecovery(); clock.Stop(); sounds.Stop(); speech.Dispose(); Save(); };
        StateChanged += (_,_) => { MaxButton.Content=WindowState==WindowState.Maximized?"❐":"□"; Frame.Margin=WindowState==WindowState.Maximized?new(7):new(0); Frame.CornerRadius=WindowState==WindowState.Maximized?new(0):new(14); };
        ShowDashboard(); RefreshProfile();
        Status.Text = StorageService.LoadNotice ?? "FREE LEARNING FOR EVERYONE   •   English / اردو / Numeric   •   Saved on this computer";
    }
    void RefreshProfile() { ProfileButton.Content=$"{Profile.Name}\nLevel {Profile.Level}  ·  {Profile.Xp} XP"; UpdateThemePicker(); }
    /// <summary>
    /// Only IO and access errors are caught and shown in the status line, returning false; other
    /// exceptions propagate.
    /// </summary>
    bool Save()
    { try { StorageService.Save(data); RefreshProfile(); return true; } catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { Status.Text="Could not save progress: " + exception.Message; return false; } }
    StackPanel Header(string title,string subtitle,bool language=true)
    { var s=Ui.Stack(Ui.Text(title,32,true),Ui.Text(subtitle,15,false,"MutedBrush")); if(language)s.Children.Add(Ui.Row(Ui.Text(Pref.Language=="Urdu"?"اردو • تمام اسباق اور گیمز":"ENGLISH • ALL LESSONS AND GAMES",13,true,"AccentBrush"),Ui.Text("FREE • OFFLINE • YOUR OWN PACE",11,true,"AccentBrush"))); s.Margin=new(0,0,0,18); return s; }
    void SetPage(UIElement content)
    {
        MainContent.Content = content;
        PageScroll.ScrollToTop();
        if (content is FrameworkElement element) Ui.Enter(element, Pref.ReducedMotion);
    }
    /// <summary>
    /// An unfinished game is snapshotted. A started session is first ticked to the current time: if
    /// that finishes it, it is recorded through Finish; otherwise its snapshot is stored.
    /// </summary>
    void SaveRecovery()
    {
        if (arcade != null && !arcade.Finished) Profile.ArcadeRecovery = arcade.Snapshot();
        if (engine?.Started==true)
        {
            if(!engine.Finished) engine.Tick(offset+watch.Elapsed.TotalSeconds);
            if(engine.Finished) Finish(); else Profile.Recovery=engine.Snapshot();
        }
    }
    void StopActive()
    {
        StopFingerCourseDemo(false);
        // SaveRecovery must run before the engine fields are cleared. Restoring the 218-wide
        // sidebar undoes focus mode's collapsed navigation.
        hands?.Stop(); SaveRecovery(); clock.Stop(); watch.Stop(); engine=null; arcade=null; sounds.Stop(); speech.Stop(); PracticeHud.Visibility=Visibility.Collapsed; NavColumn.Width=new(218); Navigation.Visibility=Visibility.Visible;
    }
    /// <summary>
    /// The highlight uses resource references, so it follows later theme changes. Any unmatched
    /// target, including Settings, falls through to the settings page.
    /// </summary>
    void Navigate(string target) { StopActive(); Save(); page=target; UpdateTeachingLanguage(); foreach(var item in nav)item.Value.SetResourceReference(Control.BorderBrushProperty,item.Key==target?"AccentBrush":"LineBrush");
        switch(target){case "Dashboard":ShowDashboard();break;case "Finger Training":ShowFingerCourse();break;case "Lesson Library":ShowLessons();break;case "Keyboard Lab":ShowKeyboardLab();break;case "Smart Tutor":ShowSmart();break;case "Speed & Exam":ShowTests();break;case "Game Arcade":ShowGames();break;case "100-Level Journey":ShowCampaign();break;case "Challenges":ShowChallenges();break;case "Analytics":ShowAnalytics();break;case "Achievements":ShowAchievements();break;case "Classroom":ShowClassroom();break;case "Profiles":ShowProfiles();break;case "Renvirio Network Labs":ShowBrand();break;default:ShowSettings();break;} }
    void Profiles_Click(object s,RoutedEventArgs e)=>Navigate("Profiles");
    void Website_Click(object s,RoutedEventArgs e)=>OpenBrandWebsite(BrandWebsite);
    void Minimize_Click(object s,RoutedEventArgs e)=>SystemCommands.MinimizeWindow(this); void Maximize_Click(object s,RoutedEventArgs e){ if(WindowState==WindowState.Maximized)SystemCommands.RestoreWindow(this); else SystemCommands.MaximizeWindow(this); } void Close_Click(object s,RoutedEventArgs e)=>Close();
    void StartLesson(Lesson l)=>Start(new SessionSpec{Text=l.Text,Mode=l.Title,Language=l.Language,LessonId=l.Id,RequiredWpm=l.RequiredWpm,RequiredAccuracy=l.RequiredAccuracy,BackspaceAllowed=Pref.Backspace,Blind=Pref.BlindKeyboard,KeySequence=l.KeySequence.ToList()});
    /// <summary>
    /// Without explicit text, the passage length is at least 100 or three times the seconds: 60
    /// seconds gives 180 and 0 gives 100. A timed run repeats its text until time runs out.
    /// </summary>
    SessionSpec Practice(string mode,string? text=null,int seconds=0)=>new(){Mode=mode,Language=Pref.Language,Text=text??Curriculum.Passage(Pref.Language,73,Math.Max(100,seconds*3)),LimitSeconds=seconds,RepeatUntilTime=seconds>0,BackspaceAllowed=Pref.Backspace,Blind=Pref.BlindKeyboard};
}
