/*
 * Drives a scripted walk through the finger-training course in the live window and reports each
 * expectation to the supplied check callback as a pass flag plus a description. At labelled points
 * it saves screenshots into the given directory. Each step reads state left by the one before it,
 * such as the engine, Profile, lastResult, offset and the finger demo fields, so the order of
 * steps matters. SmokeSettle is awaited after every UI change so that checks see the updated
 * layout and bindings. The method ends by running the full-keyboard pass and then restoring the
 * saved theme, motion, language and window size.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using VelreRa.Models;
using VelreRa.Services;

namespace VelreRa;

public partial class MainWindow : Window
{
    /// <summary>
    /// The directory receives every SmokeCapture image. The callback is called once per
    /// expectation, whether it passes or fails, and never stops the run.
    /// </summary>
    async Task RunFingerSmoke(string directory, Action<bool,string> check)
    {
        // Preserve the learner's real saved preferences while this disposable run drives the UI.
        var originalSmokeTheme = Pref.Theme;
        var originalSmokeMotion = Pref.ReducedMotion;
        var originalSmokeLanguage = Pref.Language;
        // English is forced first because the button text, stage lists and key hints compared
        // below are English strings.
        ChangeTeachingLanguage("English");
        // Reduced motion is set before any course screen is built, so the first demonstration
        // check can expect a static demo with no timer running.
        Pref.ReducedMotion = true;
        // A fixed size keeps the screenshots and the HUD pixel margins checked later comparable
        // between runs.
        Width = 1280;
        Height = 840;
        Navigate("Dashboard");

        await SmokeSettle();
        // Both the navigation dictionary entry and the dashboard button, matched by its exact
        // caption, must exist for the check to pass.
        check(nav.ContainsKey("Finger Training") && Descendants<Button>(MainContent).Any(button =>
            button.Content?.ToString() == "Start basic finger training →"),
            "Basic finger training is directly available from the dashboard and main navigation");
        var fingerNavigation = nav["Finger Training"];
        // Raising ClickEvent directly runs the button's real handlers without any mouse input.
        fingerNavigation.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        await SmokeSettle();
        // The first English stage is the reference course for the practice, recovery, restart,
        // test and persistence checks that follow.
        var course = FingerCourse.Stages("English")[0];
        check(Descendants<Expander>(MainContent).Any(expander =>
            AutomationProperties.GetName(expander) == "Browse all keyboard training sections" && !expander.IsExpanded),
            "Course section chooser starts compact so the selected lesson appears first");
        // The picker must hold exactly one item per English stage.
        check(fingerCourseStage?.Id == course.Id &&
            fingerStagePicker?.Items.Count == FingerCourse.Stages("English").Count,
            "The visible course opens at eight home keys and exposes every training stage");
        check(Descendants<TextBlock>(MainContent).Any(text =>
            text.Text.Contains("A S D F") && text.Text.Contains("J K L ;")),
            "The first course screen displays the eight-key hand placement");
        check(fingerDemo is not null && !fingerDemo.IsAnimating &&
            fingerDemoTimer is not { IsEnabled: true },
            "Reduced motion keeps the finger demonstration static without a running timer");
        // The key is recorded before the click so the check can show that the demo moved to a
        // different key.
        var firstDemoKey = fingerDemo!.CurrentTargetKeyId;
        var next = SmokeControl("Next finger demonstration key");
        next.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        await SmokeSettle();
        check(fingerDemo.CurrentTargetKeyId != firstDemoKey && !fingerDemo.IsAnimating,
            "The accessible next-key button advances a static finger demonstration");
        await SmokeCapture(directory, "50-basic-eight-finger-course");

        var start = SmokeControl("Start finger training practice");
        start.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        await SmokeSettle();
        // The method group checks that every character of the generated drill text is one of the
        // eight home-row characters.
        check(engine?.Spec.FingerCourseStageId == course.Id && !engine.Spec.FingerCourseTest &&
            engine.Spec.Text.All("asdfjkl;".Contains),
            "The real practice button starts only the eight taught home keys");
        SmokeType(engine!.TargetAt(0));
        await SmokeSettle();
        // After one correct keystroke TypedLength is 1, so this is the hint for the second target,
        // which the hand coach should now highlight.
        var firstHint = KeyboardCatalog.Hint(engine.TargetAt(engine.TypedLength), "English");
        check(engine.TypedLength == 1 && engine.Errors == 0 &&
            hands?.CurrentTargetKeyId == firstHint.Id && hands.CurrentFinger == firstHint.Finger,
            "Native typing advances the highlighted target and its correct finger");
        // The live engine and input box are captured so ReferenceEquals can prove that the theme
        // change did not rebuild them.
        var activeEngine = engine;
        var activeInput = input!;
        var completedBeforeTheme = engine.Attempts;
        ChangeTheme("Ocean");
        await SmokeSettle();
        check(ReferenceEquals(engine, activeEngine) && ReferenceEquals(input, activeInput) &&
            engine.Attempts == completedBeforeTheme && engine.TypedLength == 1,
            "Changing the app theme preserves an active guided drill and its input");
        // The timer's bounds are taken in window coordinates before and after scrolling to the
        // end. Equal rectangles mean the HUD sits outside the scrolled content, and the 48 and 28
        // margins keep it clear of the window edges.
        var hudBounds = PracticeTimer!.TransformToAncestor(this)
            .TransformBounds(new Rect(0, 0, PracticeTimer.ActualWidth, PracticeTimer.ActualHeight));
        PageScroll.ScrollToEnd();
        await SmokeSettle();
        var scrolledHudBounds = PracticeTimer!.TransformToAncestor(this)
            .TransformBounds(new Rect(0, 0, PracticeTimer.ActualWidth, PracticeTimer.ActualHeight));
        check(PracticeHud!.IsVisible && PracticeTimer.IsVisible && hudBounds == scrolledHudBounds &&
            scrolledHudBounds.Top >= 48 && scrolledHudBounds.Bottom < ActualHeight - 28,
            "Timer and live metrics stay visible outside the scrolling practice area");
        // The input is scrolled back into view so the screenshot shows the practice area, not the
        // bottom of the page.
        input!.BringIntoView();
        await SmokeSettle();
        await SmokeCapture(directory, "51-home-eight-guided-practice");

        while (engine is not null) Type(engine.TargetAt(engine.TypedLength));
        await SmokeSettle();
        check(FingerCourse.Progress(Profile!, course).PracticeCompleted &&
            !FingerCourse.Progress(Profile!, course).TestPassed,
            "Completing the real home drill records practice without inventing a passed speed test");
        check(Descendants<TextBlock>(MainContent).Any(text => text.Text == "FINGER TRAINING RESULT"),
            "Completed guided practice shows its course result and next training actions");
        // The second argument is true for the timed stage tests further down. Here it restarts the
        // same course as a practice drill.
        StartFingerCourse(course, false, 60);
        await SmokeSettle();

        // Confirm that an unfinished guided drill is recoverable through the ordinary app
        // restore path, including its timer and input, instead of merely writing a snapshot.
        SmokeType(engine!.TargetAt(0));
        // Twenty seconds are added so the recovery snapshot has a measurable elapsed time to
        // compare against.
        engine.Tick(20);
        // Navigating away is what writes Profile.Recovery, which is then read with the
        // null-forgiving operator.
        Navigate("Dashboard");
        await SmokeSettle();
        var savedRecovery = Profile!.Recovery!;
        var elapsedBeforeRecovery = savedRecovery.Elapsed;
        // The 180 ms pause gives a still-running clock time to change the snapshot. An unchanged
        // Elapsed shows nothing accumulated while away.
        await Task.Delay(180);
        check(!clock.IsEnabled && !watch.IsRunning && elapsedBeforeRecovery >= 20 &&
            Profile.Recovery?.Elapsed == elapsedBeforeRecovery,
            "Leaving a guided session stops its clock and preserves elapsed time while the learner is away");
        // The saved spec and snapshot are passed to the same Start method the app uses to resume.
        // The offset field must then equal the saved elapsed time.
        Start(savedRecovery.Spec, savedRecovery);
        await SmokeSettle();
        check(engine!.Elapsed >= elapsedBeforeRecovery && offset == elapsedBeforeRecovery &&
            engine.Flags.Contains("Recovered session") && engine.TypedLength == 1,
            "Native guided-session recovery resumes saved time and input instead of resetting the lesson");

        // Normal motion is switched back on before the next stage is shown, so its demonstration
        // animates. The chosen stage is the first one whose demo keys include R.
        Pref.ReducedMotion = false;
        var rDemoStage = FingerCourse.Stages("English").First(stage => stage.DemoKeys.Contains("R"));
        ShowFingerCourse(rDemoStage.Id);
        await SmokeSettle();
        // Y grows downward in WPF, so a negative vertical travel offset means the finger reaches
        // up from the home row.
        fingerDemo!.SetDemoTarget("R", "English", false, false, false);
        check(fingerDemo.CurrentTargetKeyId == "R" && fingerDemo.CurrentFinger == "Left index" &&
            fingerDemo.TravelOffset.Y < 0 && fingerDemo.CurrentDirection != "home",
            "Upper-row instruction moves the left index finger up from its home position");
        check(fingerDemo.IsAnimating && fingerDemoTimer is { IsEnabled: true },
            "Normal-motion instruction animates the finger and advances its demonstration");
        await SmokeCapture(directory, "52-upper-row-finger-direction");

        // The demo and its timer are held in locals so the later checks inspect these same objects
        // even after navigation replaces the fields.
        var activeDemo = fingerDemo!;
        var activeTimer = fingerDemoTimer;
        var pause = SmokeControl("Pause finger demonstration");
        pause.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        await SmokeSettle();
        check(!activeDemo.IsAnimating && activeTimer is not { IsEnabled: true },
            "Pausing the finger demonstration stops both movement and key progression");
        var play = SmokeControl("Play finger demonstration");
        play.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        await SmokeSettle();
        check(activeDemo.IsAnimating && activeTimer is { IsEnabled: true },
            "Playing the demonstration resumes its real movement and key progression");

        // Leaving the page must stop the captured demo and its timer, not merely hide them.
        Navigate("Dashboard");
        await SmokeSettle();
        check(!activeDemo.IsAnimating && activeTimer is not { IsEnabled: true },
            "Leaving finger training releases its animation and dispatcher timer");

        StartFingerCourse(course, false, 60);
        await SmokeSettle();
        // Uppercase A sits under the left pinky, so the expected Shift is the right one, pressed
        // by the right pinky.
        hands!.SetTarget('A', "English");
        check(hands.CurrentTargetKeyId == "A" && hands.CurrentFinger == "Left pinky" &&
            hands.CurrentModifierKeyId == "RightShift" && hands.CurrentModifierFinger == "Right pinky",
            "Capital-letter instruction uses the opposite hand's Shift finger");
        hands.SetTarget('j', "English");
        // An empty modifier id means no Shift guidance is shown.
        check(hands.CurrentTargetKeyId == "J" && hands.CurrentModifierKeyId.Length == 0,
            "Returning to a base-layer key clears the Shift instruction");
        var coach = hands!;
        coach.Stop();
        check(!coach.IsAnimating, "Hand-coach stop removes an active movement animation");

        Pref.ReducedMotion = true;
        // The standalone coach is never added to the window. Its reach and Shift data are checked
        // without any layout or animation.
        var staticCoach = new HandCoach(true);
        staticCoach.SetTarget('R', "English");
        check(staticCoach.TravelOffset.Y < 0 && staticCoach.CurrentModifierKeyId == "RightShift" &&
            !staticCoach.IsAnimating,
            "Reduced-motion guidance retains the reach direction and opposite Shift without animation");
        staticCoach.Stop();

        // This starts a speed test: one key is typed and 15 seconds are added, so there are scores
        // for Restart to clear.
        StartFingerCourse(course, true, 60);
        await SmokeSettle();
        SmokeType(engine!.TargetAt(0));
        engine.Tick(15);
        // Single requires exactly one button captioned Restart on the page and throws if there is
        // none or more than one.
        Descendants<Button>(MainContent).Single(button => button.Content?.ToString() == "Restart").RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        await SmokeSettle();
        // The extra pause lets any clock that should not be running change the label away from
        // 01:00.
        await Task.Delay(160);
        check(engine is { Started: false, Finished: false, Elapsed: 0, Attempts: 0 } &&
            !watch.IsRunning && timerLabel?.Text.StartsWith("01:00", StringComparison.Ordinal) == true,
            "Native Restart resets scores and waits at a full minute until the learner types");
        Navigate("Dashboard");
        await SmokeSettle();

        // Students are reloaded from storage so the check covers the persisted recovery as well as
        // the in-memory one.
        var recoveredAfterEmptyRestart = StorageService.Load().Students.First(student => student.Name == Profile!.Name);
        check(Profile!.Recovery is null && recoveredAfterEmptyRestart.Recovery is null,
            "Leaving a fresh restarted test before typing does not restore its abandoned earlier attempt");
        StartFingerCourse(course, true, 60);
        await SmokeSettle();
        // Two hundred forty keystrokes go well past the eight-key drill, so an unfinished engine
        // shows that the test repeats its text until time runs out.
        for (int index = 0; index < 240; index++)
            SmokeType(engine!.TargetAt(engine.TypedLength));
        check(engine is { Finished: false } && engine.Spec.RepeatUntilTime && engine.Spec.LimitSeconds == 60,
            "A stage speed test continues beyond its opening eight-key drill");
        // Ticking the full sixty seconds and then calling Finish should record a completed,
        // error-free sixty-second result and mark the test passed.
        engine!.Tick(60);
        Finish();
        await SmokeSettle();
        check(lastResult is { Completed: true, DurationSeconds: 60, Errors: 0 } &&
            FingerCourse.Progress(Profile!, course).TestPassed,
            "A completed real stage test records sixty seconds, accuracy and passed course progress");
        check(Descendants<Button>(MainContent).Any(button =>
            button.Content?.ToString() == "Next finger stage →"), "A passed stage test offers the next finger-learning stage");
        await SmokeCapture(directory, "53-home-row-stage-speed-result");

        StartFingerCourse(course, true, 60);
        await SmokeSettle();
        for (int index = 0; index < 240; index++)
            SmokeType(engine!.TargetAt(engine.TypedLength));
        int attemptsBeforeFinish = Profile!.History.Count;
        // Setting offset to 60 puts the clock at the deadline. FinishRequested must settle that
        // time and add exactly one history entry.
        offset = 60;
        FinishRequested();
        await SmokeSettle();
        check(Profile.History.Count == attemptsBeforeFinish + 1 && lastResult is
            { Completed: true, DurationSeconds: 60 },
            "Finish pressed at the deadline settles the actual completed timer before recording the result");

        StartFingerCourse(course, true, 60);
        await SmokeSettle();
        for (int index = 0; index < 240; index++)
            SmokeType(engine!.TargetAt(engine.TypedLength));
        int attemptsBeforeNavigation = Profile!.History.Count;
        // The same deadline is reached here, but the result is settled by navigation instead of
        // the Finish request.
        offset = 60;
        Navigate("Dashboard");
        await SmokeSettle();
        check(Profile.History.Count == attemptsBeforeNavigation + 1 && lastResult is
            { Completed: true, DurationSeconds: 60 } && Profile.Recovery is null,
            "Navigation at expiry records the completed test once and leaves no expired recovery snapshot");
        // A second navigation must leave the history count unchanged.
        Navigate("Dashboard");
        check(Profile.History.Count == attemptsBeforeNavigation + 1,
            "Further navigation cannot duplicate an already settled timer result");

        ChangeTeachingLanguage("Urdu");
        // The Urdu stage list is separate, so its first stage starts with no passed test even
        // though the English test passed above.
        ShowFingerCourse(FingerCourse.Stages("Urdu")[0].Id);
        await SmokeSettle();
        var urduCourse = FingerCourse.Stages("Urdu")[0];
        check(fingerCourseStage?.Language == "Urdu" &&
            !FingerCourse.Progress(Profile!, urduCourse).TestPassed &&
            fingerStagePicker!.Items.Cast<FingerStageChoice>().All(choice => choice.Stage.Language == "Urdu"),
            "The global language switch opens an independent Urdu finger-learning path");
        var urduStart = SmokeControl("Start finger training practice");
        urduStart.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        await SmokeSettle();
        var key = KeyboardCatalog.Hint(engine!.TargetAt(0), "Urdu").Id;
        // The hint id is turned into a WPF Key, with Oem1 mapped explicitly. Any other id must be
        // a Key name, or Enum.Parse throws.
        var physical = key == "Oem1" ? Key.Oem1 : Enum.Parse<Key>(key);
        // A PreviewKeyDown with a physical key drives the app's own keyboard mapping instead of
        // inserting text.
        input!.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(input), Environment.TickCount, physical)
        { RoutedEvent = Keyboard.PreviewKeyDownEvent });
        // The typed text must contain no ASCII Latin letters, showing the Urdu character was
        // produced rather than an English one.
        check(engine.TypedLength == 1 && engine.Errors == 0 && engine.Spec.Language == "Urdu" &&
            !engine.Typed.Any(c => c is >= 'a' and <= 'z' or >= 'A' and <= 'Z'),
            "Urdu foundational practice accepts the real phonetic physical key without English text");
        await SmokeCapture(directory, "54-urdu-home-finger-practice");

        ChangeTeachingLanguage("English");
        // At 900 by 680, the page content and the stage picker must fit within the viewport width,
        // with a 2-pixel rounding allowance.
        Width = 900;
        Height = 680;
        ShowFingerCourse(course.Id);
        await SmokeSettle();
        check(MainContent!.DesiredSize.Width <= PageScroll.ViewportWidth + 2 &&
            fingerStagePicker!.ActualWidth <= PageScroll.ViewportWidth + 2,
            "Guided finger-training controls fit the minimum Windows width");
        await SmokeCapture(directory, "55-basic-finger-course-small-window");

        // Progress is reloaded from storage, so the English and Urdu results must have survived
        // saving, each under its own language.
        var savedProfile = StorageService.Load().Students.First(student => student.Name == Profile!.Name);
        check(FingerCourse.Progress(savedProfile, course).PracticeCompleted &&
            FingerCourse.Progress(savedProfile, course).TestPassed &&
            !FingerCourse.Progress(savedProfile, urduCourse).TestPassed,
            "Course practice and speed-test progress survive saving without crossing languages");

        // This run still uses English, reduced motion and the 900 by 680 window; the saved theme,
        // motion and teaching language come back only after it.
        await RunFullKeyboardSmoke(directory, check);
        Width = 1280;
        Height = 840;
        Pref.ReducedMotion = originalSmokeMotion;
        ChangeTheme(originalSmokeTheme);
        ChangeTeachingLanguage(originalSmokeLanguage);
        // Returning to the dashboard leaves the window on a neutral page once the run ends.
        Navigate("Dashboard");
    }
}
