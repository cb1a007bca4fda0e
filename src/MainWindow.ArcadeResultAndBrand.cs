/*
 * Builds the arcade results page, the offline read-aloud settings, the brand page and the
 * finger-course entry card for the main window. FinishArcade takes the running engine and adds its
 * result to the shared Profile: history, coins, XP, mistakes and achievements. It then saves and
 * restores the navigation column before showing a summary whose buttons restart, reconfigure or
 * leave the game. Brand helpers load packaged images and create buttons that open a web page only
 * after checking its scheme and host. Finger-course helpers choose English or Urdu text from the
 * preference language and record a stage choice for each profile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VelreRa.Models;
using VelreRa.Services;
using VelreRa.Views;

namespace VelreRa;

public partial class MainWindow
{
    private void FinishArcade(bool natural)
    {
        // Returns at once when no game is running, so a call made after arcade has been cleared
        // does nothing.
        if (arcade is null) return;
        // Keeps a local reference because arcade is set to null below, yet the zombie check and
        // the button lambdas still need the engine.
        var engineForVisual = arcade;
        // One last tick at the total play time, offset plus stopwatch elapsed, so the result
        // covers time up to this moment before the engine stops.
        engineForVisual.Tick(offset + watch.Elapsed.TotalSeconds);
        engineForVisual.Stop();
        // A game counts as assisted if the arcade flag was set or any hint was used. Clearing
        // arcade and stopping the clock, stopwatch and sounds ends the game.
        var result = engineForVisual.Result(); result.Assisted = arcadeAssisted || result.Hints > 0; arcade = null; clock.Stop(); watch.Stop(); sounds.Stop();
        Profile.ArcadeRecovery = null;
        // Every result goes into history and its coins are added, even when no word was cleared.
        Profile.ArcadeHistory.Add(result); Profile.GameCoins += result.Coins;
        // XP gain is capped at 50. For example, 12 cleared words give 10 + 24 = 34, and 20 or more
        // give 50. Level uses integer division, so Xp 1499 gives level 3. The streak changes only
        // on the first cleared game of a day. It goes up by one if the last practice was yesterday
        // and resets to 1 after a longer gap.
        if (result.Cleared > 0) { Profile.Xp += Math.Min(50, 10 + result.Cleared * 2); Profile.Level = 1 + Profile.Xp / 500; var today = DateTime.Today; if (Profile.LastPracticeDate.Date != today) { Profile.Streak = Profile.LastPracticeDate.Date == today.AddDays(-1) ? Profile.Streak + 1 : 1; Profile.LastPracticeDate = today; } }
        // Each missed word's mistake count rises by one from zero and is due for review a day from
        // now. Each achievement name is added at most once. Save runs before the page is built,
        // and the navigation column is restored to a width of 218.
        foreach (var word in result.MissedWords) { Profile.WordMistakes[word]=Profile.WordMistakes.GetValueOrDefault(word)+1; Profile.WordReviewDue[word]=DateTime.Now.AddDays(1);} if (result.Cleared>=5 && !Profile.Achievements.Contains(result.Spec.Mode+" explorer")) Profile.Achievements.Add(result.Spec.Mode+" explorer"); if(result.BestCombo>=25 && !Profile.Achievements.Contains("25-key arcade combo")) Profile.Achievements.Add("25-key arcade combo"); Save(); NavColumn.Width = new(218); Navigation.Visibility = Visibility.Visible;
        // Personal best counts only completed, non-recovered, unassisted games on the same board
        // key, including this result if it qualifies. When none qualify, DefaultIfEmpty yields the
        // default score, so Max returns that.
        var best = Profile.ArcadeHistory.Where(r => r.BoardKey==result.BoardKey && r.Completed && !r.Recovered && !r.Assisted).Select(r=>r.Score).DefaultIfEmpty().Max();
        // The header is chosen in order: defeat first, then completion, otherwise a general
        // practice message.
        var page = Ui.Stack(Header(result.PlayerDefeated ? "PLAYER DOWN • The zombies reached you." : result.Completed ? "SURVIVED • A new word adventure complete!" : "Every word is practice.", result.Spec.Mode + " / " + result.Spec.Language, false));
        if (engineForVisual.IsZombie && arcadeView is not null)
        {
            var visual = arcadeView;
            // A WPF element can have only one parent, so the live arcade view is detached from its
            // old Border before it is placed in a new card.
            if (visual.Parent is Border oldBorder) oldBorder.Child = null;
            // Pausing and refreshing shows the final board frozen on the results page.
            visual.SetPaused(true); visual.Refresh(); page.Children.Add(Ui.Card(visual,0)); if (result.PlayerDefeated) sounds.PlayEffect(Pref.Sound,Pref.Volume,"player-down");
        }
        // Stars are shown filled and then empty out of three, so 2 gives ★★☆. A Stars value above
        // 3 makes the second count negative, and new string throws. Accuracy is shown with one
        // decimal.
        page.Children.Add(Ui.Text(new string('★', result.Stars) + new string('☆', 3 - result.Stars), 42, true, "AccentBrush")); page.Children.Add(Ui.Row(Stat("SCORE", result.Score.ToString()), Stat("WORDS CLEARED", result.Cleared.ToString()), Stat("ACCURACY", result.Accuracy.ToString("F1") + "%"), Stat("COINS EARNED", "+" + result.Coins)));
        page.Children.Add(Ui.Card(Ui.Text($"Best combo: {result.BestCombo}  •  Missed words: {result.Missed}  •  Personal completed-game best: {best}\nYour coins: {Profile.GameCoins}. Hints and recovered games are practice records.", 17, color: "TextBrush")));
        // Play again reuses the same spec. The setup button passes the language only for zombie
        // games and null otherwise.
        page.Children.Add(Ui.Row(Ui.Button("Play again", () => StartArcade(result.Spec), true), Ui.Button("Change difficulty / keys", () => ShowArcadeSetup(result.Spec.Mode, engineForVisual.IsZombie?result.Spec.Language:null)), Ui.Button("Game arcade", () => Navigate("Game Arcade"))));
        // Shown only when words were missed. It joins the first ten missed words with spaces and
        // passes them to Curriculum.Repeat with 5 to build the text of a word rescue session.
        if (result.MissedWords.Count > 0) page.Children.Add(Ui.Button("Practise missed words", () => Start(new SessionSpec { Mode = "Arcade word rescue", Language = result.Spec.Language, Text = Curriculum.Repeat(string.Join(" ", result.MissedWords.Take(10)), 5) })));
        SetPage(page);
    }

    /// <summary>
    /// When speech.Read returns false, a status message explains that no voice is available, with
    /// separate wording for Urdu.
    /// </summary>
    private void SpeakPrompt(string text, string language) { if (!speech.Read(text, language, Pref)) Status.Text = language == "Urdu" ? "Read aloud needs an installed Urdu voice. All typing features work without it." : "No compatible offline voice is installed. Typing guidance remains available on screen."; }
    private void AddVoiceSettings(StackPanel root)
    {
        // Turning read-aloud off also stops any speech in progress, and each change is saved at
        // once.
        root.Children.Add(Ui.Text("OFFLINE READ ALOUD", 18, true, "AccentBrush")); root.Children.Add(Ui.Toggle("Read lesson instructions aloud", Pref.ReadAloud, v => { Pref.ReadAloud = v; if (!v) speech.Stop(); Save(); }));
        // The picker appears only if voices exist. It selects the saved voice by Id and falls back
        // to the first voice when that Id is not found. A choice maps the name back to an Id, so
        // voices that share a name resolve to the first match.
        var voices = speech.Voices; if (voices.Count == 0) root.Children.Add(Ui.Text("No offline Windows voice was found. Visual guidance works normally.", 14, color: "MutedBrush"));
        else root.Children.Add(Ui.Combo(voices.Select(v=>v.Name), voices.FirstOrDefault(v=>v.Id==Pref.VoiceId)?.Name ?? voices[0].Name, name => { Pref.VoiceId = voices.First(v=>v.Name==name).Id; Save(); }));
        // Labels map to rates Slow -2, Normal 0 and Fast 3. When read back, any negative rate
        // shows Slow and any positive rate shows Fast.
        root.Children.Add(Ui.Combo(["Slow", "Normal", "Fast"], Pref.VoiceRate < 0 ? "Slow" : Pref.VoiceRate > 0 ? "Fast" : "Normal", s => { Pref.VoiceRate = s == "Slow" ? -2 : s == "Fast" ? 3 : 0; Save(); }));
        root.Children.Add(Ui.Button("Test voice", () => SpeakPrompt("Welcome to VelreRa. Accuracy comes before speed.", "English")));
        root.Children.Add(Ui.Text("Uses only installed Windows voices, with no internet or paid AI. Urdu narration needs an installed Urdu voice. Voice volume follows Sound volume.", 13, color: "MutedBrush"));
    }

    private static Image BrandImage(string asset, double size)
    {
        // Loads a file from the application's packaged Assets folder through a pack URI, fitted
        // into a square of the given side with uniform stretch so the aspect ratio is kept.
        var image = new Image
        {
            Source = new BitmapImage(new Uri("pack://application:,,,/Assets/" + asset)),
            Width = size,
            Height = size,
            Stretch = Stretch.Uniform
        };
        RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
        // Screen readers hear one name for the logo file and another name for every other asset.
        AutomationProperties.SetName(image, asset == "renvirio-logo.png" ? "Original Renvirio Network Labs logo" : "User supplied English and Urdu keyboard icon");
        return image;
    }

    private Border BrandBanner()
    {
        var image = new Image
        {
            Source = new BitmapImage(new Uri("pack://application:,,,/Assets/typing-banner.png")),
            Stretch = Stretch.Uniform,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
        AutomationProperties.SetName(image, "VelreRa. Free for everyone. Students, teachers, every learner. Renvirio Network Labs. zenonetwork.example");
        // Padding 0 lets the banner fill its card. The image and the card each get their own
        // accessible name.
        var banner = Ui.Card(image, 0);
        AutomationProperties.SetName(banner, "User supplied VelreRa banner");
        return banner;
    }

    private Button WebsiteButton(string label, Uri destination, bool primary=false)
    {
        var button = Ui.Button(label, () => OpenBrandWebsite(destination), primary);
        // The destination is also kept in Tag, and the tooltip shows the full address.
        button.Tag = destination;
        button.ToolTip = "Open " + destination + " in your browser (internet needed)";
        return button;
    }

    private void OpenBrandWebsite(Uri destination)
    {
        // Only an https address on the one expected host is opened. Any other Uri returns silently
        // without starting a process.
        if (destination.Scheme != Uri.UriSchemeHttps || destination.Host != "zenonetwork.example") return;
        // UseShellExecute passes the address to the system's default handler. Only Win32Exception
        // and InvalidOperationException become a status message; other exceptions propagate.
        try { Process.Start(new ProcessStartInfo(destination.AbsoluteUri) { UseShellExecute = true }); }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        { Status.Text = "Could not open the browser. Visit zenonetwork.example when you are online."; }
    }

    private void ShowBrand()
    {
        var page = Ui.Stack(Header("Made for every learner.", "VelreRa • Version 2.6 • Created by Renvirio Network Labs"));
        page.Children.Add(BrandBanner());

        // Right-to-left flow makes the Urdu slogan align and order as its script requires.
        var urduSlogan=Ui.Text("سب کے لیے مفت — سیکھیں، مشق کریں اور آگے بڑھیں۔", 23, true, "AccentBrush"); urduSlogan.FlowDirection=FlowDirection.RightToLeft;
        page.Children.Add(Ui.Card(Ui.Stack(
            Ui.Text("Free for students. Free for everyone.", 25, true, "TextBrush"),
            Ui.Text("Students, teachers, families and professionals can use every lesson, typing test and game for free. No ads, subscription or paid lesson unlocks.", 16, color: "TextBrush"),
            urduSlogan,
            Ui.Text("Learning and progress work offline. Opening the website is optional and uses your browser.", 14, color: "MutedBrush"))));

        page.Children.Add(Ui.Card(Ui.Stack(
            Ui.Text("Meet the developer", 23, true, "TextBrush"),
            Ui.Text("Dratelor is the developer behind Renvirio Network Labs, creating learning tools, Android apps, Windows utilities and original games. VelreRa brings English, Urdu and numeric practice together to help learners build useful computer skills.", 16, color: "TextBrush"),
            Ui.Text("This academy is offered freely so more people can learn, practise and grow with confidence.", 16, color: "TextBrush"),
            Ui.Row(WebsiteButton("Visit zenonetwork.example ↗", BrandWebsite, true), WebsiteButton("Explore all Renvirio projects ↗", BrandCatalog)))));

        page.Children.Add(Ui.Text("MORE FROM RENVIRIO NETWORK LABS", 17, true, "AccentBrush"));
        var projects = new (string Heading, string Detail)[]
        {
            ("Apps & everyday tools", "Renvirio Convert Pro • Renvirio Scan Pro • Renvirio Calculator Pro • Renvirio Launcher • Zenvy"),
            ("Business & source code", "Stock Audit Pro • MillLedger Pro • Zen Tech ERP • GlassOrbit Launcher • Android and Windows source projects"),
            ("Games & creative projects", "Renvirio Picture Escape • Renvirio World Racing • Renvirio Adventure • Renvirio Eclipse Protocol • Renvirio YouTube AI Auto Studio")
        };

        // Each project group gets its own card, and every card's button opens the same catalog
        // address.
        foreach (var project in projects) page.Children.Add(Ui.Card(Ui.Stack(Ui.Text(project.Heading, 21, true, "TextBrush"), Ui.Text(project.Detail, 16, color: "TextBrush"), WebsiteButton("See projects on the website ↗", BrandCatalog)), 22));
        page.Children.Add(Ui.Text("Project availability and platforms are listed on the website. The full catalog is the current source for new releases.", 13, color: "MutedBrush"));
        SetPage(page);
    }

    /// <summary>
    /// Any preference language other than Urdu, including null, falls back to English.
    /// </summary>
    private string FingerCourseLanguage => Pref.Language == "Urdu" ? "Urdu" : "English";
    private bool FingerCourseUrdu => FingerCourseLanguage == "Urdu";
    private string FingerCopy(string english, string urdu) => FingerCourseUrdu ? urdu : english;

    private Border FingerCourseEntryCard(bool compact = false)
    {
        var course = FingerCourseLanguage;
        var stages = FingerCourse.Stages(course);
        var recommended = FingerCourse.Recommend(Profile, course);
        // Counts the stages whose progress shows a passed test. This count and the stage total
        // form the progress line.
        var complete = stages.Count(stage => FingerCourse.Progress(Profile, stage).TestPassed);
        // Compact mode shrinks the text sizes and padding, for example a title of 15 instead of 18
        // and padding of 16 instead of 20. The suggested stage number is padded to two digits, so
        // stage 3 shows as 03.
        var card = Ui.Card(Ui.Stack(
            Ui.Text(FingerCopy("START HERE · BASIC FINGER TRAINING", "یہاں سے شروع کریں · انگلیوں کی بنیادی تربیت"), compact ? 15 : 18, true, "AccentBrush"),
            Ui.Text("A  S  D  F     |     J  K  L  ;", compact ? 23 : 27, true, "TextBrush"),
            Ui.Text(FingerCopy("Four fingers on each hand. Watch the movement, practise only the keys you have learned, then take that stage's speed test.", "دونوں ہاتھوں کی چار چار انگلیاں۔ پہلے حرکت دیکھیں، صرف سکھائی گئی کیز کی مشق کریں، پھر اسی مرحلے کا رفتار ٹیسٹ دیں۔"), 13, color: "MutedBrush"),
            Ui.Button(FingerCopy("Start basic finger training →", "بنیادی فنگر ٹریننگ شروع کریں ←"), () => Navigate("Finger Training"), true),
            Ui.Text(FingerCopy($"{complete}/{stages.Count} stages passed · Suggested: {recommended.Number:00} · {recommended.Title}", $"{stages.Count} میں سے {complete} مراحل مکمل · اگلا مرحلہ: {recommended.Number:00} · {recommended.Title}"), 12, color: "MutedBrush")), compact ? 16 : 20);
        AutomationProperties.SetName(card, "Basic finger training course entry");
        return card;
    }

    private void OpenFingerCourseStage(string stageId)
    {
        // The key joins the profile Id and the course language with a bar, so each profile keeps
        // its own choice per language. It is stored before Navigate is called.
        fingerCourseSelections[Profile.Id + "|" + FingerCourseLanguage] = stageId;
        Navigate("Finger Training");
    }
}
