/*
 * Draws a fixed-height WPF canvas scene for one of five typing-game modes chosen by GameKind, and
 * moves its pieces as typing statistics arrive. The constructor calls Build once: Build adds a
 * shared ground band, then the mode's scenery, then the HUD text, the progress bar and its track.
 * Only the elements animated later are kept, in fields or in the stars and scenery lists. Each
 * Update call advances a running phase value and repositions elements for the mode, while
 * LayoutStatic runs on every resize to stretch the ground and track to the canvas width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VelreRa.Services;
public sealed class GameScene
{
    private readonly GameKind kind;
    /// <summary>
    /// stars holds what Update animates (road stripes, space stars or treasure markers); scenery
    /// holds only the ground and the progress track, which LayoutStatic resizes.
    /// </summary>
    private readonly List<FrameworkElement> stars = new(), scenery = new();
    /// <summary>
    /// Each mode sets only some of these, so the rest stay null and every use in Update is
    /// null-checked.
    /// </summary>
    private FrameworkElement? player, rival; private Rectangle? progressBar, shieldBar, bossHealth; private TextBlock? hud;
    /// <summary>
    /// Grows on every Update and is never reset; it drives the stripe scroll and the sine bobbing
    /// of the ship and sword.
    /// </summary>
    private double phase;
    public Canvas Canvas { get; }

    public GameScene(GameKind kind)
    {
        this.kind = kind;
        // Height 330 matches the lowest coordinates the scenes use, and clipping trims pieces
        // drawn past the width, such as the 1600-wide road or stars placed up to x 1499.
        Canvas = new Canvas { Height = 330, ClipToBounds = true, Background = new SolidColorBrush(Color.FromRgb(7, 13, 30)) };
        Build();
        Canvas.SizeChanged += (_, __) => LayoutStatic();
    }

    private static SolidColorBrush B(byte r, byte g, byte b) => new(Color.FromRgb(r, g, b));
    private void Add(UIElement e) => Canvas.Children.Add(e);
    private TextBlock Label(string text, double size, FontWeight weight) => new() { Text = text, FontSize = size, FontWeight = weight, Foreground = Brushes.White };

    private void Build()
    {
        var ground = new Rectangle { Height = 150, Fill = new LinearGradientBrush(Color.FromArgb(0, 108, 99, 255), Color.FromArgb(90, 33, 212, 167), 90) };
        Canvas.SetTop(ground, 180); Add(ground); scenery.Add(ground);
        // A GameKind outside these five cases gets only the ground, HUD and progress bar, and
        // player stays null, so Update then changes just the HUD and bar.
        switch (kind)
        {
            case GameKind.CarRace: BuildRoad(false); break;
            case GameKind.BikeRace: BuildRoad(true); break;
            case GameKind.SpaceMission: BuildSpace(); break;
            case GameKind.TreasureAdventure: BuildTreasure(); break;
            case GameKind.BossChallenge: BuildBoss(); break;
        }
        // The HUD is added after the mode scenery so that it draws above it at the same ZIndex.
        hud = Label("READY", 16, FontWeights.Bold); Canvas.SetLeft(hud, 18); Canvas.SetTop(hud, 14); Add(hud);
        progressBar = new Rectangle { Height = 8, RadiusX = 4, RadiusY = 4, Fill = B(33, 212, 167) };
        Canvas.SetLeft(progressBar, 18); Canvas.SetTop(progressBar, 48); Add(progressBar);
        var track = new Rectangle { Height = 8, RadiusX = 4, RadiusY = 4, Fill = B(38, 50, 82), Opacity = .7 };
        // The track stays on the default layer, over the scene built before it; a ZIndex of 1
        // keeps the progress bar that fills it drawn in front.
        Canvas.SetLeft(track, 18); Canvas.SetTop(track, 48); Canvas.SetZIndex(progressBar, 1); Add(track); scenery.Add(track);
    }

    private void LayoutStatic()
    {
        // The 300 floor keeps widths positive while ActualWidth is still 0, giving a track of 264
        // and a ground of 300.
        double w = Math.Max(300, Canvas.ActualWidth);
        // The track and ground are found by their exact positions (left 18, top 48 and top 180),
        // so moving them in Build stops them from being resized here.
        foreach (var track in scenery.OfType<Rectangle>().Where(x => Canvas.GetLeft(x) == 18 && Canvas.GetTop(x) == 48)) track.Width = w - 36;
        foreach (var x in scenery.OfType<Rectangle>().Where(x => Canvas.GetTop(x) == 180)) x.Width = w;
    }

    private void BuildRoad(bool bike)
    {
        // The road has no Top and is not in scenery, so LayoutStatic never resizes it; clipping
        // crops its fixed 1600 width.
        var road = new Rectangle { Fill = new LinearGradientBrush(B(12, 19, 48).Color, B(38, 17, 70).Color, 90), Height = 190 }; road.Width = 1600; Add(road);
        var sun = new Ellipse { Width = 90, Height = 90, Fill = B(255, 87, 150), Opacity = .85 }; Canvas.SetLeft(sun, 690); Canvas.SetTop(sun, 55); Add(sun);
        // The trapezoid spans x 540–860 at y 150 and widens to x 180–1220 at the canvas bottom,
        // giving the road its perspective.
        var lane = new Polygon { Fill = B(22, 27, 38), Points = new PointCollection { new(540, 150), new(860, 150), new(1220, 330), new(180, 330) } };
        Add(lane);
        // All ten stripes share x 695 and go into stars, so Update resets their tops on every
        // call.
        for (int i = 0; i < 10; i++) { var stripe = new Rectangle { Width = 12, Height = 58, Fill = Brushes.White, Opacity = .8, RenderTransformOrigin = new(.5, .5), RenderTransform = new SkewTransform(-15, 0) }; Canvas.SetLeft(stripe, 695); Canvas.SetTop(stripe, 155 + i * 35); Add(stripe); stars.Add(stripe); }
        // Sizes cycle through i % 3 and i % 4, six buildings sit from x 40 and six from x 920, and
        // top = 145 − height lines up every base at y 145.
        for (int i = 0; i < 12; i++) { var building = new Rectangle { Width = 35 + i % 3 * 18, Height = 40 + i % 4 * 22, Fill = B((byte)(28 + i * 5), (byte)(34 + i * 2), (byte)(70 + i * 4)), Opacity = .9 }; Canvas.SetLeft(building, i < 6 ? 40 + i * 70 : 920 + (i - 6) * 70); Canvas.SetTop(building, 145 - building.Height); Add(building); }
        player = bike ? MakeBike("YOU", B(33, 212, 167)) : MakeCar("YOU", B(33, 212, 167));
        rival = bike ? MakeBike("GHOST", B(108, 99, 255)) : MakeCar("GHOST", B(108, 99, 255));
        // The rival is added first so the player's vehicle draws over it where they overlap.
        Canvas.SetTop(player, 245); Canvas.SetTop(rival, 195); Add(rival); Add(player);
    }
    private FrameworkElement MakeCar(string tag, Brush brush)
    {
        // The wheels are pinned to the bottom corners with a −4 bottom margin, so they hang
        // slightly below the body rectangle; the tag is used only as the tooltip.
        var root = new Grid { Width = 115, Height = 58 };
        root.Children.Add(new Rectangle { Fill = brush, RadiusX = 14, RadiusY = 14, Margin = new Thickness(6, 18, 6, 4) });
        root.Children.Add(new Polygon { Fill = B(170, 235, 255), Points = new PointCollection { new(30, 18), new(45, 4), new(77, 4), new(92, 18) } });
        root.Children.Add(new Ellipse { Fill = B(9, 12, 20), Width = 22, Height = 22, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(15, 0, 0, -4) });
        root.Children.Add(new Ellipse { Fill = B(9, 12, 20), Width = 22, Height = 22, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 15, -4) });
        root.ToolTip = tag; return root;
    }
    private FrameworkElement MakeBike(string tag, Brush brush)
    {
        var root = new Grid { Width = 105, Height = 62 };
        root.Children.Add(new Ellipse { Stroke = B(8,10,16), StrokeThickness = 6, Width = 32, Height = 32, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom });
        root.Children.Add(new Ellipse { Stroke = B(8,10,16), StrokeThickness = 6, Width = 32, Height = 32, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom });
        // Polygon closes its outline back to the first point, so these six points draw the frame
        // as one stroked loop between the wheels.
        root.Children.Add(new Polygon { Stroke = brush, StrokeThickness = 7, Points = new PointCollection { new(18,43),new(48,18),new(66,43),new(36,43),new(58,18),new(86,43) } });
        root.Children.Add(new Ellipse { Fill = brush, Width = 18, Height = 18, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top });
        root.ToolTip = tag; return root;
    }

    private void BuildSpace()
    {
        Canvas.Background = new LinearGradientBrush(B(3, 6, 22).Color, B(17, 8, 48).Color, 90);
        // The fixed seed gives the same star field every time a space scene is built.
        var rnd = new Random(12);
        // Width and height are drawn separately, so some stars are small ovals; positions span x
        // 0–1499 and y 0–329.
        for (int i = 0; i < 70; i++) { var star = new Ellipse { Width = rnd.Next(2,6), Height = rnd.Next(2,6), Fill = Brushes.White, Opacity = rnd.NextDouble() * .7 + .3 }; Canvas.SetLeft(star, rnd.Next(0,1500)); Canvas.SetTop(star, rnd.Next(0,330)); Add(star); stars.Add(star); }
        for (int i = 0; i < 5; i++) { var planet = new Ellipse { Width = 40 + i * 12, Height = 40 + i * 12, Fill = i % 2 == 0 ? B(108, 99, 255) : B(255, 87, 150), Opacity = .65 }; Canvas.SetLeft(planet, 230 + i * 240); Canvas.SetTop(planet, 70 + i % 2 * 120); Add(planet); }
        player = MakeShip(); Canvas.SetTop(player, 220); Add(player);
        // The shield starts at its full 180 width, which Update scales by accuracy and errors.
        shieldBar = new Rectangle { Height = 10, Width = 180, Fill = B(33, 212, 167), RadiusX = 5, RadiusY = 5 };
        Canvas.SetLeft(shieldBar, 18); Canvas.SetTop(shieldBar, 72); Add(shieldBar);
    }
    private FrameworkElement MakeShip()
    {
        var ship = new Grid { Width = 95, Height = 55 };
        ship.Children.Add(new Polygon { Fill = B(33, 212, 167), Points = new PointCollection { new(95, 27), new(25, 4), new(35, 25), new(0, 27), new(35, 31), new(25, 51) } });
        ship.Children.Add(new Ellipse { Fill = B(170, 235, 255), Width = 26, Height = 18, Margin = new Thickness(28, 0, 0, 0) });
        return ship;
    }

    private void BuildTreasure()
    {
        Canvas.Background = new LinearGradientBrush(B(8, 44, 63).Color, B(5, 19, 38).Color, 90);
        for (int i = 0; i < 6; i++)
        {
            // Odd-numbered islands sit 55 px higher (top 150 instead of 205), and each chest is
            // inset 23 px and raised 7 px on its island.
            var isle = new Ellipse { Width = 150, Height = 55, Fill = B(45, 125, 88) }; Canvas.SetLeft(isle, 100 + i * 220); Canvas.SetTop(isle, 205 - i % 2 * 55); Add(isle);
            var chest = new Ellipse { Width = 105, Height = 25, Fill = B(222, 190, 112) }; Canvas.SetLeft(chest, 123 + i * 220); Canvas.SetTop(chest, 198 - i % 2 * 55); Add(chest);
        }
        // Five markers are added in left-to-right order, and Update relies on that order to dim
        // them one by one.
        for (int i = 0; i < 5; i++) { var star = Label("✦", 32, FontWeights.Bold); star.Foreground = B(255, 210, 73); Canvas.SetLeft(star, 310 + i * 220); Canvas.SetTop(star, 175 - i % 2 * 55); Add(star); stars.Add(star); }
        player = Label("🧭", 46, FontWeights.Bold); Canvas.SetTop(player, 220); Add(player);
    }
    private void BuildBoss()
    {
        Canvas.Background = new LinearGradientBrush(B(32, 7, 32).Color, B(8, 10, 28).Color, 90);
        var glow = new Ellipse { Width = 180, Height = 180, Fill = new RadialGradientBrush(B(255, 70, 120).Color, Color.FromArgb(0, 255, 70, 120)), Opacity = .8 };
        Canvas.SetLeft(glow, 950); Canvas.SetTop(glow, 70); Add(glow);
        var boss = Label("👾", 110, FontWeights.Bold); Canvas.SetLeft(boss, 980); Canvas.SetTop(boss, 85); Add(boss);
        player = Label("⚔", 68, FontWeights.Bold); Canvas.SetTop(player, 220); Add(player);
        // The health bar starts at its full 260 width and shrinks as progress rises.
        bossHealth = new Rectangle { Width = 260, Height = 14, Fill = B(255, 70, 120), RadiusX = 7, RadiusY = 7 };
        Canvas.SetLeft(bossHealth, 880); Canvas.SetTop(bossHealth, 44); Add(bossHealth);
        var text = Label("BOSS HP", 12, FontWeights.Bold); Canvas.SetLeft(text, 880); Canvas.SetTop(text, 20); Add(text);
    }

    public void Update(double progress, double accuracy, double wpm, int errors, double seconds)
    {
        // Phase grows by .15 plus wpm / 80, capped so the added term stops rising at 120 WPM; at
        // 40 WPM each call adds .65.
        progress = Math.Clamp(progress, 0, 1); phase += .15 + Math.Min(1.5, wpm / 80.0);
        // The floor here is 500, so before layout the bar spans up to 464 px and movers travel up
        // to 350 px.
        double w = Math.Max(500, Canvas.ActualWidth);
        if (progressBar != null) progressBar.Width = (w - 36) * progress;
        if (hud != null) hud.Text = $"{progress * 100:F0}%  •  {wpm:F0} WPM  •  {accuracy:F1}% ACC  •  {errors} ERR";
        {
            switch (kind)
            {
                case GameKind.CarRace:
                case GameKind.BikeRace:
                    double travel = w - 150;
                    if (player != null) Canvas.SetLeft(player, 25 + travel * progress);
                    if (rival != null)
                    {
                        // The rival ignores typing and crosses in 95 seconds: at 47.5 s it is
                        // halfway, at 95 s or later it stays at the end.
                        Canvas.SetLeft(rival, 25 + travel * Math.Clamp(seconds / 95, 0, 1));
                    }
                    int i = 0;
                    foreach (var s in stars.OfType<Rectangle>())
                    {
                        // Each stripe starts 35 px below the last and scrolls 18 px per phase
                        // unit, wrapping every 210 px; stripe 2 at phase 10 gives (70 + 180) % 210
                        // = 40, so top 195.
                        Canvas.SetTop(s, 155 + ((i * 35 + phase * 18) % 210)); i++;
                    }
                    break;
                case GameKind.SpaceMission:
                    if (player != null) { Canvas.SetLeft(player, 25 + (w - 150) * progress); Canvas.SetTop(player, 220 + Math.Sin(phase) * 18); }
                    foreach (var star in stars.OfType<Ellipse>())
                    {
                        // Stars drift left by .8 + wpm / 55 per call (1.8 px at 55 WPM) and jump
                        // back to w + 10 once past −5.
                        double x = Canvas.GetLeft(star) - (.8 + wpm / 55);
                        if (x < -5) x = w + 10;
                        Canvas.SetLeft(star, x);
                    }
                    // Each error takes 0.3 percentage points off accuracy: 95% with 10 errors
                    // gives .92, so 165.6 px.
                    if (shieldBar != null) shieldBar.Width = 180 * Math.Clamp(accuracy / 100 - errors * .003, 0, 1);
                    break;
                case GameKind.TreasureAdventure:
                    // The compass makes three full up-and-down arcs of 45 px over the run, since
                    // the sine argument reaches 6π at full progress.
                    if (player != null) { Canvas.SetLeft(player, 35 + (w - 120) * progress); Canvas.SetTop(player, 215 - Math.Sin(progress * Math.PI * 6) * 45); }
                    int t = 0;
                    // Marker t dims once progress passes (t + 1) / 6; at progress .4 the first two
                    // (thresholds .167 and .333) are faded.
                    foreach (var star in stars.OfType<TextBlock>()) { star.Opacity = progress > (t + 1) / 6.0 ? .25 : 1; t++; }
                    break;
                case GameKind.BossChallenge:
                    // The sword covers only 70% of w − 300, so at w 800 and full progress it stops
                    // at x 385, short of the boss at 980.
                    if (player != null) { Canvas.SetLeft(player, 35 + (w - 300) * progress * .7); Canvas.SetTop(player, 218 + Math.Sin(phase) * 8); }
                    if (bossHealth != null) bossHealth.Width = 260 * (1 - progress);
                    break;
            }
        }
    }
}
