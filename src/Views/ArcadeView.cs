/*
 * Overlays WPF word cards and floating text on a 3D arcade scene and keeps them in step with an
 * ArcadeEngine. Refresh reconciles one card per engine target, keyed by target Id, and then calls
 * Render once. Render places each card above its scene label point, updates countdown bars and
 * status text, and ages the floating texts that Burst adds when the engine raises WordCleared.
 * Per-frame rendering is hooked to CompositionTarget.Rendering only while SyncAnimation's
 * conditions hold, and Loaded and Unloaded attach and detach the window and engine handlers.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using VelreRa.Models;
using VelreRa.Services;

namespace VelreRa.Views;

/// <summary>
/// A full-size arcade scene that shows the word targets above a 3D playfield.
/// </summary>
public sealed class ArcadeView : Grid
{
    private readonly ArcadeEngine game;
    private readonly bool reduced;
    private readonly Func<double> time;
    private readonly Canvas canvas;
    /// <summary>
    /// Cards keyed by WordTarget.Id; each card's Shell and Tether live on the canvas and are
    /// removed together with the dictionary entry.
    /// </summary>
    private readonly Dictionary<int, TargetCard> cards = new();
    /// <summary>
    /// Floating texts: born shares Render's clock, x is a fraction of the view width (Render
    /// multiplies it by width), and y is already in pixels.
    /// </summary>
    private readonly List<(TextBlock t, double born, double x, double y)> bursts = new();
    private readonly ArcadeWorld3D scene;
    private readonly TextBlock wave = Ui.Text("", 13, true, "TextBrush");
    private readonly TextBlock defeated = Ui.Text("PLAYER DOWN\nA zombie reached your defence line.", 26, true, "TextBrush");
    /// <summary>
    /// True while Render is subscribed to CompositionTarget.Rendering; SyncAnimation and Unloaded
    /// keep it matched to the real subscription.
    /// </summary>
    private bool attached;
    private bool paused;
    /// <summary>
    /// Guards WordCleared so repeated Loaded events add Burst only once.
    /// </summary>
    private bool subscribed;
    /// <summary>
    /// Kept from Loaded so Unloaded can detach from the same window it attached to.
    /// </summary>
    private Window? owner;

    public ArcadeView(ArcadeEngine game, bool reduced, Func<double> time)
    {
        this.game = game;
        this.reduced = reduced;
        this.time = time;
        Height = 440;
        ClipToBounds = true;
        scene = new ArcadeWorld3D(game.Spec.Mode, reduced);
        Children.Add(scene);
        // The overlay takes no input, so pointer events reach the 3D scene beneath it.
        canvas = new Canvas { ClipToBounds = true, IsHitTestVisible = false };
        Children.Add(canvas);
        wave.Margin = new Thickness(16, 12, 16, 0);
        wave.HorizontalAlignment = HorizontalAlignment.Right;
        Children.Add(wave);
        var hint = Ui.Text(game.IsZombie ? "DEFENCE LINE   •   CONTACT = GAME OVER" :
            game.Spec.Mode == "Balloon Pop" ? "TYPE THE WORD TO POP THE BALLOON" :
            "TYPE ACCURATELY   •   BUILD YOUR COMBO", 12, true, "TextBrush");
        hint.Margin = new Thickness(14, 4, 14, 4);
        var label = new Border { Child = hint, VerticalAlignment = VerticalAlignment.Bottom };
        label.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        Children.Add(label);
        defeated.TextAlignment = TextAlignment.Center;
        defeated.Visibility = Visibility.Collapsed;
        defeated.VerticalAlignment = VerticalAlignment.Top;
        Children.Add(defeated);
        // Refresh runs before SyncAnimation so cards exist and are positioned before any per-frame
        // Render starts.
        Loaded += (_, _) => { owner = Window.GetWindow(this); if (owner != null) { owner.StateChanged += OwnerStateChanged; owner.SizeChanged += FitWindow; FitWindow(); } if (!subscribed) { game.WordCleared += Burst; subscribed = true; } Refresh(); SyncAnimation(); };
        IsVisibleChanged += (_, _) => SyncAnimation();
        SizeChanged += (_, _) => Refresh();
        // CompositionTarget.Rendering is a static event, so leaving Render attached would keep it
        // running after the view leaves the tree.
        Unloaded += (_, _) => { if (owner != null) { owner.StateChanged -= OwnerStateChanged; owner.SizeChanged -= FitWindow; } owner = null; if (attached) { CompositionTarget.Rendering -= Render; attached = false; } if (subscribed) { game.WordCleared -= Burst; subscribed = false; } };
        AutomationProperties.SetName(this, $"{game.Spec.Mode} 3D word targets");
    }

    public bool AnimationsRunning => attached;
    public int VisibleTargets => cards.Count;
    public int LiveMeshTargets => scene.LiveCount;
    public int FallenMeshTargets => scene.FallenCount;
    public void SetPaused(bool value) { paused = value; SyncAnimation(); }

    private void OwnerStateChanged(object? sender, EventArgs e) => SyncAnimation();
    private void FitWindow(object? sender, SizeChangedEventArgs e) => FitWindow();
    /// <summary>
    /// A window 900 high gives 380; at 600 the result of 80 clamps to 200; at 1200 the result of
    /// 680 clamps to 525.
    /// </summary>
    private void FitWindow()
    {
        // Let the 3D viewport shrink with the window without dominating it.
        if (owner != null)
            Height = Math.Clamp(owner.ActualHeight - 520, 200, 525);
    }

    private void SyncAnimation()
    {
        // Reduced mode never hooks per-frame rendering; it relies on Refresh calling Render
        // directly.
        bool run = IsLoaded && IsVisible && !reduced && !paused && !game.Finished && owner?.WindowState != WindowState.Minimized;
        if (run && !attached) { CompositionTarget.Rendering += Render; attached = true; }
        else if (!run && attached) { CompositionTarget.Rendering -= Render; attached = false; }
    }

    private void Burst(WordTarget word)
    {
        // Taking the later of engine time and the external clock keeps the burst's birth time on
        // the same clock Render uses.
        double now = Math.Max(game.Elapsed, time());
        // The scene is told about the clear even when unloaded; only the floating text needs a
        // loaded view.
        scene.Cleared(word, now);
        if (!IsLoaded) return;
        string words = game.IsZombie ? word.Brute ? "BRUTE DOWN  +100" : "ZOMBIE DOWN" :
            game.Spec.Mode == "Balloon Pop" ? "POP!" : "CLEARED!";
        var p = scene.LabelPoint(word);
        var t = Ui.Text(words, 21, true, "AccentBrush");
        canvas.Children.Add(t);
        bursts.Add((t, now, word.X, p.Y));
        // At most 12 texts stay on screen, and the oldest ones are dropped first.
        while (bursts.Count > 12) { canvas.Children.Remove(bursts[0].t); bursts.RemoveAt(0); }
    }

    public void Refresh()
    {
        // The ToList copy is needed because cards is modified inside the loop; cards whose Id is
        // no longer among the targets are removed.
        foreach (int old in cards.Keys.Where(id => game.Targets.All(t => t.Id != id)).ToList())
        {
            canvas.Children.Remove(cards[old].Shell); canvas.Children.Remove(cards[old].Tether); cards.Remove(old);
        }
        foreach (var word in game.Targets)
        {
            if (!cards.TryGetValue(word.Id, out var card))
            {
                double size = game.Spec.Language == "Urdu" ? 28 : 21;
                var wordText = Ui.Text("", size, true, "TextBrush");
                wordText.TextAlignment = TextAlignment.Center; wordText.Margin = new Thickness(0, 0, 0, 4);
                wordText.FlowDirection = game.Spec.Language == "Urdu" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                wordText.FontFamily = new FontFamily(game.Spec.Language == "Urdu" ? "Urdu Typesetting, Nirmala UI, Segoe UI" : "Consolas");
                var status = Ui.Text("", 10, true, "TextBrush"); status.TextAlignment = TextAlignment.Center; status.Margin = new Thickness(0, 0, 0, 3);
                var timer = new ProgressBar { Maximum = 1, Height = 4, Margin = new Thickness(0, 2, 0, 0) };
                var shell = new Border { Padding = new Thickness(9, 6, 9, 6), CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(1.5), Child = Ui.Stack(status, wordText, timer) };
                shell.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
                var tether = new Line { StrokeThickness = 1 };
                tether.SetResourceReference(Line.StrokeProperty, "Accent2Brush");
                card = new TargetCard { Shell = shell, Word = wordText, Status = status, Timer = timer, Tether = tether };
                // The tether is inserted at index 0 so every line draws beneath all card shells.
                canvas.Children.Insert(0, tether); canvas.Children.Add(shell); cards[word.Id] = card;
            }
            card.Shell.SetResourceReference(Border.BorderBrushProperty, word.Id == game.Current?.Id ? "AccentBrush" : "LineBrush");
            bool recall = game.Spec.Mode == "Memory Trail" && !game.Revealing;
            card.Word.Inlines.Clear();
            if (recall) card.Word.Text = "●  ●  ●";
            else if (game.Spec.Language == "Urdu") card.Word.Text = GameLearning.Display(word.Word);
            else
            {
                // Only the selected target shows progress: for the word "storm" with prefix "st",
                // "st" is drawn in the accent brush and "orm" plainly.
                int typed = word.Id == game.SelectedId ? game.Prefix.Length : 0;
                card.Word.Inlines.Add(new Run(GameLearning.Display(word.Word[..typed])) { Foreground = Ui.B("AccentBrush") });
                card.Word.Inlines.Add(new Run(GameLearning.Display(word.Word[typed..])));
            }
            // The recall screen hides the word from screen readers too, otherwise the answer
            // leaks even though it is visually masked.
            AutomationProperties.SetName(card.Shell, recall ? "Recall the hidden word" : word.Word + (word.Brute ? ", large zombie" : ""));
        }
        // Drawing once here updates positions even when the per-frame hook is off.
        Render(null, EventArgs.Empty);
        SyncAnimation();
    }

    private void Render(object? sender, EventArgs e)
    {
        // Once the game is finished, time freezes at game.Elapsed so countdowns and bursts stop
        // moving.
        double now = game.Finished ? game.Elapsed : Math.Max(game.Elapsed, time());
        double w = Math.Max(260, ActualWidth);
        scene.Update(game, now);
        wave.Text = game.IsZombie ? $"WAVE {game.Wave:00}   •   {game.Cleared} DOWN" : game.Spec.Mode.ToUpperInvariant();
        defeated.Visibility = game.PlayerDefeated ? Visibility.Visible : Visibility.Collapsed;
        // Card columns depend on mode, scope and difficulty.
        int columns = game.Spec.Mode is "Memory Trail" ||
            game.Spec.Scope is "Sentences" or "Space / Enter / Tab" ? 1 :
            game.Spec.Difficulty == "Expert" ? 4 :
            game.Spec.Difficulty == "Standard" ? 3 : 2;
        var placed = new List<Rect>(); // final, non-overlapping label rectangles
        // Cards are placed in order of their label point's Y, smallest first, so earlier cards
        // claim space and later ones move around them.
        var ordered = game.Targets.OrderBy(t => scene.LabelPoint(t).Y).ToList();
        foreach (WordTarget t in ordered)
        {
            if (!cards.TryGetValue(t.Id, out var card)) continue;
            double left = Math.Max(0, t.Deadline - now);
            // The span is floored at 1 to avoid dividing by zero; born 10, deadline 16, now 13.6
            // gives 2.4 seconds left and a ratio of 0.4.
            double ratio = Math.Clamp(left / Math.Max(1, t.Deadline - t.Born), 0, 1);
            // With width 800 and 3 columns, 776/3-6 ≈ 252.7 is capped at 232; with width 500 the
            // result is about 152.7.
            double cardW = Math.Min(232, (w - 24) / columns - 6);
            card.Shell.Width = cardW;
            var mp = scene.LabelPoint(t);
            double x = Math.Clamp(mp.X - cardW / 2, 6, Math.Max(6, w - cardW - 6));
            // Odd Ids sit 16 pixels higher than even ones, which staggers neighbours.
            double y = Math.Clamp(mp.Y - 100 - (t.Id % 2) * 16, 35, Math.Max(35, ActualHeight - 148));
            double cardH = Math.Max(82, card.Shell.ActualHeight);
            // Candidates are tried in order: the natural spot, up to four rows above it, then one
            // card width to the left, then to the right.
            var candidates = new List<Point> { new(x, y) };
            for (int row = 1; row < 5; row++)
                candidates.Add(new Point(x, y - row * (cardH + 8)));
            candidates.Add(new Point(x - cardW - 10, y)); candidates.Add(new Point(x + cardW + 10, y));
            foreach (Point candidate in candidates)
            {
                Rect box = new(candidate.X, candidate.Y, cardW, cardH + 6);
                // If no candidate fits inside the margins without overlap, x and y keep the
                // natural spot, even if it overlaps.
                if (candidate.Y < 35 || candidate.X < 6 || box.Right > w - 6 || placed.Any(r => r.IntersectsWith(box))) continue;
                x = candidate.X; y = candidate.Y; break;
            }
            placed.Add(new Rect(x, y, cardW, cardH + 6));
            Canvas.SetLeft(card.Shell, x); Canvas.SetTop(card.Shell, y);
            card.Tether.X1 = x + cardW / 2;
            // The tether runs from the card's bottom centre (at least 73 pixels below its top) to
            // the scene point.
            card.Tether.Y1 = y + Math.Max(73, card.Shell.ActualHeight);
            card.Tether.X2 = mp.X;
            card.Tether.Y2 = mp.Y;
            card.Timer.Value = ratio;
            // The bar turns to ErrorBrush when less than 22% of the time remains.
            card.Timer.SetResourceReference(Control.ForegroundProperty, ratio < .22 ? "ErrorBrush" : "AccentBrush");
            string kind = game.IsZombie ? t.Brute ? "BRUTE" : "ZOMBIE" : game.Spec.Mode == "Balloon Pop" ? "BALLOON" :
                game.Spec.Mode == "Memory Trail" ? game.Revealing ? "REMEMBER" : "RECALL" : "METEOR";
            int chars = t.Id == game.SelectedId ? game.Prefix.Length : 0;
            card.Status.Text = $"{kind}   {left:F1}s   {chars}/{t.Word.Length}";
            card.Shell.Opacity = t.Id == game.Current?.Id ? 1 : .94;
        }
        foreach (var burst in bursts.ToList())
        {
            double age = now - burst.born;
            // burst.x is a width fraction; x 0.5 at width 800 gives a left of 330, clamped so the
            // text stays near the view.
            Canvas.SetLeft(burst.t, Math.Clamp(burst.x * w - 70, 6, Math.Max(6, w - 180)));
            Canvas.SetTop(burst.t, burst.y - (reduced ? 0 : age * 45));
            burst.t.Opacity = reduced ? 1 : Math.Clamp(1 - age / 1.1, 0, 1);
            // Iterating a copy lets expired bursts (older than 1.1 seconds) be removed during the
            // loop.
            if (age > 1.1) { canvas.Children.Remove(burst.t); bursts.Remove(burst); }
        }
    }

    /// <summary>
    /// Holds the controls of one target's card so Refresh and Render can update them in place.
    /// </summary>
    private sealed class TargetCard
    {
        public required Border Shell;
        public required TextBlock Word;
        public required TextBlock Status;
        public required ProgressBar Timer;
        public required Line Tether;
    }
}
