/*
 * Draws both hands on a fixed-size canvas and coaches one key press at a time: it highlights the
 * finger to use, draws a dashed arrow from that fingertip toward the key, and can loop a
 * travel-and-return animation. SetTarget, SetPhysicalTarget and SetDemoTarget all end in SetHint.
 * SetHint calls Stop to clear the previous state, picks the finger, and gets the reach offset from
 * key positions (Reach and Position over KeyboardCatalog rows). It then marks modifier fingers
 * through Modifier and rewrites the headings and instruction in English or Urdu. The Current*
 * properties and TravelOffset expose the latest hint, and the looping animations stay until the
 * next SetHint or until the canvas unloads, since both call Stop.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace VelreRa.Services;

/// <summary>
/// Each instance owns its Canvas and every shape on it; because these are WPF elements, calls
/// belong on the thread that created the instance.
/// </summary>
public sealed class HandCoach
{
    /// <summary>
    /// Keyed by names such as "Left pinky". SetHint looks up the hinted finger here, and a name
    /// that is missing from this table leaves no finger highlighted and hides the reach arrow.
    /// </summary>
    private readonly Dictionary<string, Finger> fingers = new();
    /// <summary>
    /// Cleared at the start of every SetHint and filled in a fixed order: shift, AltGr, ctrl, alt,
    /// win.
    /// </summary>
    private readonly List<string> modifierKeys = new();
    private readonly TextBlock leftHeading, rightHeading, instruction, reachLabel;
    private readonly System.Windows.Shapes.Path reachPath;
    private readonly Polygon arrowHead;
    private readonly Ellipse target;
    /// <summary>
    /// When true, highlights and reach arrows are still drawn, but no animation is ever started.
    /// </summary>
    private readonly bool reduced;

    /// <summary>
    /// Face carries the resting tilt and the highlight, while Travel sits on the outer wrapper, so
    /// animated travel moves along plain canvas axes whatever the tilt. Tip is the fingertip in
    /// canvas coordinates and Home is the finger's home key id.
    /// </summary>
    private sealed record Finger(Grid Shape, Border Face, TextBlock Label, TranslateTransform Travel, Point Tip, string Home);
    public Canvas Canvas { get; }
    public string? CurrentTargetKeyId { get; private set; }
    public string? CurrentFinger { get; private set; }
    public string? CurrentDirection { get; private set; }
    public string? CurrentModifierKeyId { get; private set; }
    public string? CurrentModifierFinger { get; private set; }
    public IReadOnlyList<string> ModifierKeyIds => modifierKeys.AsReadOnly();
    /// <summary>
    /// Canvas-pixel offset from the finger's home key to the target, as produced by Reach; a zero
    /// vector means the target is the home key.
    /// </summary>
    public Vector TravelOffset { get; private set; }
    /// <summary>
    /// True while any finger's translate transform or face has a running animation.
    /// </summary>
    public bool IsAnimating => fingers.Values.Any(f => f.Travel.HasAnimatedProperties || f.Face.HasAnimatedProperties);

    /// <summary>
    /// Lays out both hands on a 600 × 330 canvas, the right hand mirroring the left. Every host
    /// scales it with a Viewbox, so the canvas needs a fixed size. With reduced motion the reach is
    /// drawn but never animated.
    /// </summary>
    public HandCoach(bool reduced)
    {
        this.reduced = reduced;
        Canvas = new() { Width = 600, Height = 330 };
        // The second palm mirrors this one about x = 300, for example 28 ↔ 572 and 246 ↔ 354.
        Palm("M 28,150 L 246,150 Q 270,180 250,230 Q 215,275 140,275 Q 50,270 30,215 Z");
        Palm("M 572,150 L 354,150 Q 330,180 350,230 Q 385,275 460,275 Q 550,270 570,215 Z");
        // Arguments are name, home key id, left, top, height and tilt in degrees. Right-hand
        // fingers mirror left ones: the left pinky spans 30–82, so its twin starts at 600 − 82 =
        // 518, and its tilt is negated.
        AddFinger("Left pinky", "A", 30, 70, 80, -8);
        AddFinger("Left ring", "S", 84, 48, 100, -4);
        AddFinger("Left middle", "D", 138, 38, 110);
        AddFinger("Left index", "F", 192, 50, 100, 4);
        AddFinger("Left thumb", "Space", 244, 150, 64, 38);
        AddFinger("Right thumb", "Space", 304, 150, 64, -38);
        AddFinger("Right index", "J", 356, 50, 100, -4);
        AddFinger("Right middle", "K", 410, 38, 110);
        AddFinger("Right ring", "L", 464, 48, 100, 4);
        AddFinger("Right pinky", "Oem1", 518, 70, 80, 8);
        // The reach overlays are added after the fingers, and Canvas draws later children on top,
        // so the arrow and target ring stay visible over the finger shapes.
        reachPath = new() { StrokeThickness = 3, StrokeDashArray = [2, 1], IsHitTestVisible = false, Visibility = Visibility.Hidden };
        reachPath.SetResourceReference(Shape.StrokeProperty, "AccentBrush");
        arrowHead = new() { IsHitTestVisible = false, Visibility = Visibility.Hidden };
        arrowHead.SetResourceReference(Shape.FillProperty, "AccentBrush");
        target = new() { Width = 12, Height = 12, StrokeThickness = 2, IsHitTestVisible = false, Visibility = Visibility.Hidden };
        target.SetResourceReference(Shape.StrokeProperty, "Accent2Brush");
        Canvas.Children.Add(reachPath); Canvas.Children.Add(arrowHead); Canvas.Children.Add(target);
        Add(leftHeading = Label("LEFT HAND  ·  A  S  D  F", 14), 30, 8);
        Add(rightHeading = Label("RIGHT HAND  ·  J  K  L  ;", 14), 356, 8);
        Add(instruction = Label("", 15), 30, 282);
        Add(reachLabel = Label("", 12), 30, 306);
        // The animations repeat forever, so they are removed when the canvas leaves the visual
        // tree.
        Canvas.Unloaded += OnUnloaded;
    }

    private static TextBlock Label(string text, double size)
    {
        TextBlock label = new() { Text = text, FontSize = size, FontWeight = FontWeights.Bold, FontFamily = new("Segoe UI, Nirmala UI") };
        label.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
        return label;
    }

    private void Add(UIElement child, double x, double y)
    {
        Canvas.Children.Add(child);
        Canvas.SetLeft(child, x);
        Canvas.SetTop(child, y);
    }

    private void Palm(string geometry)
    {
        System.Windows.Shapes.Path path = new()
        {
            Data = Geometry.Parse(geometry),
            StrokeThickness = 2,
            IsHitTestVisible = false
        };
        path.SetResourceReference(Shape.FillProperty, "Panel2Brush");
        path.SetResourceReference(Shape.StrokeProperty, "LineBrush");
        Canvas.Children.Add(path);
    }

    private void AddFinger(string name, string home, double x, double y, double height, double angle = 0)
    {
        // The home key is shown as its cap: Oem1 as ";" and Space as "SPACE" in a smaller font so
        // it fits the shorter thumb.
        TextBlock label = Label(home == "Oem1" ? ";" : home == "Space" ? "SPACE" : home, home == "Space" ? 11 : 21);
        label.HorizontalAlignment = HorizontalAlignment.Center;
        label.VerticalAlignment = VerticalAlignment.Top;
        label.Margin = new(0, 8, 0, 0);
        Grid shape = new();
        Border knuckle = new()
        {
            Width = 30,
            Height = home == "Space" ? 29 : 36,
            CornerRadius = new(11),
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new(0, 5, 0, 0),
            Opacity = 0.26
        };
        knuckle.SetResourceReference(Border.BackgroundProperty, "AccentBrush");
        shape.Children.Add(knuckle);
        shape.Children.Add(label);
        // Two crease lines at 57% and 79% of the finger height; a finger 100 high gets them 57 and
        // 79 pixels from its top.
        foreach (double fraction in new[] { 0.57, 0.79 })
        {
            Border joint = new()
            {
                Width = 27,
                Height = 1,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new(0, height * fraction, 0, 0),
                Opacity = 0.45
            };
            joint.SetResourceReference(Border.BackgroundProperty, "LineBrush");
            shape.Children.Add(joint);
        }
        Border face = new()
        {
            Width = 52,
            Height = height,
            CornerRadius = new(24, 24, 10, 10),
            BorderThickness = new(2),
            Child = shape,
            Opacity = 0.74
        };
        face.SetResourceReference(Border.BackgroundProperty, "Panel2Brush");
        face.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        // Only the face is rotated, about a point 90% of the way down, so the base stays put while
        // the tip tilts. The wrapper's translate transform is untouched, so travel offsets are not
        // bent by the tilt.
        if (angle != 0)
        {
            face.RenderTransform = new RotateTransform(angle);
            face.RenderTransformOrigin = new(0.5, 0.9);
        }
        TranslateTransform travel = new();
        Grid wrapper = new() { Width = 52, Height = height, RenderTransform = travel, IsHitTestVisible = false };
        wrapper.Children.Add(face);
        Add(wrapper, x, y);
        // Gives screen readers a name such as "Left pinky: home A", spelling Oem1 as "semicolon".
        AutomationProperties.SetName(wrapper, name + ": home " + (home == "Oem1" ? "semicolon" : home));

        // The target point is measured to the fingertip after the resting rotation is applied,
        // not the unrotated bottom-centre of the Grid.
        Point tip = new(26, 12);
        // The tip sits 26 px in (half the 52 px width) and 12 px down, and it is rotated about the
        // same pivot as the face. An untilted finger at (138, 38) therefore has its tip at (164,
        // 50).
        if (angle != 0) tip = new RotateTransform(angle, 26, height * 0.9).Transform(tip);
        fingers[name] = new(
            wrapper, face, label, travel, new(x + tip.X, y + tip.Y), home);
    }

    /// <summary>
    /// Resolves a character through the catalog's hint for the chosen language and shows the
    /// character's visible form as the label.
    /// </summary>
    public void SetTarget(char c, string language = "English")
    {
        SetHint(KeyboardCatalog.Hint(c, language), KeyboardCatalog.Visible(c.ToString()), language);
    }
    public void SetPhysicalTarget(string key) { SetDemoTarget(key); }
    /// <summary>
    /// Accepts ids with modifier prefixes, such as "Ctrl+Shift+K": the last part is the key and all
    /// earlier parts are modifier words. The shift and altGr arguments are ORed with any words
    /// found, so a flag passed in stays set.
    /// </summary>
    public void SetDemoTarget(string keyId, string language = "English", bool shift = false, bool altGr = false, bool numeric = false)
    {
        string[] parts = keyId.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // An empty keyId leaves no parts, so the lookup runs on an empty string.
        string id = PhysicalKey(parts.LastOrDefault() ?? "");
        KeyInfo? key = KeyboardCatalog.Rows.SelectMany(r => r).FirstOrDefault(k => k.Id == id);
        string[] words = parts.Take(Math.Max(0, parts.Length - 1)).Select(x => x.ToLowerInvariant()).ToArray();
        shift |= words.Any(x => x is "shift" or "leftshift" or "rightshift");
        altGr |= words.Any(x => x is "altgr" or "rightalt");
        bool ctrl = words.Any(x => x is "ctrl" or "control" or "leftctrl" or "rightctrl");
        bool alt = words.Any(x => x is "alt" or "leftalt");
        bool win = words.Any(x => x is "win" or "windows" or "lwin" or "rwin");
        // Falls back to the raw id when the key is not in the catalog. In Urdu, a translated
        // character takes precedence; otherwise, with shift held, the key's shifted legend is used
        // if it has one.
        string label = key?.Normal ?? id;
        string? urdu = language == "Urdu" ? KeyboardCatalog.Translate(id, shift, altGr, false) : null;
        if (urdu != null) label = KeyboardCatalog.Visible(urdu);
        else if (shift && !string.IsNullOrEmpty(key?.Shift)) label = key.Shift;
        // A key missing from the catalog gets a finger text that names no finger on the canvas.
        // The instruction then shows that text, and no finger or arrow is drawn.
        SetHint(new(id, key?.Finger ?? "Use the selected OS layout", shift, altGr), label, language, ctrl, alt, win, numeric);
    }
    private static string PhysicalKey(string value)
    {
        // Maps common spoken key names to catalog ids, for example "enter" → "Return" and
        // "pagedown" → "Next".
        string id = value.ToLowerInvariant() switch
        {
            "enter" => "Return", "backspace" => "Back", "caps lock" or "capslock" => "Capital", "pageup" => "Prior", "pagedown" => "Next",
            "esc" => "Escape", "prtsc" or "printscreen" => "Snapshot", "scrolllock" => "Scroll", "control" or "ctrl" => "LeftCtrl",
            "shift" => "LeftShift", "alt" => "LeftAlt", "altgr" => "RightAlt", "win" or "windows" => "LWin",
            _ => value
        };
        // Matches ignoring case and returns the catalog's own spelling of the id. An unmatched
        // name comes back as the alias result or unchanged.
        return KeyboardCatalog.Rows.SelectMany(row => row).FirstOrDefault(key => key.Id.Equals(id, StringComparison.OrdinalIgnoreCase))?.Id ?? id;
    }

    private void SetHint(KeyHint hint, string label, string language, bool ctrl = false, bool alt = false, bool win = false, bool numeric = false)
    {
        // Stop runs first so every finger is back at rest before new highlights and animations are
        // applied.
        Stop();
        modifierKeys.Clear();
        // Empty rather than null so Modifier can use Length == 0 to record only the first modifier
        // as the current one.
        CurrentModifierFinger = CurrentModifierKeyId = "";
        bool urdu = language == "Urdu";
        // Numeric layout is turned on by the language, by any NumPad key, or by a keypad operator
        // key.
        numeric |= language == "Numeric" || hint.Id.StartsWith("NumPad", StringComparison.Ordinal) || hint.Id is "Decimal" or "Add" or "Subtract" or "Multiply" or "Divide" or "NumLock";
        CurrentTargetKeyId = hint.Id;
        // The Alt keys go to the thumb on their own side, Divide and Multiply go to fixed
        // right-hand fingers, and a generic "Thumb" means the right thumb.
        CurrentFinger = hint.Id switch
        {
            "RightAlt" => "Right thumb",
            "LeftAlt" => "Left thumb",
            "Divide" => "Right middle",
            "Multiply" => "Right ring",
            _ => hint.Finger == "Thumb" ? "Right thumb" : hint.Finger
        };
        leftHeading.Text = urdu ? "بایاں ہاتھ  ·  A  S  D  F" : "LEFT HAND  ·  A  S  D  F";
        rightHeading.Text = numeric ? urdu ? "نمبر پیڈ  ·  4  5  6  +" : "NUMPAD  ·  4  5  6  +" : urdu ? "دایاں ہاتھ  ·  J  K  L  ;" : "RIGHT HAND  ·  J  K  L  ;";
        // Resets every finger to the idle look. In numeric mode the left hand is dimmed to 0.35,
        // and the right-hand caps show the keypad home row, with the thumb falling through to "0".
        foreach ((string name, Finger finger) in fingers)
        {
            finger.Face.Opacity = numeric && name.StartsWith("Left", StringComparison.Ordinal) ? 0.35 : 0.74;
            finger.Face.SetResourceReference(Border.BackgroundProperty, "Panel2Brush");
            finger.Face.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            finger.Label.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            finger.Label.Text = numeric && name.StartsWith("Right", StringComparison.Ordinal)
                ? name switch { "Right index" => "4", "Right middle" => "5", "Right ring" => "6", "Right pinky" => "+", _ => "0" }
                : finger.Home == "Oem1" ? ";" : finger.Home == "Space" ? "SPACE" : finger.Home;
        }
        TravelOffset = Reach(hint.Id, CurrentFinger, numeric);
        CurrentDirection = Direction(TravelOffset);
        // Shift, Ctrl and Win are always taken by the hand opposite the target: a left-hand target
        // uses RightShift or RightCtrl with the right pinky, and Win with the right thumb. AltGr
        // always uses the right thumb and Alt always the left thumb.
        if (hint.Shift) Modifier(CurrentFinger.StartsWith("Left", StringComparison.Ordinal) ? "RightShift" : "LeftShift", CurrentFinger.StartsWith("Left", StringComparison.Ordinal) ? "Right pinky" : "Left pinky");
        if (hint.AltGr) Modifier("RightAlt", "Right thumb");
        if (ctrl) Modifier(CurrentFinger.StartsWith("Left", StringComparison.Ordinal) ? "RightCtrl" : "LeftCtrl", CurrentFinger.StartsWith("Left", StringComparison.Ordinal) ? "Right pinky" : "Left pinky");
        if (alt) Modifier("LeftAlt", "Left thumb");
        if (win) Modifier(CurrentFinger.StartsWith("Left", StringComparison.Ordinal) ? "RWin" : "LWin", CurrentFinger.StartsWith("Left", StringComparison.Ordinal) ? "Right thumb" : "Left thumb");
        // The active finger is highlighted after the modifiers. If it is also a modifier finger,
        // its accent and animation replace the modifier ones.
        if (fingers.TryGetValue(CurrentFinger, out Finger? active))
        {
            Highlight(active, "AccentBrush");
            DrawReach(active.Tip, TravelOffset);
            // For a home key the offset is near zero, so the finger does a 6 px downward press
            // instead of standing still.
            if (!reduced) Animate(active, TravelOffset.Length < .1 ? new(0, 6) : TravelOffset);
        }
        else reachPath.Visibility = arrowHead.Visibility = target.Visibility = Visibility.Hidden;
        string region = urdu ? UrduFinger(CurrentFinger) : CurrentFinger;
        // Direction never returns null, so the null-forgiving operator only silences the nullable
        // warning.
        string direction = urdu ? UrduDirection(CurrentDirection) : CurrentDirection!;
        string keycap = string.IsNullOrEmpty(hint.Id) ? "" : " [" + FriendlyKey(hint.Id) + "]";
        string modifiers = modifierKeys.Count == 0 ? "" : "  +  " + string.Join(" + ", modifierKeys.Select(FriendlyKey));
        // Produces the label, the bracketed keycap, an arrow and the finger, then any held keys. A
        // shifted Oem1 target reads "… [;]  →  Right pinky  +  Left Shift".
        instruction.Text = label + keycap + "  →  " + region + modifiers;
        reachLabel.Text = CurrentDirection == "home"
            ? urdu ? "اپنی جگہ پر دبائیں، پھر انگلی آرام سے واپس رکھیں" : "HOME KEY  ·  press and release; keep the other fingers resting at home"
            : urdu ? direction + " جائیں، پھر اپنی بنیادی جگہ پر واپس آئیں" : direction.ToUpperInvariant() + " REACH  →  RETURN HOME  ·  keep the other fingers on their home keys";
        instruction.FlowDirection = reachLabel.FlowDirection = urdu ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        // The accessible name always uses raw ids and English finger names, whatever the display
        // language.
        AutomationProperties.SetName(Canvas, $"Target {hint.Id}; {CurrentFinger}; {CurrentDirection}; return home" + (modifierKeys.Count == 0 ? "" : "; hold " + string.Join(" and ", modifierKeys)));
        AutomationProperties.SetHelpText(Canvas, reduced ? "Reduced motion: static finger highlight and reach arrow." : "Finger travels to the target and returns home every 1.6 seconds.");
    }

    /// <summary>
    /// Records a held key and the finger that holds it. That finger gets the secondary accent and a
    /// small 5 px press loop, which the reduced option suppresses.
    /// </summary>
    private void Modifier(string key, string name)
    {
        modifierKeys.Add(key);
        if (CurrentModifierKeyId.Length == 0) { CurrentModifierKeyId = key; CurrentModifierFinger = name; }
        if (fingers.TryGetValue(name, out Finger? finger))
        {
            Highlight(finger, "Accent2Brush");
            if (!reduced) Animate(finger, new(0, 5));
        }
    }

    /// <summary>
    /// Full opacity also overrides the 0.35 dimming applied to the left hand in numeric mode.
    /// </summary>
    private static void Highlight(Finger finger, string brush)
    {
        finger.Face.Opacity = 1;
        finger.Face.SetResourceReference(Border.BackgroundProperty, brush);
        finger.Face.SetResourceReference(Border.BorderBrushProperty, "TextBrush");
        finger.Label.SetResourceReference(TextBlock.ForegroundProperty, "OnAccentBrush");
    }

    private void DrawReach(Point start, Vector offset)
    {
        // A zero offset has no direction to normalize, so home keys get a short 10 px downward
        // stub.
        Vector computed = offset.Length < .1 ? new(0, 10) : offset;
        Point end = start + computed;
        PathFigure line = new() { StartPoint = start, IsClosed = false, IsFilled = false };
        line.Segments.Add(new LineSegment(end, true));
        reachPath.Data = new PathGeometry([line]);
        Vector unit = computed;
        unit.Normalize();
        // The perpendicular of the unit direction gives the arrowhead a triangle whose base is 11
        // px behind the tip and 5 px to each side. The 12 px target ring is centred on the end
        // point by the −6 shifts.
        Vector side = new(-unit.Y, unit.X);
        arrowHead.Points = new() { end, end - unit * 11 + side * 5, end - unit * 11 - side * 5 };
        Canvas.SetLeft(target, end.X - 6);
        Canvas.SetTop(target, end.Y - 6);
        reachPath.Visibility = arrowHead.Visibility = target.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// X and Y use identical timelines, so the finger moves in a straight line to the offset and
    /// back.
    /// </summary>
    private void Animate(Finger finger, Vector offset)
    {
        finger.Travel.BeginAnimation(TranslateTransform.XProperty, Motion(offset.X));
        finger.Travel.BeginAnimation(TranslateTransform.YProperty, Motion(offset.Y));
    }

    /// <summary>
    /// Each 1.6 s cycle rests at 0 until 200 ms, eases out to the destination by 700 ms, holds
    /// until 1000 ms, eases back to 0 by 1550 ms, and rests until the cycle repeats.
    /// </summary>
    private static DoubleAnimationUsingKeyFrames Motion(double destination)
    {
        DoubleAnimationUsingKeyFrames animation = new()
        {
            Duration = TimeSpan.FromMilliseconds(1600),
            RepeatBehavior = RepeatBehavior.Forever,
            FillBehavior = FillBehavior.Stop
        };
        animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        animation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200))));
        animation.KeyFrames.Add(new SplineDoubleKeyFrame(destination, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(700)), new(.25, .1, .25, 1)));
        animation.KeyFrames.Add(new LinearDoubleKeyFrame(destination, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1000))));
        animation.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1550)), new(.25, .1, .25, 1)));
        animation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1600))));
        return animation;
    }

    /// <summary>
    /// BeginAnimation with null removes the running animation. Only after that are the base X and Y
    /// set back to 0, which puts every finger at its drawn home spot.
    /// </summary>
    public void Stop()
    {
        foreach (Finger finger in fingers.Values)
        {
            finger.Travel.BeginAnimation(TranslateTransform.XProperty, null);
            finger.Travel.BeginAnimation(TranslateTransform.YProperty, null);
            finger.Face.BeginAnimation(Border.OpacityProperty, null);
            finger.Travel.X = finger.Travel.Y = 0;
        }
    }

    /// <summary>
    /// The home key depends on the finger, and numeric mode uses the keypad home row. Any other
    /// finger falls back to Space, or to A in numeric mode. The difference between target and home,
    /// in key units, is scaled to pixels and clamped. For the right middle finger, NumPad8 at (20,
    /// 2) minus NumPad5 at (20, 3) gives (0, −1), which becomes (0, −26), an "up" reach.
    /// </summary>
    private static Vector Reach(string id, string finger, bool numeric)
    {
        string home = numeric ? finger switch { "Right index" => "NumPad4", "Right middle" => "NumPad5", "Right ring" => "NumPad6", "Right pinky" => "Add", "Right thumb" => "NumPad0", _ => "A" }
            : finger switch { "Left pinky" => "A", "Left ring" => "S", "Left middle" => "D", "Left index" => "F", "Right index" => "J", "Right middle" => "K", "Right ring" => "L", "Right pinky" => "Oem1", _ => "Space" };
        if (id == home) return new(0, 0);
        Point? from = Position(id, numeric), to = Position(home, numeric);
        // If either key has no known position, the zero vector makes the result read as a home
        // press.
        if (from == null || to == null) return new();
        Vector delta = from.Value - to.Value;
        // Horizontal gaps under 0.45 key units count as straight up or down. Otherwise x is scaled
        // by 25 and capped at ±62 px, while y is scaled by 26 and capped between −45 and 42 px.
        double x = Math.Abs(delta.X) < .45 ? 0 : Math.Clamp(delta.X * 25, -62, 62), y = Math.Clamp(delta.Y * 26, -45, 42);
        return new(x, y);
    }

    /// <summary>
    /// Navigation keys have fixed spots and are checked in every mode. Keypad spots apply only in
    /// numeric mode, which is why "Return" there means the keypad Enter at (22, 4.5). Everything
    /// else comes from the catalog rows.
    /// </summary>
    private static Point? Position(string id, bool numeric)
    {
        Point? navigation = id switch
        {
            "Insert" => new(15.5, 2), "Home" => new(16.5, 2), "Prior" => new(17.5, 2),
            "Delete" => new(15.5, 3), "End" => new(16.5, 3), "Next" => new(17.5, 3),
            "Up" => new(16.5, 4), "Left" => new(15.5, 5), "Down" => new(16.5, 5), "Right" => new(17.5, 5),
            _ => null
        };
        if (navigation != null) return navigation;
        if (numeric)
        {
            Point? keypad = id switch
            {
                "NumLock" => new Point(19, 1), "Divide" => new(20, 1), "Multiply" => new(21, 1), "Subtract" => new(22, 1),
                "NumPad7" => new(19, 2), "NumPad8" => new(20, 2), "NumPad9" => new(21, 2), "Add" => new(22, 2.5),
                "NumPad4" => new(19, 3), "NumPad5" => new(20, 3), "NumPad6" => new(21, 3),
                "NumPad1" => new(19, 4), "NumPad2" => new(20, 4), "NumPad3" => new(21, 4), "Return" => new(22, 4.5),
                "NumPad0" => new(19.5, 5), "Decimal" => new(21, 5),
                _ => null
            };
            if (keypad != null) return keypad;
        }
        // Walks each row, adding up key widths, so x is the key's centre and y is its row index. A
        // key after a 1.5-unit key with Units 1 sits at x = 2.0.
        for (int row = 0; row < KeyboardCatalog.Rows.Count; row++) { double x = 0; foreach (KeyInfo key in KeyboardCatalog.Rows[row]) { if (key.Id == id) return new(x + key.Units / 2, row); x += key.Units; } }
        return null;
    }

    private static string Direction(Vector offset)
    {
        // Each axis needs more than 1 px to count, so (−25, −26) reads "up-left" and (0, 26) reads
        // "down".
        if (offset.Length < .1) return "home";
        string vertical = offset.Y < -1 ? "up" : offset.Y > 1 ? "down" : "";
        string horizontal = offset.X < -1 ? "left" : offset.X > 1 ? "right" : "";
        return vertical.Length == 0 ? horizontal : horizontal.Length == 0 ? vertical : vertical + "-" + horizontal;
    }

    /// <summary>
    /// Turns catalog ids into the labels printed on keycaps; ids without an entry are shown as they
    /// are.
    /// </summary>
    private static string FriendlyKey(string id) => id switch
    {
        "Oem1" => ";", "Oem5" => "\\", "Oem3" => "`", "LeftShift" => "Left Shift", "RightShift" => "Right Shift",
        "RightCtrl" => "Right Ctrl", "OemOpenBrackets" => "[", "OemQuotes" => "'", "OemCloseBrackets" => "]",
        "OemPeriod" => ".", "LeftCtrl" => "Left Ctrl", "RightAlt" => "AltGr", "OemComma" => ",", "OemMinus" => "-", "OemPlus" => "=",
        "OemQuestion" => "/", "Return" => "Enter", "Capital" => "Caps Lock",
        _ => id
    };

    /// <summary>
    /// Any value without an entry, including "home", gets the final fallback phrase.
    /// </summary>
    private static string UrduDirection(string? direction) => direction switch
    {
        "up" => "اوپر", "down" => "نیچے", "left" => "بائیں", "right" => "دائیں",
        "up-left" => "اوپر بائیں", "up-right" => "اوپر دائیں", "down-left" => "نیچے بائیں", "down-right" => "نیچے دائیں",
        _ => "اپنی جگہ پر"
    };

    /// <summary>
    /// Names without an entry come back unchanged, including the catalog's fallback finger text.
    /// </summary>
    private static string UrduFinger(string name) => name switch
    {
        "Left pinky" => "بائیں ہاتھ کی چھوٹی انگلی", "Left ring" => "بائیں ہاتھ کی انگوٹھی والی انگلی",
        "Left middle" => "بائیں ہاتھ کی درمیانی انگلی", "Left index" => "بائیں ہاتھ کی شہادت کی انگلی",
        "Right index" => "دائیں ہاتھ کی شہادت کی انگلی", "Right middle" => "دائیں ہاتھ کی درمیانی انگلی",
        "Right ring" => "دائیں ہاتھ کی انگوٹھی والی انگلی", "Right pinky" => "دائیں ہاتھ کی چھوٹی انگلی",
        "Left thumb" => "بایاں انگوٹھا", "Right thumb" => "دایاں انگوٹھا",
        _ => name
    };

    /// <summary>
    /// Unloading halts the forever-repeating animations and returns every finger to rest.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e) => Stop();
}
