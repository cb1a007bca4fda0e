/*
 * Builds five pages of the main window: keyboard lab, smart review, tests, games and campaign.
 * Each method stacks a Header and Ui helper controls, fills them from Profile, Pref,
 * KeyboardCatalog and Curriculum, and hands the result to SetPage. Content depends on
 * Pref.Language at the moment the page is built, so a page must be rebuilt to reflect a language
 * change. Buttons capture per-item copies and defer work to Start, StartLesson, StartTimedTest,
 * ShowArcadeSetup and similar methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VelreRa.Models;
using VelreRa.Services;
using VelreRa.Views;

namespace VelreRa;

public partial class MainWindow
{
    /// <summary>
    /// Combines a keyboard picture, a live key explorer, an Urdu phonetic table, lesson buttons and
    /// NumPad drills.
    /// </summary>
    private void ShowKeyboardLab()
    {
        var page = Ui.Stack(Header("Meet every key.",
            "English symbols < > ? , . : ; brackets, modifiers, navigation, F1–F12, NumPad and Urdu phonetic layers.", true));
        page.Children.Add(Ui.Card(new KeyboardView(Pref.Language, false, true), 22));
        var output = Ui.Text("Click this practice box, then press a key.", 19, true, "AccentBrush");
        var explorer = new TextBox { IsReadOnly = true, Height = 64 }; AutomationProperties.SetName(explorer, "Keyboard explorer");
        explorer.PreviewKeyDown += (_, e) =>
        {
            // With Alt held or for F10, WPF reports Key.System and puts the real key in SystemKey.
            // Unwrapping it lets such presses resolve to their physical key.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var id = PhysicalKeyId(key); var shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
            // Both Alt and Control must be set for HasFlag to pass, since Windows reports AltGr as
            // Ctrl+Alt. Right Alt alone also counts.
            var altGr = Keyboard.IsKeyDown(Key.RightAlt) || Keyboard.Modifiers.HasFlag(ModifierKeys.Alt | ModifierKeys.Control);
            // Flattens the catalog rows and looks the key up by id. A null result means the key is
            // not in the catalog, so the label falls back to "System key".
            var info = KeyboardCatalog.Rows.SelectMany(x => x).FirstOrDefault(x => x.Id == id);
            output.Text = $"{id}   •   {info?.Finger ?? "System key"}   •   Urdu: {KeyboardCatalog.Translate(id, shift, altGr) ?? "control key"}";
            // Marking the event handled stops it from being routed on, so the read-only box
            // absorbs the press after reporting it.
            e.Handled = true;
        };
        page.Children.Add(explorer); page.Children.Add(output);
        page.Children.Add(Ui.Text("URDU PHONETIC GUIDE", 18, true, "AccentBrush"));
        // Skips the first catalog row and lists the next four. Only keys with an Urdu entry are
        // shown: index 0 is the unshifted letter and index 1 the Shift letter.
        foreach (var row in KeyboardCatalog.Rows.Skip(1).Take(4))
            page.Children.Add(Ui.Text(string.Join("     ", row.Where(k => KeyboardCatalog.Urdu.ContainsKey(k.Id)).Select(k => k.Normal + " → " + KeyboardCatalog.Urdu[k.Id][0] + " / Shift " + KeyboardCatalog.Urdu[k.Id][1])), 17));
        page.Children.Add(Ui.Text("AltGr + 0–9 gives ۰–۹. Urdu input is built into practice. Control-key lessons simulate shortcuts safely. Windows keys, Fn, Print Screen and OS-reserved combinations can be intercepted by Windows or hardware; use the explorer to inspect supported events.", 13, false, "MutedBrush"));
        var buttons = new WrapPanel();
        // Only lessons with a non-empty key sequence appear, either in the current language or in
        // "Numeric".
        foreach (var item in lessons.Where(x => x.KeySequence.Count > 0 && (x.Language == Pref.Language || x.Language == "Numeric")))
            buttons.Children.Add(Ui.Button(item.Title, () => StartLesson(item)));
        page.Children.Add(buttons);
        page.Children.Add(Ui.Text("NUMPAD SKILLS", 20, true, "TextBrush"));
        foreach (var entry in new[] { ("4 5 6 Home", NumericTrainerService.HomeRow), ("7 8 9 Upper", NumericTrainerService.UpperRow),
            ("1 2 3 Lower", NumericTrainerService.LowerRow), ("Decimals", NumericTrainerService.ZeroDecimal), ("Operators", NumericTrainerService.Operators), ("Invoices", NumericTrainerService.InvoiceEntry) })
        {
            var title = entry.Item1; var text = entry.Item2;
            // The title feeds both the label and the mode, for example "Decimals" becomes mode
            // "NumPad Decimals". These drills set no speed goal and require 95% accuracy.
            page.Children.Add(Ui.Button(title, () => Start(new SessionSpec { Mode = "NumPad " + title, Language = "Numeric", Text = text, RequiredWpm = 0, RequiredAccuracy = 95 })));
        }
        SetPage(page);
    }

    /// <summary>
    /// Recommends a level from the latest eligible result, then lists the most-missed words and the
    /// words due for review, each with a button that starts a drill.
    /// </summary>
    private void ShowSmart()
    {
        var page = Ui.Stack(Header("Practice what will help you most.",
            "Weak keys, difficult pairs, missed words and a short diagnostic guide your next session.", true));
        // Takes the last matching entry in History, which is the most recent one if results are
        // appended in order.
        var recent = Profile.History.LastOrDefault(x => x.Eligible && x.Language == Pref.Language);
        // The thresholds split speed into three bands. For example, 30 WPM is not under 20 but is
        // under 45, so it shows "word rhythm and precision". With no result at all, the
        // starting-point message appears.
        page.Children.Add(Ui.Card(Ui.Stack(Ui.Text(recent is null ? "Find your comfortable starting point." :
            recent.Wpm < 20 ? "Recommended: foundations and accuracy." : recent.Wpm < 45 ? "Recommended: word rhythm and precision." : "Recommended: symbols, endurance and professional text.", 23, true),
            Ui.Button("2-minute diagnostic", () => Start(Practice("Diagnostic", null, 120), null), true),
            Ui.Button("Start adaptive review", () => Start(Practice("Smart Review", Curriculum.Smart(Profile, Pref.Language), 0)))), 22));
        // Shows up to 12 words of the current language, highest miss count first.
        foreach (var item in Profile.WordMistakes.Where(x => GameLearning.InLanguage(x.Key, Pref.Language)).OrderByDescending(x => x.Value).Take(12))
        {
            var word = item.Key;
            page.Children.Add(Ui.Card(Ui.Row(Ui.Text($"{word}   ·   {item.Value} misses", 18, true), Ui.Button("Retry word", () =>
            { var spec = Practice("Word rescue", Curriculum.Repeat(word, 15)); spec.ReviewWord = word; Start(spec); })), 14));
        }
        page.Children.Add(Ui.Text("DUE FOR REVIEW", 17, true, "AccentBrush"));
        // A word is due once its scheduled time is at or before now. Up to 10 are taken in
        // dictionary order, not sorted by date.
        foreach (var item in Profile.WordReviewDue.Where(x => x.Value <= DateTime.Now && GameLearning.InLanguage(x.Key, Pref.Language)).Take(10))
        {
            var word = item.Key;
            page.Children.Add(Ui.Button(word + " • review due", () => { var spec = Practice("Spaced word review", Curriculum.Repeat(word, 12)); spec.ReviewWord = word; Start(spec); }));
        }
        page.Children.Add(Ui.Text("SHORT HEALTHY SESSIONS", 17, true, "AccentBrush"));
        page.Children.Add(Ui.Text("Use a relaxed posture, keep wrists neutral, and take a break when tired. Aim for a consistent daily habit and review difficult words again after a rest.", 16));
        SetPage(page);
    }

    /// <summary>
    /// Lays out test options, timed and word-count tests, a ghost race and a custom-text area, all
    /// sharing one settings object.
    /// </summary>
    private void ShowTests()
    {
        var page = Ui.Stack(Header("Your pace. Your challenge.",
            "Real timers, word-count tests, blind keyboard, sudden death, exam controls and your own text.", true));
        // One TestSettings is captured by every start button and read at click time, so toggles
        // changed later still apply. Nothing here writes them back to Pref. Sudden death, exam,
        // punctuation and numbers start off on each visit.
        var o = new TestSettings { Backspace = Pref.Backspace, Blind = Pref.BlindKeyboard };
        // Backspace and blind-keyboard toggles start from the saved preferences; the other two
        // start off.
        page.Children.Add(Ui.Row(Ui.Toggle("Backspace", o.Backspace, v => o.Backspace = v), Ui.Toggle("Blind keyboard", o.Blind, v => o.Blind = v), Ui.Toggle("Sudden death", false, v => o.SuddenDeath = v), Ui.Toggle("Exam mode", false, v => o.Exam = v)));
        page.Children.Add(Ui.Row(Ui.Toggle("Punctuation", false, v => o.Punctuation = v), Ui.Toggle("Numbers", false, v => o.Numbers = v)));
        var times = new WrapPanel();
        foreach (var m in new[] { 1, 3, 5, 10, 15, 30 }) times.Children.Add(Ui.Button(m + " min", () => StartTimedTest(o, m), true));
        page.Children.Add(times);
        var custom = new TextBox { Text = "5", Width = 80 };
        page.Children.Add(Ui.Row(Ui.Text("Custom minutes"), custom,
            Ui.Button("Start custom", () => StartTimedTest(o, custom))));
        var words = new WrapPanel();
        foreach (var count in new[] { 10, 25, 50, 100 }) words.Children.Add(Ui.Button(count + " words", () => StartWordTest(o, count)));
        page.Children.Add(words);
        page.Children.Add(Ui.Button("Personal-best ghost race", () => StartGhostRace(o)));
        page.Children.Add(Ui.Text("YOUR OWN PRACTICE TEXT", 21, true));
        // AcceptsReturn and AcceptsTab let pasted passages keep line breaks and tabs. MaxLength
        // limits typing in the box to 100,000 characters.
        var textBox = new TextBox { Height = 140, AcceptsReturn = true, AcceptsTab = true, TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxLength = 100_000 };
        page.Children.Add(textBox);
        page.Children.Add(Ui.Row(Ui.Button("Import UTF-8 text file", () => LoadPracticeFile(textBox)), Ui.Button("Practice this text", () => StartCustomText(o, textBox), true)));
        page.Children.Add(Ui.Text("Imported text is kept on this computer. In scored practice, paste and arbitrary editing are blocked. A local Test ID and digest identify your record; they are not independent certification.", 13, false, "MutedBrush"));
        SetPage(page);
    }

    /// <summary>
    /// Shows key coverage, the zombie feature card, word-adventure cards, rewards, an optional
    /// resume button, the numbered classic games and the calculator challenge.
    /// </summary>
    private void ShowGames()
    {
        var page = Ui.Stack(Header("Play your way to fluent typing.",
            "3D zombie survival in English and Urdu • 10 classic 3D games • 3 word adventures + calculator", true));
        var coverage = GameLearning.Coverage(Profile, Pref.Language);
        page.Children.Add(Ui.Card(Ui.Text($"{Pref.Language} KEY COVERAGE • {coverage.Practiced}/{coverage.Total} practised • {coverage.Strong} strong • Learning stages include every key, symbols, sentences and document controls.", 16, true), 22));
        page.Children.Add(Ui.Text("NEW • ZOMBIE SURVIVAL 3D", 22, true, "AccentBrush"));
        var featured = new WrapPanel();
        // The array has one element, so only the card for the current language is built. The loop
        // variable gives the Play lambda its own language value.
        foreach (var chosenLanguage in new[] { Pref.Language })
        {
            var heading = Ui.Text(chosenLanguage == "Urdu" ? "زومبی سروائیول • اردو" : "Zombie Survival • English", 24, true);
            // The Urdu heading needs right-to-left flow and a font list that falls back when Urdu
            // Typesetting is absent.
            if (chosenLanguage == "Urdu") { heading.FlowDirection = FlowDirection.RightToLeft; heading.FontFamily = new FontFamily("Urdu Typesetting, Nirmala UI, Segoe UI"); }
            var feature = Ui.Card(Ui.Stack(heading, Ui.Text(chosenLanguage == "Urdu" ? "لفظ ٹائپ کریں، زومبی کو گرائیں۔ بڑے زومبی پر لمبا لفظ!" : "Type the word above each approaching zombie. Brutes bring longer words. Protect your player!", 16),
            Ui.Button(chosenLanguage == "Urdu" ? "اردو گیم کھیلیں →" : "Play English →", () => ShowArcadeSetup("Zombie Survival", chosenLanguage), true)), 22);
            feature.Width = 290;
            featured.Children.Add(feature);
        }
        page.Children.Add(featured);
        page.Children.Add(Ui.Text("NEW • WORD ADVENTURES", 18, true, "AccentBrush"));
        var mini = new WrapPanel();
        foreach (var chosen in ArcadeEngine.Modes.Where(m => m != "Zombie Survival"))
        {
            var selected = chosen;
            // Descriptions are picked by mode name. Any mode other than the two named ones gets
            // the memory text.
            var card = Ui.Card(Ui.Stack(Ui.Text(chosen, 23, true), Ui.Text(chosen == "Meteor Defence" ? "Catch falling words before impact." : chosen == "Balloon Pop" ? "Pop rising word balloons with accurate typing." : "Remember, recall and strengthen your key memory.", 15, false, "MutedBrush"),
                Ui.Button("Choose & play →", () => ShowArcadeSetup(selected), true)), 22);
            card.Width = 250; mini.Children.Add(card);
        }
        page.Children.Add(mini);
        page.Children.Add(Ui.Text($"YOUR REWARDS • {Profile.GameCoins} coins • {Profile.ArcadeHistory.Sum(r => r.Stars)} stars", 15, true, "Accent2Brush"));
        var recovery = Profile.ArcadeRecovery;
        // The resume button appears only when saved arcade progress exists for the current
        // language.
        if (recovery is not null && recovery.Spec.Language == Pref.Language)
            page.Children.Add(Ui.Button("Resume " + recovery.Spec.Mode, () => StartArcade(recovery.Spec, recovery)));
        page.Children.Add(Ui.Card(new WorldView("Car Race", Pref.ReducedMotion), 22));
        for (var index = 0; index < Curriculum.Games.Length; index++)
        {
            // A for-loop variable is shared across iterations, so without this copy every button
            // would read the final index and go out of range.
            var item = index;
            // Index 0 is shown as "01". GameDescriptions is indexed alongside Games and must have
            // at least as many entries.
            page.Children.Add(Ui.Card(Ui.Stack(Ui.Text((index + 1).ToString("00") + "   " + Curriculum.Games[index], 22, true, "AccentBrush"),
                Ui.Text(GameDescriptions[index], 15, false, "MutedBrush"), Ui.Button("Learn & play " + Curriculum.Games[index], () => ShowGameStudy(Curriculum.Games[item]), true)), 22));
        }
        page.Children.Add(Ui.Card(Ui.Stack(Ui.Text("Calculator Challenge", 23, true), Ui.Text("Solve arithmetic, then enter the answer. Questions stay visible; answers are hidden until you type.", 16), Ui.Button("Start calculator challenge", StartCalculator, true)), 22));
        SetPage(page);
    }

    /// <summary>
    /// Draws a grid of 100 stage buttons showing saved stars and each stage's goal in a tooltip.
    /// </summary>
    private void ShowCampaign()
    {
        var page = Ui.Stack(Header("100 stages. A stronger typist.",
            "Ten worlds, rising accuracy and speed goals, saved stars and replayable stages for each language.", true));
        page.Children.Add(Ui.Card(new WorldView("Treasure Islands", Pref.ReducedMotion), 22));
        var grid = new WrapPanel();
        for (var i = 1; i <= 100; i++)
        {
            // Stars are keyed by language and stage, for example "English:7", and default to 0
            // when unplayed.
            var level = i; var stars = Profile.CampaignStars.GetValueOrDefault(Pref.Language + ":" + i); var spec = Curriculum.Campaign(i, Pref.Language);
            // The repeat counts assume 0 to 3 stars: 2 gives "★★☆". The click rebuilds the spec
            // from the copied level instead of reusing spec.
            var button = Ui.Button($"{i:000}\n{new string('★', stars)}{new string('☆', 3 - stars)}", () => Start(Curriculum.Campaign(level, Pref.Language))); button.Width = 92;
            // Numeric stages show keys per minute, all others words per minute, rounded to whole
            // numbers by F0.
            button.ToolTip = $"{spec.Game} • {spec.RequiredAccuracy}% accuracy • {(Pref.Language == "Numeric" ? spec.RequiredKpm : spec.RequiredWpm):F0} {(Pref.Language == "Numeric" ? "KPM" : "WPM")}";
            grid.Children.Add(button);
        }
        page.Children.Add(grid);
        page.Children.Add(Ui.Text("All stages are free and selectable. Stages use deterministic original passages and native 3D scenes; stars require reaching the displayed goal.", 13, false, "MutedBrush"));
        SetPage(page);
    }
}
