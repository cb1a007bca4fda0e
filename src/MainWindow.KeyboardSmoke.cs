/*
 * Drives the main window through a scripted keyboard walkthrough of finger-course stages and
 * reports each expectation through a caller-supplied check callback. It first forces reduced
 * motion and backspace on and switches teaching to Urdu. It then inspects keypad finger
 * demonstrations and a standalone HandCoach's shortcut guidance, and types into live sessions by
 * pressing whatever key the engine expects next. Each stage is started and given a text-render
 * wait before it is inspected. The saved language and preferences are put back and the dashboard
 * is shown at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using VelreRa.Models;
using VelreRa.Services;
namespace VelreRa;
public partial class MainWindow
{
    /// <summary>
    /// Each check call passes a pass/fail flag plus a readable description, so one run can report
    /// every expectation instead of stopping at the first failure.
    /// </summary>
    public async Task RunFullKeyboardSmoke(string directory, Action<bool, string> check)
    {
        // The three preferences are captured before they are overwritten so the final line can put
        // them back.
        string originalLanguage = Pref.Language;
        bool originalMotion = Pref.ReducedMotion, originalBackspace = Pref.Backspace;
        // Backspace has to be enabled for the later correction step, where Key.Back undoes a
        // top-row digit before the keypad digit is pressed.
        Pref.ReducedMotion = true; Pref.Backspace = true; ChangeTeachingLanguage("Urdu");
        IReadOnlyList<FingerCourseStage> stages = FingerCourse.Stages("Urdu");
        FingerCourseStage keypad = stages.Single(stage => stage.Id == "numpad-zero-decimal");
        ShowFingerCourse(keypad.Id); await WaitForTextRenderAsync();
        // The demo index is found by position in DemoKeys, and RenderFingerDemoKey refreshes
        // fingerDemo from it. If "Decimal" were missing, IndexOf would give -1.
        fingerDemoIndex = keypad.DemoKeys.ToList().IndexOf("Decimal"); RenderFingerDemoKey();
        check(fingerCourseStage is { Language: "Urdu", Numeric: true } && fingerDemo?.CurrentTargetKeyId == "Decimal" && fingerDemo.CurrentFinger is "Right ring" && fingerDemo.TravelOffset.X == 0 && fingerDemo.TravelOffset.Y > 0, "Urdu keypad demonstration keeps Urdu and moves the ring finger straight down to Decimal");
        fingerDemoIndex = keypad.DemoKeys.ToList().IndexOf("NumPad0"); RenderFingerDemoKey();
        check(fingerDemo?.CurrentTargetKeyId == "NumPad0" && fingerDemo.CurrentFinger == "Right thumb" && fingerDemo.CurrentDirection == "home", "Urdu keypad zero uses the right thumb at its keypad home position");
        FingerCourseStage keypadOperators = stages.Single(stage => stage.Id == "numpad-operators");
        ShowFingerCourse(keypadOperators.Id); await WaitForTextRenderAsync();
        fingerDemoIndex = keypadOperators.DemoKeys.ToList().IndexOf("Return"); RenderFingerDemoKey();
        check(fingerDemo?.CurrentTargetKeyId == "Return" && fingerDemo.CurrentFinger == "Right pinky" && fingerDemo.TravelOffset.Y > 0, "Urdu keypad Enter reaches down from keypad home rather than the main Enter key");
        await Wait(500, "56-urdu-numpad-finger-guide");
        // This coach is separate from the window's own hands and is used only for the
        // SetDemoTarget checks. It is stopped after the base-key check.
        HandCoach modifierHands = new(true); modifierHands.SetDemoTarget("Multiply", "Urdu", false, false, true);
        check(modifierHands.CurrentFinger == "Right ring" && modifierHands.TravelOffset.Y < 0 && !modifierHands.IsAnimating, "Keypad multiplication uses the ring finger with a static upward reach");
        modifierHands.SetDemoTarget("Divide", "Urdu", false, false, true);
        check(modifierHands.CurrentFinger == "Right middle" && modifierHands.TravelOffset.Y < 0, "Keypad division uses the middle finger above NumPad 5");
        // The target text is mixed-case "alt+F4" while the expected key id is "F4", so the check
        // depends on SetDemoTarget splitting off and recognising the modifier regardless of case.
        modifierHands.SetDemoTarget("alt+F4", "English", false, false, false);
        check(modifierHands.CurrentTargetKeyId == "F4" && modifierHands.ModifierKeyIds.Contains("LeftAlt") && modifierHands.CurrentModifierFinger == "Left thumb", "Alt shortcut guidance illustrates the modifier without executing its Windows command");
        modifierHands.SetDemoTarget("Ctrl+A", "English", false, false, false);
        check(modifierHands.CurrentTargetKeyId == "A" && modifierHands.CurrentFinger == "Left pinky" && modifierHands.ModifierKeyIds.Contains("RightCtrl"), "Ctrl+A guidance uses the opposite control hand");
        modifierHands.SetDemoTarget("Shift+Tab", "English", false, false, false);
        check(modifierHands.CurrentTargetKeyId == "Tab" && modifierHands.ModifierKeyIds.Contains("RightShift"), "Shift+Tab guidance shows the tab finger and opposite Shift");
        // A lowercase "j" is expected to become key id "J", and any modifiers left from the
        // Shift+Tab call are expected to be gone.
        modifierHands.SetDemoTarget("j", "English", false, false, false);
        check(modifierHands.CurrentTargetKeyId == "J" && modifierHands.ModifierKeyIds.Count == 0, "A base key clears all previous shortcut modifiers");
        modifierHands.Stop();
        FingerCourseStage keypadHoming = stages.Single(stage => stage.Id == "numpad-home");
        StartFingerCourse(keypadHoming); await WaitForTextRenderAsync();
        char target = engine.TargetAt(0);
        // The expected character is turned into a top-row key name. For example, a target of '5'
        // becomes Key.D5 here and Key.NumPad5 two lines later. Enum.Parse throws if the target
        // character does not form a valid Key name.
        PressKey(Enum.Parse<Key>("D" + target));
        check(engine.TypedLength == 1 && engine.Errors == 1 && engine.Correct == 0 && engine.Spec.Language is "Urdu", "A top-row digit is recorded as a mistake in physical Urdu keypad training");
        // After Back, TypedLength returns to 1 with the keypad press, but Errors is expected to
        // stay at 1. The correction must not erase the earlier mistake.
        PressKey(Key.Back); PressKey(Enum.Parse<Key>("NumPad" + target));
        check(engine.TypedLength == 1 && engine.Correct == 1 && engine.Errors == 1 && hands?.CurrentTargetKeyId.StartsWith("NumPad", StringComparison.Ordinal) == true, "A real keypad event is accepted and correcting the top-row mistake preserves its accuracy history");
        ChangeTeachingLanguage("English");
        FingerCourseStage arrows = FingerCourse.Stages("English").Single(stage => stage.Id == "navigation-arrows");
        // The test flag starts a timed run. The following check expects it to keep cycling the key
        // sequence instead of finishing when the sequence ends.
        StartFingerCourse(arrows, test: true);
        await WaitForTextRenderAsync();
        SessionSpec arrowSpec = engine.Spec;
        // Every press is the key the engine currently expects, so errors stay at zero. Count + 8
        // presses push TypedLength past the opening sequence.
        for (int attempt = 0; attempt < arrowSpec.KeySequence.Count + 8; attempt++) PressKey(engine.TargetKeyAt(engine.TypedLength));
        // The modulo shows the wrap-around. With a 4-key sequence and 12 correct presses, the next
        // target is KeySequence[12 % 4], which is the first key again.
        check(engine is not null && !engine.Finished && engine.Errors == 0 && engine.TypedLength > arrowSpec.KeySequence.Count && engine.TargetKeyAt(engine.TypedLength) == arrowSpec.KeySequence[engine.TypedLength % arrowSpec.KeySequence.Count], "A native physical-key speed test cycles beyond its opening sequence until the full timer expires");
        // Ending early is expected to produce a result that is not Completed, so
        // FingerCourse.Passed must reject it.
        FinishRequested();
        await WaitForTextRenderAsync();
        check(lastResult is not null && !lastResult.Completed && !FingerCourse.Passed(arrowSpec, lastResult), "Finishing a physical-key speed test early cannot pass the training stage");
        StartFingerCourse(arrows, test: true);
        await WaitForTextRenderAsync();
        for (int attempt = 0; attempt < 80; attempt++) PressKey(engine.TargetKeyAt(engine.TypedLength));
        // Tick(60) advances the session clock before Finish, and the result is then expected to
        // show DurationSeconds of 60 and count as completed.
        engine.Tick(60); Finish(); await WaitForTextRenderAsync();
        check(lastResult is { Completed: true, DurationSeconds: 60, Errors: 0 } && lastResult.Flags.SequenceEqual(["Physical-key practice"]) && FingerCourse.Progress(Profile, arrows).TestPassed, "Full-duration physical-key training records a passed stage without entering general typing rankings");
        FingerCourseStage shortcuts = FingerCourse.Stages("English").Single(stage => stage.Id == "document-shortcuts");
        StartFingerCourse(shortcuts); await WaitForTextRenderAsync();
        PressKey(engine.TargetKeyAt(0));
        check(engine.TypedLength == 1 && engine.Errors == 0 && hands?.CurrentTargetKeyId == "C" && hands.ModifierKeyIds.Contains("RightCtrl"), "Captured Ctrl shortcuts advance the native prompt and preserve modifier finger guidance");
        while (engine is not null) PressKey(engine.TargetKeyAt(engine.TypedLength));
        await WaitForTextRenderAsync();
        check(lastResult is { Completed: true, Errors: 0 } && FingerCourse.Progress(Profile, shortcuts).PracticeCompleted && lastResult.Flags.SequenceEqual(["Physical-key practice"], StringComparer.Ordinal), "Document shortcut practice records captured chords without clipboard or edit penalties");
        ChangeTeachingLanguage("Urdu");
        StartFingerCourse(stages.Single(stage => stage.Id == "urdu-joining-controls")); await WaitForTextRenderAsync();
        PressKey(engine.TargetKeyAt(0));
        // One PressKey call is expected to advance TypedLength by exactly one while hands shows
        // RightAlt. The chord counts as a single step.
        check(engine.TypedLength == 1 && engine.Errors == 0 && hands?.ModifierKeyIds.Contains("RightAlt") == true, "Urdu joining-control training accepts AltGr chords as a single physical action");
        StartFingerCourse(stages.Single(stage => stage.Id == "urdu-phrase-keys")); await WaitForTextRenderAsync();
        PressKey(engine.TargetKeyAt(0));
        check(engine.TypedLength == 1 && engine.Errors == 0 && hands?.ModifierKeyIds.Contains("RightAlt") == true && hands.ModifierKeyIds.Any(id => id is "LeftShift" or "RightShift"), "Urdu phrase-key guidance captures AltGr plus Shift without inventing separate letter presses");
        FingerCourseStage system = stages.Single(stage => stage.Id == "system-keys");
        StartFingerCourse(system); await WaitForTextRenderAsync();
        // The number of buttons whose automation name begins with "Simulate " must equal the
        // number of distinct keys in the stage sequence, so repeated keys share one button.
        check(system.Simulated && Descendants<Button>(MainContent).Count(button => AutomationProperties.GetName(button).StartsWith("Simulate ", StringComparison.Ordinal)) == system.KeySequence.Distinct().Count(), "System-key training exposes clearly labeled safe simulator buttons in Urdu");
        PressKey(Key.LWin);
        // Attempts stays at zero, which shows that a physical Windows-key press is not scored in
        // simulated stages.
        check(engine.Attempts == 0, "System-key simulation does not score a physical Windows-key event");
        await Wait(500, "57-safe-system-key-training");
        // The session is completed only by clicking the simulator button for each expected key id.
        // The loop runs until the engine is cleared.
        while (engine is not null)
        {
            string id = engine.TargetKeyAt(engine.TypedLength);
            SimulateKeyButton(id).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        await WaitForTextRenderAsync();
        check(lastResult is { Completed: true, Errors: 0, Eligible: false } && lastResult.Flags.Contains("Simulated system keys") && lastResult.Flags.Contains("Physical-key practice") && FingerCourse.Progress(Profile, system).PracticeCompleted, "Simulated system-key completion is saved as simulator practice with explicit flags");
        // Restoring the language through ChangeTeachingLanguage, rather than only assigning the
        // preference, applies it to the window the same way the earlier switches did.
        Pref.ReducedMotion = originalMotion; Pref.Backspace = originalBackspace; ChangeTeachingLanguage(originalLanguage); Navigate("Dashboard"); await WaitForTextRenderAsync();
    }
}
