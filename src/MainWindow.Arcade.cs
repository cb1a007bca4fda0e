/*
 * Runs the word-game arcade inside the main window: a setup page builds an ArcadeSpec, StartArcade
 * creates or resumes an ArcadeEngine and builds the play page, and keystrokes flow through
 * ArcadeKey and PreviewTextInput into ArcadeType, which feeds characters to the engine. Game time
 * is always offset plus the shared stopwatch, so pausing stops the stopwatch and resuming restarts
 * it without losing time. TickArcade and ArcadeType both re-render and call FinishArcade once the
 * engine reports Finished. Recovery snapshots go into the profile when a game starts, when it
 * pauses and every five seconds of game time, so a game can be resumed later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VelreRa.Models;
using VelreRa.Services;
using VelreRa.Views;

namespace VelreRa;

public partial class MainWindow : Window
{
    // Game Arcade engine
    ArcadeEngine? arcade;
    ArcadeView? arcadeView;
    TextBox? arcadeInput;
    TextBlock? arcadeStats, arcadePrompt, arcadeNotice;
    KeyboardView? arcadeKeyboard;
    HandCoach? arcadeHands;
    /// <summary>
    /// The last next-key hint pushed to the keyboard and hand guides, kept so they are only
    /// re-targeted when the expected key changes.
    /// </summary>
    char? arcadeNextHint;
    /// <summary>
    /// Game time, in seconds, of the last periodic recovery save.
    /// </summary>
    double arcadeSave;
    /// <summary>
    /// arcadeAssisted records that input arrived by paste, cut, undo, multi-character text input or
    /// a Ctrl shortcut; both flags are reset when a game starts.
    /// </summary>
    bool arcadePaused, arcadeAssisted;

    FingerCourseStage fingerCourseStage;
    ComboBox? fingerStagePicker;
    HandCoach? fingerDemo;
    KeyboardView? fingerDemoKeyboard;
    DispatcherTimer? fingerDemoTimer;
    TextBlock? fingerDemoReadout;
    Button? fingerDemoPlayButton;
    FrameworkElement? fingerCourseRoot;
    bool fingerDemoPlaying;
    int fingerDemoIndex;

    TextBox? input;
    TextBlock? passage, live, timerLabel, coachLabel;
    ProgressBar? progressBar;
    KeyboardView? keyboard;
    HandCoach? hands;
    WorldView? world;
    bool updatingThemePicker;
    SessionEngine? engine;
    TestResult? ghost, lastResult;
    SessionSpec? lastSpec;
    /// <summary>
    /// Game time already elapsed when the current session or game started; the stopwatch measures
    /// only the time since then.
    /// </summary>
    double offset, lastSave;
    int combo;
    bool teacherUnlocked;

    /// <summary>
    /// Builds the setup page for one arcade mode. The combo-box lambdas write into the local
    /// variables, and the start button reads them when clicked.
    /// </summary>
    void ShowArcadeSetup(string mode, string? fixedLanguage = null)
    {
        StopActive(); page = "Game Arcade";
        fixedLanguage ??= Pref.Language;
        bool zombie = mode == "Zombie Survival";
        string language = fixedLanguage ?? Pref.Language, difficulty = "Gentle", scope = zombie ? "Words" : "Letters";
        int seconds = 90;
        var panel = Ui.Stack(Header(mode, "Choose your pace and the keys you want to learn. No paid unlocks.", false));
        string intro = zombie
            ? (language == "Urdu" ? "زومبی کے اوپر لکھا لفظ ٹائپ کریں۔ بڑا زومبی، لمبا لفظ۔ زومبی قریب پہنچا تو کھیل ختم!" : "Type the word above a zombie to knock it down. Every fourth zombie is a brute with a longer word. One zombie reaching your defence line ends the game.")
            : mode == "Meteor Defence" ? "Type a falling word before it reaches the danger line. Five missed words end the mission."
            : mode == "Balloon Pop" ? "Type the words on rising balloons to pop them. Build a clean combo and collect stars."
            : "Look at the word, remember it, then type it after it hides. Use Hint whenever you need help.";
        panel.Children.Add(Ui.Card(Ui.Stack(Ui.Text(intro, 21, true), Ui.Text("Wrong keys do not advance the target. Escape chooses another. Type spaces, Enter and Tab when they appear in sentence/document practice. Use the top English / اردو button to change every game.", 14, false, "MutedBrush")), 22));
        // Every game, Zombie Survival too, starts on Words.
        if (!zombie) scope = "Words";
        // The language picker offers only the fixed language. Seconds are parsed from the first
        // word of the chosen label, so "180 seconds" gives 180.
        panel.Children.Add(Ui.Row(Ui.Combo([fixedLanguage], language, s => language = s), Ui.Combo(["Gentle", "Standard", "Expert"], difficulty, s => difficulty = s), Ui.Combo(GameLearning.ArcadeScopes(language), scope, s => scope = s), Ui.Combo(["60 seconds", "90 seconds", "180 seconds"], "90 seconds", s => seconds = int.Parse(s.Split(' ')[0]))));
        panel.Children.Add(Ui.Text("Custom keys (when Custom keys is selected)", 16));
        var custom = new TextBox { MaxLength = 64, Text = language == "Urdu" ? "اسدفگھجکل" : "asdfjkl", MaxWidth = 400, HorizontalAlignment = HorizontalAlignment.Left };
        panel.Children.Add(custom);
        panel.Children.Add(Ui.Button("START PLAYING →", () =>
        {
            // The seed is random from 1 up to int.MaxValue minus one.
            var spec = new ArcadeSpec { Mode = mode, Language = language, Difficulty = difficulty, Scope = scope, CustomKeys = custom.Text, Seconds = seconds, Seed = Random.Shared.Next(1, int.MaxValue) };
            if (scope == "Custom keys" && string.IsNullOrWhiteSpace(custom.Text)) { MessageBox.Show("Enter some practice keys."); return; }
            // For Urdu custom keys, every non-whitespace character must appear in at least one
            // entry of the Urdu keyboard catalogue, or the game does not start.
            if (scope == "Custom keys" && language == "Urdu" && custom.Text.Any(c => !char.IsWhiteSpace(c) && !KeyboardCatalog.Urdu.Values.Any(l => l.Contains(c.ToString())))) { MessageBox.Show("For Urdu, enter Urdu letters or digits available in the phonetic guide."); return; }
            StartArcade(spec);
        }, true));
        var saved = Profile.ArcadeRecovery;
        // A saved game is offered only when its language matches the current preferred language.
        if (saved is not null && saved.Spec.Language == Pref.Language)
            panel.Children.Add(Ui.Button($"Resume saved {saved.Spec.Mode}", () => StartArcade(saved.Spec, saved), false));
        panel.Children.Add(Ui.Text("YOUR WORD-GAME RECORDS", 18, true, "AccentBrush"));
        // Shows up to five of the newest records for this mode and the current language.
        foreach (var r in Profile.ArcadeHistory.Where(r => r.Spec.Mode == mode && r.Spec.Language == Pref.Language).OrderByDescending(r => r.When).Take(5))
            panel.Children.Add(Ui.Card(Ui.Text($"{r.Spec.Language} • {r.Spec.Difficulty} • {r.Score} points • {r.Cleared} words • {r.Accuracy:F1}% • {new string('★', r.Stars)}"), 14));
        if (zombie)
            panel.Children.Add(Ui.Text("Waves increase every 8 defeated zombies. Brutes award a 100-point bonus. Keep an eye on the countdown above every enemy. Urdu uses the built-in phonetic keyboard: A = ا, K = ک. Pause stops both danger and animation."));
        panel.Children.Add(Ui.Text("Gentle uses fewer targets and more time. Standard/Expert add pressure. Reduced motion keeps targets still with countdown bars. Scores belong to these games and are separate from typing-test WPM.", 13, false, "MutedBrush"));
        SetPage(panel);
    }

    /// <summary>
    /// Starts a new game from a spec, or resumes one from a snapshot, and builds the play page
    /// around it.
    /// </summary>
    void StartArcade(ArcadeSpec spec, ArcadeSnapshot? saved = null)
    {
        // StopActive runs first, so any running lesson or game saves its recovery data and is
        // cleared before the new engine replaces it.
        StopActive(); arcade = saved is null ? new ArcadeEngine(spec) : ArcadeEngine.Resume(saved);
        // Setting offset to the engine's elapsed time lets a resumed game continue its clock. The
        // stopwatch restarts from zero, so game time equals offset plus stopwatch time.
        offset = arcade.Elapsed; arcadeSave = offset; arcadePaused = arcadeAssisted = false; arcadeNextHint = null; watch.Restart();
        // A snapshot is saved straight away, so the game can be recovered even if it closes before
        // the first five-second autosave.
        Profile.ArcadeRecovery = arcade.Snapshot(); Save();
        if (Pref.FocusMode) { NavColumn.Width = new GridLength(0); Navigation.Visibility = Visibility.Collapsed; }
        var panel = Ui.Stack(Ui.Text(spec.Mode + "   /   " + spec.Language, 27, true));
        var basic = Ui.Row(Ui.Button("← Save & leave", () => Navigate("Game Arcade"), false), Ui.Button("Pause / resume", ToggleArcadePause, false), Ui.Button("Finish", () => FinishArcade(false), false));
        if (spec.Mode == "Memory Trail") basic.Children.Add(Ui.Button("Hint", () => { if (!arcadePaused) arcade?.Hint(); arcadeView?.Refresh(); arcadeInput?.Focus(); }, false));
        panel.Children.Add(basic);
        arcadeStats = Ui.Text("", 17, true, "AccentBrush"); panel.Children.Add(arcadeStats);
        // The view pulls the current game time through this function and gets 0 once the game has
        // been cleared.
        arcadeView = new(arcade, Pref.ReducedMotion, () => arcade is null ? 0 : offset + watch.Elapsed.TotalSeconds); panel.Children.Add(Ui.Card(arcadeView, 0));
        arcadePrompt = Ui.Text("", 23, true); panel.Children.Add(arcadePrompt);
        // The box is read-only. Its text is rewritten from the engine's typed prefix on each
        // render, so only characters the engine accepts are shown.
        arcadeInput = new() { IsReadOnly = true, ContextMenu = null, AllowDrop = false, Height = 54, FontSize = 22, FlowDirection = spec.Language == "Urdu" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight };
        AutomationProperties.SetName(arcadeInput, "Word game typing input");
        arcadeInput.PreviewTextInput += (_, e) =>
        {
            // For Urdu, text input from the system layout is ignored. Urdu characters come only
            // from ArcadeKey's phonetic translation of physical keys.
            e.Handled = true;
            if (spec.Language == "Urdu") return;
            if (e.Text.Length > 1) arcadeAssisted = true;
            foreach (char c in e.Text) ArcadeType(c);
        };
        arcadeInput.PreviewKeyDown += ArcadeKey;
        // Paste, cut and undo commands are swallowed and mark the game as assisted.
        CommandManager.AddPreviewExecutedHandler(arcadeInput, (_, e) => { if (e.Command == ApplicationCommands.Paste || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Undo) { arcadeAssisted = true; e.Handled = true; } });
        DataObject.AddPastingHandler(arcadeInput, (_, e) => { arcadeAssisted = true; e.CancelCommand(); });
        panel.Children.Add(arcadeInput);
        arcadeNotice = Ui.Text("", 14, false, "Accent2Brush"); panel.Children.Add(arcadeNotice);
        arcadeKeyboard = new(spec.Language, false, false); arcadeHands = new(Pref.ReducedMotion);
        panel.Children.Add(new Expander { Header = "Keyboard, Shift / AltGr & finger guide", IsExpanded = false, Foreground = Ui.B("TextBrush"), Content = Ui.Stack(arcadeKeyboard, new Viewbox { Child = arcadeHands.Canvas, MaxHeight = 110, Stretch = Stretch.Uniform }) });
        panel.Children.Add(Ui.Text("Type a visible word to lock on. Correct letters clear the target; mistakes break your combo. Stars and coins are earned through practice, with no purchases.", 13, false, "MutedBrush"));
        // Counts attempts and mistakes per expected character in the profile and plays the right
        // or wrong sound.
        arcade.Attempted += (expected, correct) => { string key = expected.ToString(); Profile.KeyAttempts[key] = Profile.KeyAttempts.GetValueOrDefault(key) + 1; if (!correct) Profile.KeyMistakes[key] = Profile.KeyMistakes.GetValueOrDefault(key) + 1; sounds.Play(Pref.Sound, Pref.Volume, correct); };
        if (arcade.IsZombie) arcade.WordCleared += target => sounds.PlayEffect(Pref.Sound, Pref.Volume, target.Brute ? "brute-down" : "zombie-down");
        SetPage(panel);
        // Focus is set at Input priority so the text box is already part of the page when it
        // receives focus.
        RenderArcade(); clock.Start(); Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => arcadeInput?.Focus()));
    }

    /// <summary>
    /// On pause, the engine is ticked to the exact pause time first, because the game may already
    /// have ended. In that case it finishes instead of pausing. Otherwise the clock stops and a
    /// snapshot is saved.
    /// </summary>
    void ToggleArcadePause()
    {
        if (arcade is null) return;
        arcadePaused = !arcadePaused;
        if (arcadePaused) { watch.Stop(); arcade.Tick(offset + watch.Elapsed.TotalSeconds); if (arcade.Finished) { FinishArcade(true); return; } clock.Stop(); Profile.ArcadeRecovery = arcade.Snapshot(); Save(); sounds.Stop(); speech.Stop(); arcadeHands?.Stop(); }
        else { watch.Start(); clock.Start(); }
        arcadeView?.SetPaused(arcadePaused); RenderArcade(); arcadeInput?.Focus();
    }

    /// <summary>
    /// Handles keys that do not arrive as text input: editing keys, whitespace and, for Urdu, every
    /// printable key.
    /// </summary>
    void ArcadeKey(object sender, KeyEventArgs e)
    {
        if (arcade is null) return;
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        bool ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control), shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        // AltGr is taken as Right Alt held or Ctrl and Alt together, so Ctrl+Alt combinations are
        // not treated as shortcuts.
        bool altgr = Keyboard.IsKeyDown(Key.RightAlt) || Keyboard.Modifiers.HasFlag(ModifierKeys.Control | ModifierKeys.Alt);
        // A modifier pressed on its own returns here, so holding Ctrl alone does not mark the game
        // as assisted.
        if (key is Key.LeftShift or Key.RightShift or Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt) return;
        // A Ctrl shortcut without AltGr is swallowed and marks the game as assisted.
        if (ctrl && !altgr) { arcadeAssisted = true; e.Handled = true; return; }
        if (key == Key.Escape) { if (!arcadePaused) arcade.ReleaseTarget(); e.Handled = true; RenderArcade(); return; }
        if (key == Key.Back) { if (!arcadePaused) arcade.Backspace(); e.Handled = true; RenderArcade(); return; }
        if (key is Key.Space or Key.Tab or Key.Enter)
        {
            e.Handled = true;
            // Space, Enter and Tab go to the engine as ' ', '\n' and '\t', so Tab does not move
            // focus away from the game.
            if (!arcadePaused) ArcadeType(key == Key.Space ? ' ' : key == Key.Enter ? '\n' : '\t');
            return;
        }
        // Maps the physical key, with the Shift and AltGr state, to Urdu text through the phonetic
        // keyboard. A key with no mapping is left unhandled.
        if (arcade.Spec.Language == "Urdu" && KeyboardCatalog.Translate(PhysicalKeyId(key), shift, altgr, false) is { } urdu)
        {
            e.Handled = true;
            foreach (char c in urdu) ArcadeType(c);
        }
    }

    /// <summary>
    /// Passes one character to the engine with the current game time. Typed characters are dropped
    /// while paused.
    /// </summary>
    void ArcadeType(char c)
    {
        if (arcade is null || arcadePaused) return;
        arcade.Insert(c, offset + watch.Elapsed.TotalSeconds);
        RenderArcade();
        if (arcade.Finished) FinishArcade(true);
    }

    void TickArcade()
    {
        if (arcade is null || arcadePaused) return; arcade.Tick(offset + watch.Elapsed.TotalSeconds); RenderArcade();
        if (arcade.Finished) FinishArcade(true);
        else if (arcade.Elapsed - arcadeSave >= 5) { arcadeSave = arcade.Elapsed; Profile.ArcadeRecovery = arcade.Snapshot(); Save(); }
    }

    /// <summary>
    /// Copies the engine state into the stats line, prompt, input box, key guides and notice, then
    /// redraws the play field.
    /// </summary>
    void RenderArcade()
    {
        if (arcade is null) return;
        var a = arcade;
        // Remaining time is rounded up and never goes below zero: with 90 seconds and 12.3
        // elapsed, it shows the time for 78 seconds.
        if (arcadeStats is not null) arcadeStats.Text = $"SCORE {a.Score}   •   {(a.IsZombie ? "ZOMBIES" : "WORDS")} {a.Cleared}   •   {(a.IsZombie ? $"WAVE {a.Wave} • PLAYER {(a.Lives > 0 ? "ALIVE" : "DOWN")}" : $"LIVES {a.Lives}/{a.MaxLives}")}   •   COMBO {a.Combo}   •   ACC {a.Accuracy:F1}%   •   {Time((int)Math.Ceiling(Math.Max(0, a.Spec.Seconds - a.Elapsed)))}";
        // Prompt priority is paused, then the reveal phase, then Memory Trail recall, then locked
        // on (a non-empty prefix), and otherwise the choose prompt.
        if (arcadePrompt is not null) arcadePrompt.Text = arcadePaused ? "PAUSED • Resume when you are ready" : a.Revealing ? "LOOK • remember this word" : a.Spec.Mode == "Memory Trail" ? "RECALL • type the hidden word" : a.Prefix.Length > 0 ? "LOCKED ON • " + a.Current?.Word : "Choose a word by typing its first letter";
        if (arcadeInput is not null) { arcadeInput.Text = a.Prefix; arcadeInput.IsEnabled = !arcadePaused; }
        if (a.NextKey is { } hint && hint != arcadeNextHint) { arcadeNextHint = hint; arcadeKeyboard?.Target(hint); arcadeHands?.SetTarget(hint, a.Spec.Language); }
        if (arcadeNotice is not null)
        {
            if (arcadePaused) arcadeNotice.Text = "Your timer is paused.";
            else if (a.Spec.Mode == "Memory Trail") arcadeNotice.Text = a.Revealing ? "Wait until the word hides, then type it." : "Use your memory. Hint reveals the word again.";
            else if (a.NextKey is { } c)
            {
                // Builds the guide from the catalogue hint for the next character: its finger,
                // whether Shift and AltGr are needed, and the key id.
                var k = KeyboardCatalog.Hint(c, a.Spec.Language);
                arcadeNotice.Text = $"GUIDE: {KeyboardCatalog.Visible(c.ToString())} • {k.Finger} • {(k.Shift ? "Shift + " : "")}{(k.AltGr ? "AltGr + " : "")}{k.Id}";
            }
        }
        arcadeView?.Refresh();
    }
}
