/*
 * Builds the guided finger-training page, where the learner picks a stage, launches practice or a
 * timed test, and watches an animated hand demonstration of that stage's keys. ShowFingerCourse
 * renders the page once, and its local Build function refreshes the stage details and the demo
 * whenever the picker, the course map, a section button or an arrow button changes stage. The demo
 * keeps its state in shared fields: timer, hand coach, keyboard view, readout, play button, stage
 * and page root. StopFingerCourseDemo clears those fields, and FingerCourseDemoView sets them
 * again. Each timer tick advances fingerDemoIndex, and RenderFingerDemoKey maps that index to a
 * key plus a Shift/AltGr layer. The demo pauses itself once its root is no longer the content on
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using VelreRa.Services;
using VelreRa.Models;
using VelreRa.Views;

namespace VelreRa;

public partial class MainWindow : Window
{
    sealed partial record FingerStageChoice
    {
        /// <summary>
        /// The label is the stage number padded to two digits plus the title, so stage 3 titled
        /// "Home row" reads "03 · Home row".
        /// </summary>
        public FingerStageChoice(FingerCourseStage stage) : this(stage, $"{stage.Number:00} · {stage.Title}") { }
    }
    void ShowFingerCourse(string stageId = null)
    {
        // Any demo from an earlier render is stopped here, and all its fields are cleared,
        // including the picker, before new controls are built.
        StopFingerCourseDemo();
        var language = FingerCourseLanguage;
        // Stage selection is remembered per learner and language.
        var selectionKey = Profile.Id + "|" + language;
        var stages = FingerCourse.Stages(language);
        var recommended = FingerCourse.Recommend(Profile, language);
        // The stage is chosen in this order: the explicit stageId argument, then the choice
        // remembered for this profile and language, then the recommended stage.
        var selected = stageId ?? fingerCourseSelections.GetValueOrDefault(selectionKey) ?? recommended.Id;
        // A remembered or passed id that matches no stage in this language falls back to the
        // recommended stage.
        var current = stages.FirstOrDefault(stage => stage.Id == selected) ?? recommended;
        // The picker and the course map share this list, so an index into choices is also a valid
        // SelectedIndex for either control.
        var choices = stages.Select(stage => new FingerStageChoice(stage)).ToList();
        // A stage counts once its speed test is passed.
        var passed = stages.Count(stage => FingerCourse.Progress(Profile, stage).TestPassed);
        var root = Ui.Stack(
            Ui.Text(FingerCopy("Basic finger training — start here", "انگلیوں کی بنیادی تربیت — یہاں سے شروع کریں"), 28, true, "TextBrush"),
            Ui.Text(FingerCopy("1. Watch the finger path   2. Practise the same keys   3. Test your speed",
                "۱۔ انگلی کا راستہ دیکھیں   ۲۔ انہی کیز کی مشق کریں   ۳۔ رفتار کا ٹیسٹ دیں"), 14, false, "MutedBrush"),
            Ui.Text(FingerCopy($"{passed}/{stages.Count} stage tests passed · All stages stay available for review.",
                $"{stages.Count} میں سے {passed} مرحلوں کے ٹیسٹ مکمل · ہر مرحلہ دوبارہ کھول سکتے ہیں۔"), 12, true, "AccentBrush"));
        // Build later calls StopFingerCourseDemo(true), which clears this field, and
        // FingerCourseDemoView then sets it back to the same root.
        fingerCourseRoot = root;
        AutomationProperties.SetName(root, "Guided finger training course");

        var sections = new WrapPanel();
        // GroupBy keeps the order in which each group first appears in stages, so the sections
        // follow course order.
        foreach (var group in stages.GroupBy(stage => stage.Group))
        {
            var first = group.First();
            // A section counts the stages whose speed test is passed.
            var completed = group.Count(stage => FingerCourse.Progress(Profile, stage).TestPassed);
            // The click handler reads the fingerStagePicker field when clicked, after the picker
            // has been created below. Setting SelectedIndex raises the picker's SelectionChanged,
            // which calls Build with the group's first stage.
            var button = Ui.Button($"{group.Key}  ({completed}/{group.Count()})", () =>
            {
                var index = choices.FindIndex(choice => choice.Stage.Id == first.Id);
                if (index >= 0) fingerStagePicker.SelectedIndex = index;
                root.Focus();
            });
            AutomationProperties.SetName(button, "Training section " + group.Key);
            sections.Children.Add(button);
        }
        FrameworkElement sectionMenu = new Expander
        {
            Header = FingerCopy("Choose a training section · complete keyboard", "تربیت کا حصہ منتخب کریں · مکمل کی بورڈ"),
            Content = sections, IsExpanded = false
        };
        AutomationProperties.SetName(sectionMenu, "Browse all keyboard training sections");
        sectionMenu.SetResourceReference(Control.ForegroundProperty, "TextBrush");
        root.Children.Add(sectionMenu);

        // A compact, accessible stage switcher.
        fingerStagePicker = new ComboBox
        {
            ItemsSource = choices, DisplayMemberPath = nameof(FingerStageChoice.Label),
            MinWidth = 0, HorizontalAlignment = HorizontalAlignment.Stretch,
            ClipToBounds = true
        };
        AutomationProperties.SetName(fingerStagePicker, "Choose finger training stage");
        var picker = new Grid();
        picker.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        picker.Children.Add(fingerStagePicker);
        root.Children.Add(picker);
        var stageTitle = Ui.Text("", 21, true, "AccentBrush"); AutomationProperties.SetName(stageTitle, "Finger training selected stage");
        var stageInstruction = Ui.Text("", 14, false, "MutedBrush"); stageInstruction.FlowDirection = language == "Urdu" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        var newKeys = Ui.Text("", 17, true); newKeys.FlowDirection = FlowDirection.LeftToRight;
        var mastery = Ui.Text("", 12, false, "MutedBrush");
        FrameworkElement instructionPanel = new Expander
        {
            Header = FingerCopy("Read the finger placement instructions", "انگلیوں کی جگہ رکھنے کی ہدایات پڑھیں"),
            Content = stageInstruction, IsExpanded = false
        };
        instructionPanel.SetResourceReference(Control.ForegroundProperty, "TextBrush");
        var context = Ui.Stack(stageTitle, newKeys, mastery, instructionPanel);
        root.Children.Add(Ui.Card(context, 16));
        // The duration is stored in seconds in fingerTestSeconds, so it survives re-renders. Any
        // stored value other than 120, 180 or 300 shows as "1 minute".
        var duration = Ui.Combo(new[] { "1 minute", "2 minutes", "3 minutes", "5 minutes" },
            fingerTestSeconds switch { 120 => "2 minutes", 180 => "3 minutes", 300 => "5 minutes", _ => "1 minute" }, null);
        duration.MinWidth = 130;
        AutomationProperties.SetName(duration, "Finger training test duration");
        // Index 1, 2 and 3 map to 120, 180 and 300 seconds. Index 0, or -1 when nothing is
        // selected, maps to 60.
        duration.SelectionChanged += (_, _) => fingerTestSeconds = duration.SelectedIndex switch { 1 => 120, 2 => 180, 3 => 300, _ => 60 };

        // The lambda captures the local current, which Build reassigns, so practice always starts
        // the stage shown at click time.
        var practice = Ui.Button(FingerCopy("2 · Practise these keys", "۲ · ان کیز کی مشق کریں"), () => StartFingerCourse(current), true);
        AutomationProperties.SetName(practice, "Start finger training practice");
        // fingerTestSeconds is read when clicked, so a duration change made after rendering
        // applies to the next test.
        var test = Ui.Button(FingerCopy("3 · Stage speed test", "۳ · مرحلے کا رفتار ٹیسٹ"), () => StartFingerCourse(current, true, fingerTestSeconds));
        AutomationProperties.SetName(test, "Start finger training speed test");
        root.Children.Add(Ui.Row(practice, test, duration));
        // The Backspace notice reflects the preference at render time only.
        root.Children.Add(Ui.Text(Pref.Backspace
            ? FingerCopy("Backspace is allowed. Correcting a mistake keeps that error in your accuracy history.",
                "بیک اسپیس کی اجازت ہے۔ غلطی درست کرنے کے بعد بھی وہ درستگی کے ریکارڈ میں شمار ہوگی۔")
            : FingerCopy("Backspace is off for this profile. Change it in Settings if you want to practise with corrections.",
                "اس پروفائل میں بیک اسپیس بند ہے۔ اصلاح کے ساتھ مشق کے لیے سیٹنگز میں اسے بدلیں۔"),
            12, false, "MutedBrush"));
        var demoBody = new System.Windows.Controls.ContentControl();
        AutomationProperties.SetName(demoBody, "Animated finger demonstration");
        root.Children.Add(Ui.Card(demoBody, 12));
        var map = new ListBox
        {
            ItemsSource = choices, DisplayMemberPath = nameof(FingerStageChoice.Label), Height = 270, FontSize = 14,
            Padding = new Thickness(8), Background = Ui.B("BgBrush"), Foreground = Ui.B("TextBrush"), BorderBrush = Ui.B("LineBrush")
        };
        AutomationProperties.SetName(map, "Finger training course map");
        // Virtualization only works with item-based scrolling, which is why CanContentScroll is
        // also set to true.
        VirtualizingPanel.SetIsVirtualizing(map, true);
        ScrollViewer.SetCanContentScroll(map, true);
        // This flag is raised while Build sets the map's SelectedIndex, so the map's
        // SelectionChanged handler ignores that change and does not call Build again.
        bool selecting = false;
        // Build is the single place where a stage becomes current. It remembers the choice, syncs
        // both selectors, fills the details card and replaces the demo.
        void Build(FingerCourseStage candidate)
        {
            // current is updated first so that the picker handler, fired by the SelectedIndex
            // change below, sees the same id and does not call Build again.
            current = candidate;
            fingerCourseSelections[selectionKey] = candidate.Id;
            fingerStagePicker.SelectedIndex = Math.Max(0, choices.FindIndex(choice => choice.Stage.Id == candidate.Id));
            stageTitle.Text = candidate.Title;
            // The flow direction of the key line is worked out again on every Build, which
            // overrides the left-to-right value set when the control was created.
            newKeys.FlowDirection = (language is "Urdu" or "Roman Urdu" or "Hindi" or "") ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // NewKeys takes priority, and DemoKeys is used only when a stage introduces no new
            // keys.
            var demonstratedKeys=candidate.NewKeys.Count>0?candidate.NewKeys:candidate.DemoKeys;
            newKeys.Text=FingerCopy("NEW / FOCUS KEYS: ","نئی / توجہ کی کیز: ")+string.Join("   ",demonstratedKeys.Take(14).Select(id=>FingerKeyCaption(candidate,id)));
            // At most 14 captions are shown. With 20 keys, 14 captions appear followed by "· 20
            // keys", while the tooltip lists all 20.
            if(demonstratedKeys.Count>14)newKeys.Text+=FingerCopy($"  ·  {demonstratedKeys.Count} keys",$"  ·  {demonstratedKeys.Count} کیز");
            newKeys.ToolTip=string.Join("   ",demonstratedKeys.Select(id=>FingerKeyCaption(candidate,id)));
            // The modifier note is appended after the keys. A stage needing both modifiers gets
            // "Shift AltGr".
            if(candidate.Shift||candidate.AltGr)newKeys.Text+="   ·   "+(candidate.Shift?"Shift ":"")+(candidate.AltGr?"AltGr":"");
            stageInstruction.Text = candidate.Instruction;
            var progress=FingerCourse.Progress(Profile,candidate);
            mastery.Text=FingerCopy($"{candidate.Group} · Practice: {(progress.PracticeCompleted?"complete":"to do")} · Test: {(progress.TestPassed?"passed":"to do")} · Test goal {candidate.RequiredAccuracy}% accuracy / {candidate.RequiredWpm:0.#} WPM / at least {candidate.MinimumTestCharacters} correct characters · Best test {progress.BestWpm:0.#} WPM",$"{candidate.Group} · مشق: {(progress.PracticeCompleted?"مکمل":"باقی")} · ٹیسٹ: {(progress.TestPassed?"کامیاب":"باقی")} · ٹیسٹ کا ہدف {candidate.RequiredAccuracy}% درستگی / {candidate.RequiredWpm:0.#} WPM / کم از کم {candidate.MinimumTestCharacters} درست حروف · بہترین ٹیسٹ {progress.BestWpm:0.#} WPM");
            // Passing true keeps the picker field alive for the handlers and section buttons. The
            // other demo fields are dropped and rebuilt by FingerCourseDemoView.
            StopFingerCourseDemo(true);
            demoBody.Content = FingerCourseDemoView(candidate, root);
            selecting = true; map.SelectedIndex = Math.Max(0, choices.FindIndex(choice => choice.Stage.Id == candidate.Id)); selecting = false;
        }
        fingerStagePicker.SelectionChanged += (_, _) =>
        {
            // SelectedIndex is -1 when the selection is cleared, and there is no stage to build
            // then.
            if (selecting || fingerStagePicker.SelectedIndex < 0) return;
            var selected = choices[fingerStagePicker.SelectedIndex].Stage;
            if (selected.Id != current.Id) Build(selected);
        };
        map.SelectionChanged += (_, _) =>
        {
            if (selecting || map.SelectedIndex < 0) return;
            var selected = choices[map.SelectedIndex].Stage;
            if (selected.Id != current.Id) Build(selected);
        };
        var arrows = Ui.Row(Ui.Button(FingerCopy("← Previous step", "پچھلا مرحلہ →"), () =>
            {
                // The previous stage is the last one before current in course order. On the first
                // stage it is null and nothing happens.
                var previous = stages.TakeWhile(stage => stage.Id != current.Id).LastOrDefault();
                if (previous != null) Build(previous);
            }, false),
            Ui.Button(FingerCopy("Suggested step", "تجویز کردہ مرحلہ"), () => Build(recommended), false),
            Ui.Button(FingerCopy("Next step →", "اگلا مرحلہ ←"), () =>
            {
                // On the last stage the button does nothing.
                var next = stages.SkipWhile(stage => stage.Id != current.Id).Skip(1).FirstOrDefault();
                if (next != null) Build(next);
            }, false));
        root.Children.Add(arrows);
        FrameworkElement courseMap = new Expander
        {
            Header = FingerCopy($"Browse the complete {stages.Count}-stage course", $"تمام {stages.Count} مراحل دیکھیں"),
            Content = map, IsExpanded = true
        };
        courseMap.SetResourceReference(Control.ForegroundProperty, "TextBrush");
        root.Children.Add(courseMap);
        // The numbers button renders the whole page again, preselecting the first stage whose Id
        // contains "number" (case-sensitive).
        root.Children.Add(Ui.Row(Ui.Button(FingerCopy("Keyboard controls & NumPad →", "کنٹرول کیز اور نمبر پیڈ ←"),
            () => Navigate("Keyboard Lab"), false),
            Ui.Button(FingerCopy("Numbers / NumPad lessons →", "اعداد / نمبر پیڈ کے اسباق ←"),
                () => ShowFingerCourse(stages.First(stage => stage.Id.Contains("number", StringComparison.Ordinal)).Id), false)));

        root.Children.Add(Ui.Text(FingerCopy("The app shows which finger to use; a standard keyboard cannot check which physical finger pressed the key. Slow, correct practice builds the habit.",
            "ایپ درست انگلی کی رہنمائی کرتی ہے؛ عام کی بورڈ یہ نہیں جانچ سکتا کہ آپ نے کون سی انگلی استعمال کی۔ آہستہ اور درست مشق سے عادت بنائیں۔"), 12, false, "MutedBrush"));
        // Leaving the page stops the timer and releases the demo references. A newer render
        // replaces fingerCourseRoot, and an old root unloading later must not stop the newer demo.
        root.Unloaded += (_, _) => { if (fingerCourseRoot == root) StopFingerCourseDemo(); };
        // Build runs last, once every control it updates exists and the root has been set as the
        // page.
        SetPage(root); Build(current);
    }
    /// <summary>
    /// Returns the on-screen caption for a key. Stages with a key sequence show the raw id.
    /// Otherwise, when a layer is given for a single-character key, the caption is the character
    /// that layer produces in the stage language; in every other case it is the stage's key label.
    /// Urdu captions also show the physical key when it differs, so an output "x" on key F reads "x
    /// [F]".
    /// </summary>
    static string FingerKeyCaption(FingerCourseStage stage, string id, int? layer = null)
    {
        var key = KeyboardCatalog.Rows.SelectMany(row => row).FirstOrDefault(key => key.Id == id);
        if (stage.KeySequence.Count > 0) return id;
        var output = layer != null && key != null && key.Normal.Length == 1
            ? FingerCourse.KeyOutput(stage.Language, id, layer.Value) : FingerCourse.KeyLabel(stage, id);
        // Control keys are mapped to their characters so that KeyboardCatalog.Visible can return a
        // printable name for them.
        var visible = key != null && key.Normal.Length == 1 ? key.Normal.ToUpperInvariant() :
            KeyboardCatalog.Visible(id switch { "Return" => "\n", "Tab" => "\t", "Space" => " ", _ => id });
        return stage.Language == "Urdu" && output != visible ? $"{output} [{visible}]" : output;
    }

    void StartFingerCourse(FingerCourseStage stage, bool test = false, int seconds = 60)
    {
        fingerCourseSelections[Profile.Id + "|" + stage.Language] = stage.Id;
        // The selection is remembered under the same profile|language key used by
        // ShowFingerCourse, so returning to the page reopens this stage. Backspace follows the
        // profile preference, and blind mode is always off here.
        page = "Finger Training"; var spec = FingerCourse.BuildSpec(stage, test, seconds); spec.BackspaceAllowed = Pref.Backspace; spec.Blind = false; Start(spec);
    }

    /// <summary>
    /// The animated demonstration of one stage. StopFingerCourseDemo clears the stage and the page
    /// root, so both are set again first: RenderFingerDemoKey needs the stage, and the timer runs
    /// only while root is the page on screen.
    /// </summary>
    FrameworkElement FingerCourseDemoView(FingerCourseStage selected, FrameworkElement root)
    {
        fingerCourseStage=selected; fingerCourseRoot=root;
        var panel=Ui.Stack(Ui.Text(FingerCopy("1 · WATCH: HOME → KEY → HOME","۱ · دیکھیں: بنیادی جگہ ← کی ← بنیادی جگہ"),14,true,"AccentBrush"),Ui.Text(selected.Numeric?FingerCopy("NUMPAD HOME: Index 4 · Middle 5 · Ring 6 · Thumb 0 · Pinky + / Enter","نمبر پیڈ: شہادت 4 · درمیانی 5 · ساتھ والی 6 · انگوٹھا 0 · چھوٹی + / Enter"):FingerCopy("Left hand: A S D F     |     Right hand: J K L ;     |     Thumbs: Space","بایاں ہاتھ: A S D F     |     دایاں ہاتھ: J K L ;     |     انگوٹھے: Space"),13,true,"TextBrush"));
        fingerDemoReadout=Ui.Text("",14,true,"Accent2Brush");
        AutomationProperties.SetName(fingerDemoReadout,"Finger demonstration current key");
        AutomationProperties.SetLiveSetting(fingerDemoReadout,AutomationLiveSetting.Polite);
        panel.Children.Add(fingerDemoReadout);
        fingerDemo=new HandCoach(Pref.ReducedMotion);
        panel.Children.Add(new Viewbox{Child=fingerDemo.Canvas,Stretch=System.Windows.Media.Stretch.Uniform,HorizontalAlignment=System.Windows.HorizontalAlignment.Stretch,MaxHeight=260});
        fingerDemoKeyboard=new KeyboardView(selected.Language,false,selected.Numeric||selected.KeySequence.Count>0){MaxHeight=205,HorizontalAlignment=System.Windows.HorizontalAlignment.Stretch};
        var keyboardExpander=new Expander{Header=FingerCopy("Show the keyboard below the hands","ہاتھوں کے نیچے کی بورڈ دیکھیں"),Content=fingerDemoKeyboard,IsExpanded=false};
        keyboardExpander.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty,"TextBrush");
        panel.Children.Add(keyboardExpander);
        var play=Ui.Button("",ToggleFingerDemo); fingerDemoPlayButton=play;
        // The button is disabled under reduced motion because PlayFingerDemo returns early then.
        // Its label is set by UpdateFingerDemoPlayButton below.
        play.IsEnabled=!Pref.ReducedMotion;
        // Next pauses playback before stepping, and RenderFingerDemoKey wraps the index once it
        // passes the last key.
        var next=Ui.Button(FingerCopy("Next key →","اگلی کی ←"),()=>{PauseFingerDemo();fingerDemoIndex++;RenderFingerDemoKey();});
        AutomationProperties.SetName(next,"Next finger demonstration key");
        // Replay returns to the first key and resumes playback unless reduced motion is on.
        var repeatDemo=Ui.Button(FingerCopy("Replay step","مرحلہ دوبارہ دیکھیں"),()=>{PauseFingerDemo();fingerDemoIndex=0;RenderFingerDemoKey();if(!Pref.ReducedMotion)PlayFingerDemo();});
        AutomationProperties.SetName(repeatDemo,"Replay finger demonstration");
        // The current interval picks the preselected speed: 3000 ms or more is Slow, 1800 ms or
        // less is Quick, and 2400 ms is Normal.
        var speed=Ui.Combo(new[]{"Slow","Normal","Quick"},fingerDemoMilliseconds>=3000?"Slow":fingerDemoMilliseconds<=1800?"Quick":"Normal",null);
        speed.MinWidth=115;
        AutomationProperties.SetName(speed,"Choose finger demonstration speed");
        // Slow, Normal and Quick set 3200, 2400 and 1800 ms. A running timer takes the new
        // interval at once.
        speed.SelectionChanged+=(_,_)=>{fingerDemoMilliseconds=speed.SelectedIndex switch{0=>3200,2=>1800,_=>2400};if(fingerDemoTimer!=null)fingerDemoTimer.Interval=TimeSpan.FromMilliseconds(fingerDemoMilliseconds);};
        panel.Children.Add(Ui.Row(play,next,repeatDemo,speed));
        panel.Children.Add(Ui.Text(Pref.ReducedMotion?FingerCopy("Reduced motion is on. Use Next key to study each static direction arrow.","حرکت کم کرنے کی ترتیب آن ہے۔ ہر تیر کو سمجھنے کے لیے اگلی کی دبائیں۔"):FingerCopy("Keep the other fingers at home. Return the moving finger after every reach; follow the direction arrow.","باقی انگلیاں بنیادی جگہ پر رکھیں۔ کی دبانے کے بعد انگلی واپس لائیں اور تیر کی سمت دیکھیں۔"),12,false,"MutedBrush"));
        // The first key is drawn before autoplay starts, so a paused or reduced-motion demo still
        // shows a target.
        fingerDemoIndex=0;RenderFingerDemoKey();UpdateFingerDemoPlayButton();if(!Pref.ReducedMotion)PlayFingerDemo();
        return panel;
    }

    void RenderFingerDemoKey()
    {
        var stage = fingerCourseStage;
        if (stage == null || fingerDemo == null || fingerDemoReadout == null) return;
        // Stages without DemoKeys demonstrate all of their KeyIds.
        var values = stage.DemoKeys.Count > 0 ? stage.DemoKeys : stage.KeyIds;
        if (values.Count == 0) return;
        // Each key is shown once per layer, so 3 keys with Layers [0,1] give 6 steps, and a stage
        // without layers gives 3.
        var total = values.Count * Math.Max(1, stage.Layers.Count);
        // The double modulo wraps in both directions. With 6 steps, index -1 becomes 5 and index 6
        // becomes 0.
        fingerDemoIndex = (fingerDemoIndex % total + total) % total;
        // Keys cycle within a layer before the layer advances. With 3 keys, index 4 picks
        // values[1] on Layers[1].
        var id = values[fingerDemoIndex % values.Count];
        var layer = stage.Layers.Count > 0 ? stage.Layers[fingerDemoIndex / values.Count] : 0;
        var printable = KeyboardCatalog.Printable.Any(key => key.Id == id);
        // Non-printable keys are always shown on layer 0, without modifiers.
        if (!printable) layer = 0;
        // Layer 1 means Shift, layer 2 means AltGr, and layer 3 means both.
        bool shift = printable && (layer == 1 || layer == 3);
        bool altGr = printable && layer >= 2;
        fingerDemo.SetDemoTarget(id, stage.Language, shift, altGr, stage.Numeric);
        // The hand animation runs only while the demo is playing and motion is allowed; otherwise
        // it is stopped.
        if (!fingerDemoPlaying || Pref.ReducedMotion) fingerDemo.Stop();
        MarkPhysicalChord(fingerDemoKeyboard, id);
        // The finger is looked up on the base physical key, so a chord id still finds its finger.
        var definition = KeyboardCatalog.Rows.SelectMany(row => row).FirstOrDefault(key => key.Id == PhysicalChordBase(id));
        if (shift && definition != null)
            fingerDemoKeyboard?.Mark(definition.Finger.StartsWith("Left", StringComparison.Ordinal) ? "RightShift" : "LeftShift");
        if (altGr) fingerDemoKeyboard?.Mark("RightAlt");
        fingerDemoReadout.Text = FingerCopy(
            $"Key {fingerDemoIndex + 1}/{total}: {(shift ? "Shift + " : "")}{(altGr ? "AltGr + " : "")}{FingerKeyCaption(stage, id, layer)} · {definition?.Finger ?? "Follow the highlighted finger"}",
            $"کی {fingerDemoIndex + 1}/{total}: {(shift ? "Shift + " : "")}{(altGr ? "AltGr + " : "")}{FingerKeyCaption(stage, id, layer)} · نمایاں انگلی استعمال کریں");
    }

    void OnFingerDemoTick(object sender, EventArgs e)
    {
        // The tick pauses instead of advancing once playback was stopped, reduced motion is on, or
        // another page has replaced this root in MainContent.
        if (!fingerDemoPlaying || Pref.ReducedMotion || fingerCourseRoot == null || MainContent.Content != fingerCourseRoot)
        { PauseFingerDemo(); return; }
        fingerDemoIndex++;
        RenderFingerDemoKey();
    }

    void PlayFingerDemo()
    {
        if (Pref.ReducedMotion || fingerCourseStage == null || fingerDemo == null) return;
        // The timer is created lazily at the current speed. StopFingerCourseDemo discards it, so
        // each new demo starts with a fresh timer.
        fingerDemoTimer ??= new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(fingerDemoMilliseconds) };
        // Removing the handler before adding it keeps repeated Play calls from attaching
        // OnFingerDemoTick more than once.
        fingerDemoTimer.Tick -= OnFingerDemoTick; fingerDemoTimer.Tick += OnFingerDemoTick;
        fingerDemoPlaying = true;
        // The current key is rendered at once, so the animation starts without waiting a full
        // interval.
        RenderFingerDemoKey();
        fingerDemoTimer.Start(); UpdateFingerDemoPlayButton();
    }

    void PauseFingerDemo()
    {
        // Pausing keeps the timer, the stage and the controls, so Play can resume from the same
        // index.
        fingerDemoTimer?.Stop(); fingerDemoPlaying = false; fingerDemo?.Stop(); UpdateFingerDemoPlayButton();
    }

    void ToggleFingerDemo() { if (fingerDemoPlaying) PauseFingerDemo(); else PlayFingerDemo(); }

    void UpdateFingerDemoPlayButton()
    {
        if (fingerDemoPlayButton == null) return;
        fingerDemoPlayButton.Content = fingerDemoPlaying ? FingerCopy("Pause demo", "نمائش روکیں") : FingerCopy("Play demo", "نمائش چلائیں");
        AutomationProperties.SetName(fingerDemoPlayButton, fingerDemoPlaying ? "Pause finger demonstration" : "Play finger demonstration");
    }

    void StopFingerCourseDemo(bool preservePicker = false)
    {
        // The Tick handler is detached and the timer dropped, so a stopped demo can no longer
        // advance.
        if (fingerDemoTimer != null) { fingerDemoTimer.Stop(); fingerDemoTimer.Tick -= OnFingerDemoTick; fingerDemoTimer = null; }
        fingerDemo?.Stop(); fingerDemoPlaying = false; fingerDemo = null; fingerDemoKeyboard = null;
        fingerDemoReadout = null; fingerDemoPlayButton = null; fingerCourseStage = null; fingerCourseRoot = null;
        // Build passes true because the picker and its handlers stay in use across stage changes.
        // A full re-render clears the picker too.
        if (!preservePicker) fingerStagePicker = null;
    }
}
