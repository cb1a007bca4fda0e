/*
 * Renders an arcade mode as a WPF 3D scene and keeps one jointed model per word target in step
 * with the game engine. The constructor and BuildGround set up lights and fixed scenery for the
 * mode. Each Update adds or removes models to match the engine's targets plus the last breaching
 * target, moves each one along a path based on elapsed time, and animates the fallen ones. Cleared
 * hands a model over to a short fall-and-shrink animation. LabelPoint uses the same path and
 * camera to give overlay pixel positions, so it should be called after Update has set lastNow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using VelreRa.Models;
using VelreRa.Services;

namespace VelreRa.Views;

/// <summary>The mode's "world" is real geometry rendered by WPF 3D. A lightweight
/// overlay positions words without implementing game logic or input handling.</summary>
internal sealed class ArcadeWorld3D : Grid
{
    /// <summary>
    /// Pairs a target with its model and the transform objects that drive it, so later frames move,
    /// scale and pose the model by changing these values rather than rebuilding geometry.
    /// </summary>
    private sealed class Actor
    {
        public required WordTarget Target;
        public required Model3DGroup Model;
        /// <summary>
        /// Brute targets are drawn 1.5 times larger. Update reapplies this every frame, and the
        /// fall animation uses it as the starting size before shrinking.
        /// </summary>
        public double Scale => Target.Brute ? 1.5 : 1;
        public readonly TranslateTransform3D Position = new();
        public readonly ScaleTransform3D Size = new();
        /// <summary>
        /// Rotates about Z, so a cleared actor tips over sideways around its own feet.
        /// </summary>
        public readonly AxisAngleRotation3D Fall = new(new Vector3D(0, 0, 1), 0);
        public readonly AxisAngleRotation3D LeftLeg = new(new Vector3D(1, 0, 0), 0), RightLeg = new(new Vector3D(1, 0, 0), 0);
        /// <summary>
        /// Arms start raised 55 degrees about X. Update replaces this with -62 ± swing, except in
        /// reduced mode.
        /// </summary>
        public readonly AxisAngleRotation3D LeftArm = new(new Vector3D(1, 0, 0), -55), RightArm = new(new Vector3D(1, 0, 0), -55);
        /// <summary>
        /// Set to the clear time by Cleared. The -1 only marks a live actor.
        /// </summary>
        public double DownAt = -1;
    }
    private readonly string mode;
    private readonly bool reduced;
    private readonly Model3DGroup world = new(), actors = new();
    /// <summary>
    /// Placed 6.2 up and 18 back, looking down toward -Z. The 72 degrees is only an initial value,
    /// replaced on the first SizeChanged.
    /// </summary>
    private readonly PerspectiveCamera camera = new(new Point3D(0, 6.2, 18), new Vector3D(0, -7, -28), new Vector3D(0, 1, 0), 72) { NearPlaneDistance = .1, FarPlaneDistance = 100 };
    /// <summary>
    /// Keyed by WordTarget.Id. The down list holds cleared actors, oldest first.
    /// </summary>
    private readonly Dictionary<int, Actor> live = new();
    private readonly List<Actor> down = new();
    /// <summary>
    /// Shared by the hero's transform. Update tilts the hero to 88 degrees when the player is
    /// defeated.
    /// </summary>
    private readonly AxisAngleRotation3D heroFall = new(new Vector3D(1, 0, 0), 0);
    /// <summary>
    /// Time passed to the latest Update. LabelPoint reuses it so labels line up with the positions
    /// just rendered.
    /// </summary>
    private double lastNow;

    public int LiveCount => live.Count;
    public int FallenCount => down.Count;

    public ArcadeWorld3D(string mode, bool reduced)
    {
        this.mode = mode; this.reduced = reduced;
        IsHitTestVisible = false; ClipToBounds = true; SetResourceReference(BackgroundProperty, "BgBrush");
        var viewport = new Viewport3D { Camera = camera, ClipToBounds = true, IsHitTestVisible = false };
        Children.Add(viewport);
        world.Children.Add(new AmbientLight(SceneMesh.C("#66758C")));
        world.Children.Add(new DirectionalLight(SceneMesh.C("#DAE4FF"), new Vector3D(-3, -5, -4)));
        world.Children.Add(new DirectionalLight(SceneMesh.C("#B7C9E5"), new Vector3D(3, -2, 3)));
        world.Children.Add(new PointLight(SceneMesh.C("#FFC594"), new Point3D(0, 4, 7)) { Range = 26, ConstantAttenuation = 1, LinearAttenuation = .1 });
        viewport.Children.Add(new ModelVisual3D { Content = world });
        world.Children.Add(actors);
        // WPF's FieldOfView is horizontal, so this keeps a fixed 23-degree vertical half-angle by
        // widening for the aspect ratio. At 1600x900: tan 23° ≈ .4245 × 1.778 ≈ .755, atan ≈ 37°,
        // so FOV ≈ 74°. Math.Max(1) guards the zero size seen before layout.
        BuildGround(); SizeChanged += (_,_) => camera.FieldOfView = 2 * Math.Atan(Math.Tan(23 * Math.PI / 180) * Math.Max(1, ActualWidth) / Math.Max(1, ActualHeight)) * 180 / Math.PI;
    }

    /// <summary>
    /// Adds the static scenery to world once: a base slab, then dressing chosen by mode, with any
    /// unmatched mode getting the starfield branch.
    /// </summary>
    private void BuildGround()
    {
        var accent2 = SceneMesh.ThemeColor("Accent2Brush"); var accent = SceneMesh.ThemeColor("AccentBrush");
        SceneMesh.Box(world, 0, -.3, -6, 24, .5, 44, SceneMesh.C("#203140"), false);
        if (mode == "Zombie Survival")
        {
            SceneMesh.Box(world, 0, -.015, -6, 13, .07, 40, SceneMesh.C("#39414F"), false);
            // Sixteen road segments 2 units apart run from z -24 to 6, with lamps on every third
            // and trees on every second.
            for (var i = 0; i < 16; i++)
            {
                var z = -24 + i * 2.0;
                SceneMesh.Box(world, 0, .035, z, .12, .025, .7, SceneMesh.C("#82949B"), false);
                foreach (var side in new[] { -1, 1 })
                {
                    if (i % 3 == 0) SceneMesh.Lamp(world, side * 6.6, z, accent);
                    if (i % 2 == 0) { SceneMesh.Tree(world, side * 8, z, .9, false); SceneMesh.Box(world, side * 8.6, .5, z + .5, .6, 1, .3, SceneMesh.C("#536271"), false); }
                    SceneMesh.Box(world, side * 6.3, .06, z, .07, .1, 1.9, SceneMesh.C("#5F8392"), false);
                }
            }
            // Building heights cycle 2.4, 3.4, 4.4. Centring at h/2 makes each one stand on the
            // ground.
            for (var i = 0; i < 7; i++) { var h = 2.4 + i % 3; SceneMesh.Box(world, -10.3, h / 2, -21 + i * 5, 2, h, 2.5, SceneMesh.C("#243047"), false); SceneMesh.Box(world, 10.3, h / 2, -23 + i * 5, 2, h, 2.5, SceneMesh.C("#2D3448"), false); }
            foreach (var side in new[] { -1, 1 })
            {
                SceneMesh.Box(world, side * 4.6, .4, 6, 2, .8, .6, SceneMesh.C("#6D5C67"), false);
                for (var pillar = 0; pillar < 4; pillar++) SceneMesh.Box(world, side * 4.6 - .7 + pillar * .45, .43, 6.32, .2, .45, .04, SceneMesh.C("#F7C696"), false);
            }
            // This line at z 5.9 sits near where zombies end up, since Position moves them from z
            // -13 to 6 as progress goes from 0 to 1.
            SceneMesh.Box(world, 0, .03, 5.9, 12, .04, .13, accent, true);
            var heroRoot = SceneMesh.Group(world, new RotateTransform3D(heroFall));
            SceneMesh.Hero(heroRoot, SceneMesh.ThemeColor("AccentBrush"));
            // The rotation comes before the translation, so the hero tips about its own origin
            // before being moved to z 6.5.
            heroRoot.Transform = new Transform3DGroup { Children = { new RotateTransform3D(heroFall), new TranslateTransform3D(0, 0, 6.5) } };
            SceneMesh.Tube(heroRoot, new Point3D(.35, .85, .1), new Point3D(.5, .85, -.6), .065, SceneMesh.C("#9DC0D0"), false, false);
        }
        else if (mode == "Balloon Pop")
        {
            SceneMesh.Box(world, 0, -.03, -5, 22, .1, 30, SceneMesh.C("#467F7D"), false);
            for (var i = 0; i < 8; i++) { SceneMesh.Tree(world, -9 + i * 2.6, -10, 1.1, false); SceneMesh.Box(world, -8 + i * 2.3, .03, 2, 1.8, .08, 1.3, SceneMesh.C("#B4A294"), false); }
            foreach (var side in new[] { -1, 1 }) { SceneMesh.Box(world, side * 7, .6, -3, 1.2, 1.2, 1.2, accent, false); SceneMesh.Tube(world, new Point3D(side * 7, 1.3, -3), new Point3D(side * 7, 2.6, -3), .8, accent2, true, false); }
        }
        else
        {
            // Taking multiples modulo a range spreads 35 stars the same way each time across x
            // -12..12, y 1..8 and z -18..4. Radii step through three sizes using i % 3.
            for (var i = 0; i < 35; i++) SceneMesh.Ball(world, -12 + i * 1.73 % 24, 1 + i * .61 % 7, -18 + i * 2.31 % 22, .025 + i % 3 * .012, SceneMesh.C("#CFE2FF"), true);
            if (mode == "Memory Trail")
            {
                SceneMesh.Ellipsoid(world, 0, .08, -1, 4.6, .15, 2.6, SceneMesh.C("#6F6088"), false);
                SceneMesh.Ring(world, 0, .5, -2, 1.6, accent, .35);
                foreach (var side in new[] { -1, 1 }) { SceneMesh.Tube(world, new Point3D(side * 4, 0, -3), new Point3D(side * 4, 3.5, -3), .13, accent2, false, false); SceneMesh.Ball(world, side * 4, 3.5, -3, .25, accent, true); }
            }
            else
            {
                SceneMesh.Box(world, 0, .02, 5.5, 16, .06, .14, accent, true);
                SceneMesh.Ball(world, -7, 5, -19, 1.2, SceneMesh.C("#B699D6"), false);
                SceneMesh.Ring(world, -7, 5, -18.8, 1.65, SceneMesh.C("#D4C2DF"), .2);
                SceneMesh.Ship(SceneMesh.Group(world, SceneMesh.Transform(0, 0, 7)), accent2);
            }
        }
    }

    /// <summary>
    /// Rotating before translating to the pivot means geometry built at the origin swings around
    /// the hip or shoulder.
    /// </summary>
    private static Model3DGroup Joint(Model3DGroup parent, AxisAngleRotation3D rotation, double x, double y, double z) => SceneMesh.Group(parent, new Transform3DGroup { Children = { new RotateTransform3D(rotation), new TranslateTransform3D(x, y, z) } });

    /// <summary>
    /// Builds a model under actors and connects the Actor's transforms to it. The caller must store
    /// the result in live or down, or the model is never removed.
    /// </summary>
    private Actor Create(WordTarget target)
    {
        var root = SceneMesh.Group(actors);
        var actor = new Actor { Target = target, Model = root };
        // The order is scale, then fall rotation, then world position, so both shrinking and
        // tipping happen around the model's base.
        root.Transform = new Transform3DGroup { Children = { actor.Size, new RotateTransform3D(actor.Fall), actor.Position } };
        var main = SceneMesh.ThemeColor(target.Brute ? "Accent2Brush" : "AccentBrush");
        var skin = SceneMesh.C(target.Brute ? "#9EAF83" : "#91A99D");
        if (mode == "Zombie Survival")
        {
            SceneMesh.Shadow(root, 0, 0, .48, .29);
            SceneMesh.Ellipsoid(root, 0, 1.16, 0, target.Brute ? .44 : .33, .5, .23, main, false);
            SceneMesh.Box(root, 0, 1.45, .04, .62, .21, .34, main, false);
            SceneMesh.Ellipsoid(root, 0, 1.98, 0, .29, .34, .25, skin, false);
            SceneMesh.Box(root, 0, 1.76, .14, .34, .17, .25, skin, false);
            SceneMesh.Box(root, 0, 2.23, -.02, .47, .12, .3, SceneMesh.C("#3F4E4C"), false);
            foreach (var side in new[] { -1, 1 })
            {
                SceneMesh.Ellipsoid(root, side * .13, 2.03, .22, .087, .065, .04, SceneMesh.C("#2F4046"), false);
                SceneMesh.Ball(root, side * .13, 2.03, .258, .041, SceneMesh.C("#EBE7A2"), true);
                SceneMesh.Box(root, side * .06, 1.76, .28, .05, .04, .02, SceneMesh.C("#DBD6B3"), false);
                // The hip pivot is at height .79, and the leg hangs down .59 from it, so the swing
                // rotates the whole leg.
                var leg = Joint(root, side < 0 ? actor.LeftLeg : actor.RightLeg, side * .16, .79, 0);
                SceneMesh.Tube(leg, new Point3D(0, 0, 0), new Point3D(0, -.59, .01), .11, SceneMesh.C("#3C4D5E"), false, false);
                SceneMesh.Box(leg, 0, -.66, .08, .25, .16, .4, SceneMesh.C("#233443"), false);
                var arm = Joint(root, side < 0 ? actor.LeftArm : actor.RightArm, side * .37, 1.5, 0);
                SceneMesh.Tube(arm, new Point3D(0, 0, 0), new Point3D(side * .03, -.39, 0), .1, main, false, false);
                SceneMesh.Tube(arm, new Point3D(side * .03, -.39, 0), new Point3D(0, -.7, .08), .075, skin, false, false);
                SceneMesh.Ball(arm, 0, -.73, .08, .1, skin, false);
                for (var i = 0; i < 3; i++) SceneMesh.Tube(arm, new Point3D(-.06 + i * .06, -.75, .1), new Point3D(-.07 + i * .06, -.88, .13), .019, skin, false, false);
            }
            SceneMesh.Box(root, -.13, 1.25, .228, .17, .2, .018, SceneMesh.C("#5A5A69"), false);
            SceneMesh.Tube(root, new Point3D(.03, 1.1, .235), new Point3D(.2, 1.38, .235), .013, SceneMesh.C("#C7C2AD"), false, false);
            if (target.Brute) { SceneMesh.Box(root, 0, 1.45, .254, .69, .1, .04, SceneMesh.C("#A5A4A2"), false); foreach (var side in new[] { -1, 1 }) SceneMesh.Ball(root, side * .44, 1.51, 0, .16, SceneMesh.C("#A5A4A2"), false); }
        }
        else if (mode == "Balloon Pop")
        {
            var colors = new[] { SceneMesh.ThemeColor("AccentBrush"), SceneMesh.ThemeColor("Accent2Brush"), SceneMesh.C("#8BDBC8"), SceneMesh.C("#EFC392") };
            // The colour cycles by Id across four entries; for example, Id 6 uses index 2.
            var balloon = colors[target.Id % colors.Length];
            SceneMesh.Ellipsoid(root, 0, 1.1, 0, .62, .78, .57, balloon, false);
            SceneMesh.Tube(root, new Point3D(0, .3, 0), new Point3D(0, .45, 0), .13, balloon, true, false);
            for (var i = 0; i < 5; i++) SceneMesh.Tube(root, new Point3D(Math.Sin(i * .8) * .04, .3 - i * .17, 0), new Point3D(Math.Sin((i + 1) * .8) * .04, .13 - i * .17, 0), .011, SceneMesh.C("#DDD5DC"), false, false);
            SceneMesh.Ellipsoid(root, -.2, 1.42, .48, .11, .22, .025, SceneMesh.C("#FFEAF6"), false);
        }
        else if (mode == "Memory Trail")
        {
            SceneMesh.Ellipsoid(root, 0, .3, 0, .9, .2, .8, SceneMesh.C("#89789C"), false);
            SceneMesh.Tube(root, new Point3D(0, .55, 0), new Point3D(0, 2.4, 0), .55, SceneMesh.C("#C8ACEE"), true, false);
            SceneMesh.Tube(root, new Point3D(0, 2.4, 0), new Point3D(0, .65, 0), .55, SceneMesh.C("#8FDCD5"), true, false);
            SceneMesh.Ring(root, 0, 1.3, 0, 1, SceneMesh.ThemeColor("Accent2Brush"), .3);
        }
        else
        {
            SceneMesh.Ellipsoid(root, 0, 0, 0, .6, .53, .5, SceneMesh.C("#987F91"), false);
            // Six balls placed every 60 degrees on a flattened ring.
            for (var i = 0; i < 6; i++) { var a = i * Math.PI / 3; SceneMesh.Ball(root, Math.Cos(a) * .38, Math.Sin(a) * .3, .36, .13, SceneMesh.C("#6C6578"), false); }
            SceneMesh.Tube(root, new Point3D(0, .3, 0), new Point3D(.2, 1.7, -.1), .4, SceneMesh.C("#FFAD8D"), true, true);
            SceneMesh.Ball(root, 0, .3, 0, .19, SceneMesh.C("#FFD9A4"), true);
        }
        return actor;
    }

    /// <summary>
    /// Progress is the fraction of Born→Deadline that has passed, clamped to 0..1. Math.Max(1)
    /// stops a zero or negative span from dividing by zero. Example: Born 10, Deadline 20, now 15
    /// gives .5, so a zombie is at z -13 + 9.5 = -3.5. An X of .5 is centred, and each unit of X
    /// spans 10 scene units.
    /// </summary>
    private Point3D Position(WordTarget target, double now)
    {
        var progress = Math.Clamp((now - target.Born) / Math.Max(1, target.Deadline - target.Born), 0, 1);
        // Reduced mode holds every target at a fixed point just past halfway.
        if (reduced) progress = .52;
        var x = (target.X - .5) * 10;
        return mode switch
        {
            "Zombie Survival" => new Point3D(x, 0, -13 + progress * 19),
            "Balloon Pop" => new Point3D(x, .4 + progress * 4.4, -2),
            "Memory Trail" => new Point3D(0, 0, -1),
            _ => new Point3D(x, 5.8 - progress * 5.5, -2 + progress * 6)
        };
    }

    /// <summary>
    /// Moves the actor from live into down. If the target was never rendered, a model is built at
    /// its current position so the fall still shows. Only the 12 newest fallen models are kept, and
    /// older ones are removed from the scene first.
    /// </summary>
    public void Cleared(WordTarget target, double now)
    {
        if (!live.Remove(target.Id, out var actor)) { actor = Create(target); var p = Position(target, now); actor.Position.OffsetX = p.X; actor.Position.OffsetY = p.Y; actor.Position.OffsetZ = p.Z; }
        actor.DownAt = now; down.Add(actor);
        while (down.Count > 12) { actors.Children.Remove(down[0].Model); down.RemoveAt(0); }
    }

    public void Update(ArcadeEngine game, double now)
    {
        lastNow = now;
        // Removes actors whose target is neither listed nor the last breach. ToList takes a copy
        // so live can be changed while looping.
        foreach (var id in live.Keys.Where(id => game.Targets.All(t => t.Id != id) && game.LastBreach?.Id != id).ToList()) { actors.Children.Remove(live[id].Model); live.Remove(id); }
        // LastBreach is added so the target that breached stays visible even after the engine
        // drops it from Targets.
        foreach (var target in game.Targets.Concat(game.LastBreach is null ? Array.Empty<WordTarget>() : new[] { game.LastBreach }))
        {
            if (!live.TryGetValue(target.Id, out var actor)) { actor = Create(target); live[target.Id] = actor; }
            // A breaching target is pinned at its deadline, which is progress 1, the end of its
            // path.
            var p = Position(target, game.LastBreach?.Id == target.Id ? target.Deadline : now); actor.Position.OffsetX = p.X; actor.Position.OffsetY = p.Y; actor.Position.OffsetZ = p.Z;
            actor.Size.ScaleX = actor.Size.ScaleY = actor.Size.ScaleZ = actor.Scale;
            if (!reduced)
            {
                // Adding Id to the phase keeps neighbouring walkers out of step. The swing runs at
                // 4.7 rad/s.
                var swing = Math.Sin((now - target.Born) * 4.7 + target.Id);
                actor.LeftLeg.Angle = swing * 18; actor.RightLeg.Angle = -swing * 18; actor.LeftArm.Angle = -62 + swing * 9; actor.RightArm.Angle = -62 - swing * 9;
            }
        }
        heroFall.Angle = game.PlayerDefeated ? 88 : 0;
        // Iterates over a copy because expired actors are removed from down inside the loop.
        foreach (var actor in down.ToList())
        {
            var age = Math.Max(0, now - actor.DownAt);
            // Once 1.1 seconds have passed since clearing, the model is removed for good.
            if (age > 1.1) { actors.Children.Remove(actor.Model); down.Remove(actor); continue; }
            // Tips at 150 degrees per second, capped at 88, so the fall is complete after about
            // .59 s.
            actor.Fall.Angle = reduced ? 88 : Math.Min(88, age * 150);
            // Shrinking starts at .55 s. For example, age .825 gives 1 - .5 = .5. The factor
            // bottoms out at .02 by about 1.09 s, just before removal.
            var s = actor.Scale * (reduced ? .15 : 1 - Math.Clamp((age - .55) / .55, 0, .98));
            actor.Size.ScaleX = actor.Size.ScaleY = actor.Size.ScaleZ = s;
        }
    }

    /// <summary>
    /// Places a label above the target's head. The heights roughly match each mode's model top, and
    /// brute zombies are 1.5 times taller.
    /// </summary>
    public Point LabelPoint(WordTarget target)
    {
        var p = Position(target, lastNow);
        var height = mode == "Zombie Survival" ? 2.62 * (target.Brute ? 1.5 : 1) : mode == "Balloon Pop" ? 2.1 : mode == "Memory Trail" ? 2.8 : 1.1;
        return Project(new Point3D(p.X, p.Y + height, p.Z));
    }

    /// <summary>
    /// A pinhole projection that copies the camera's settings. Pixels per unit at a given depth
    /// equal width / (2·tan(FOV/2)·depth). Depth is clamped to .1 to avoid dividing by zero, and Y
    /// is flipped because screen Y grows downward.
    /// </summary>
    private Point Project(Point3D p)
    {
        var forward = camera.LookDirection; forward.Normalize();
        var right = Vector3D.CrossProduct(forward, camera.UpDirection); right.Normalize();
        var up = Vector3D.CrossProduct(right, forward); up.Normalize();
        var d = p - camera.Position;
        var depth = Math.Max(.1, Vector3D.DotProduct(d, forward));
        var scale = Math.Max(1, ActualWidth) / (2 * Math.Tan(camera.FieldOfView * Math.PI / 360) * depth);
        return new Point(ActualWidth / 2 + Vector3D.DotProduct(d, right) * scale, ActualHeight / 2 - Vector3D.DotProduct(d, up) * scale);
    }
}
