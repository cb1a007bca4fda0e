/*
 * Builds WPF 3D scenes from five shared unit meshes (cube, sphere, cylinder, cone, torus) and
 * composes them into props such as trees, lamps, cars, bikes, ships and a figure. Every primitive
 * goes through Add, which places a shared mesh under its own transform and takes its material from
 * Surface. Materials are cached per color and glow flag. Theme colors travel as marker RGB values
 * made by ThemeColor; Surface decodes them and builds the material from what Ui.B returns for the
 * key.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace VelreRa.Views
{
    internal static class SceneMesh
    {
        /// <summary>
        /// Each mesh is built once and frozen, so every model shares the same geometry and differs
        /// only in transform and material.
        /// </summary>
        static readonly MeshGeometry3D cube=MakeCube(), sphere=MakeSphere(), cylinder=MakeCylinder(false), cone=MakeCylinder(true), ring=MakeRing();
        static readonly Dictionary<(Color,bool),Material> materials=new();
        /// <summary>
        /// Order matters: ThemeColor stores a key's index plus one in the blue channel, and Surface
        /// reads that index back. Reordering the array changes which key an existing marker color
        /// refers to.
        /// </summary>
        static readonly string[] themeKeys={"BgBrush","PanelBrush","Panel2Brush","AccentBrush","Accent2Brush","TextBrush"};
        static readonly Dictionary<(string key,bool glow),Material> themedMaterials=new();
        public static Color C(string hex)=>(Color)ColorConverter.ConvertFromString(hex);
        /// <summary>
        /// Example: "AccentBrush" is at index 3, so this gives (1,2,4). An unknown key makes
        /// IndexOf return -1, which gives blue 0; that fails Surface's range check, so the marker
        /// is drawn as an ordinary near-black color.
        /// </summary>
        public static Color ThemeColor(string key)=>Color.FromRgb(1,2,(byte)(Array.IndexOf(themeKeys,key)+1));
        static Material Surface(Color color,bool glow=false)
        {
            // Any color whose channels match this pattern is treated as a theme reference, not as
            // a literal color.
            if(color.R==1&&color.G==2&&color.B>=1&&color.B<=themeKeys.Length)
            {
                string key=themeKeys[color.B-1];
                // Themed materials have their own cache keyed by theme key and glow. Each key
                // therefore calls Ui.B only once per glow flag. This group is stored without being
                // frozen.
                if(themedMaterials.TryGetValue((key,glow),out var themed)) return themed;
                var themeBrush=Ui.B(key);
                var themedGroup=new MaterialGroup();
                themedGroup.Children.Add(new DiffuseMaterial(themeBrush));
                if(glow) themedGroup.Children.Add(new EmissiveMaterial(themeBrush));
                else themedGroup.Children.Add(new SpecularMaterial(new SolidColorBrush(Color.FromArgb(95,225,240,255)),48));
                themedMaterials[(key,glow)]=themedGroup;
                return themedGroup;
            }
            if(materials.TryGetValue((color,glow),out var material)) return material;
            // The brush is frozen here and the group below, so one cached instance can be shared
            // by every model that uses the same color.
            var brush=new SolidColorBrush(color); brush.Freeze();
            var group=new MaterialGroup();
            group.Children.Add(new DiffuseMaterial(brush));
            // Glowing surfaces add an emissive layer in their own color, so they stay bright
            // whatever the lighting. Other surfaces get a semi-transparent bluish-white specular
            // highlight with power 48.
            group.Children.Add(glow?new EmissiveMaterial(brush):new SpecularMaterial(new SolidColorBrush(Color.FromArgb(95,225,240,255)),48));
            group.Freeze(); materials[(color,glow)]=group; return group;
        }
        static GeometryModel3D Add(Model3DGroup parent,MeshGeometry3D mesh,Transform3D transform,Color color,bool glow=false)
        {
            var material=Surface(color,glow);
            // The back faces use the same material, so open shapes such as the uncapped cylinder
            // and cone still show their inner side.
            var geometry=new GeometryModel3D(mesh,material){BackMaterial=material,Transform=transform};
            parent.Children.Add(geometry);
            return geometry;
        }
        /// <summary>
        /// Scaling runs before translation, so scaling happens about the mesh's own origin and
        /// x,y,z becomes its center. The cube spans -0.5..0.5, so sx,sy,sz are full widths; the
        /// sphere has radius 1, so they are radii.
        /// </summary>
        public static Transform3DGroup Transform(double x,double y,double z,double sx=1,double sy=1,double sz=1)
        {
            var group=new Transform3DGroup();
            group.Children.Add(new ScaleTransform3D(sx,sy,sz));
            group.Children.Add(new TranslateTransform3D(x,y,z));
            return group;
        }
        public static Model3DGroup Group(Model3DGroup parent,Transform3D? transform=null)
        {
            // A null transform becomes Identity, so the group always carries a transform.
            var group=new Model3DGroup{Transform=transform??Transform3D.Identity};
            parent.Children.Add(group); return group;
        }
        public static GeometryModel3D Box(Model3DGroup g,double x,double y,double z,double w,double h,double d,Color c,bool glow=false)=>Add(g,cube,Transform(x,y,z,w,h,d),c,glow);
        public static GeometryModel3D Ball(Model3DGroup g,double x,double y,double z,double r,Color c,bool glow=false)=>Ellipsoid(g,x,y,z,r,r,r,c,glow);
        public static GeometryModel3D Ellipsoid(Model3DGroup g,double x,double y,double z,double rx,double ry,double rz,Color c,bool glow=false)=>Add(g,sphere,Transform(x,y,z,rx,ry,rz),c,glow);
        public static GeometryModel3D Tube(Model3DGroup g,Point3D a,Point3D b,double r,Color c,bool taper=false,bool glow=false)
        {
            // A near-zero span is clamped to length .0001 and the direction is left unnormalized.
            var direction=b-a; double length=direction.Length; if(length<.0001) length=.0001; else direction.Normalize();
            // When the direction points straight up or down, the cross product with Y vanishes, so
            // X is used as the axis. The angle of 0 or 180 degrees still turns the tube correctly
            // about X.
            var y=new Vector3D(0,1,0); var axis=Vector3D.CrossProduct(y,direction); if(axis.Length<.0001) axis=new Vector3D(1,0,0); else axis.Normalize();
            // AngleBetween returns degrees, the unit AxisAngleRotation3D expects.
            var angle=Vector3D.AngleBetween(y,direction);
            var transform=new Transform3DGroup();
            // The unit mesh has radius 1 and runs from y=0 to y=1. It is scaled to radius r and
            // the tube's length, turned so +Y points along a→b, then moved to a. Example:
            // a=(0,0,0), b=(0,2,0) gives length 2 and angle 0, a vertical tube of height 2.
            transform.Children.Add(new ScaleTransform3D(r,length,r));
            transform.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(axis,angle)));
            transform.Children.Add(new TranslateTransform3D(a.X,a.Y,a.Z));
            // With taper, the cone mesh is used, so the tube narrows to a point at b.
            return Add(g,taper?cone:cylinder,transform,c,glow);
        }
        /// <summary>
        /// The torus lies in the XY plane with outer radius 1. radius scales it evenly, and
        /// thickness scales only its depth along Z.
        /// </summary>
        public static GeometryModel3D Ring(Model3DGroup g,double x,double y,double z,double radius,Color c,double thickness=1)=>Add(g,ring,Transform(x,y,z,radius,radius,radius*thickness),c);
        /// <summary>
        /// The shadow is a flattened dark ellipsoid that sits just above y=0.
        /// </summary>
        public static void Shadow(Model3DGroup g,double x,double z,double width,double depth)=>Ellipsoid(g,x,.012,z,width,.012,depth,C("#121C2D"));
        public static void Tree(Model3DGroup g,double x,double z,double size=1,bool palm=false)
        {
            Tube(g,new Point3D(x,0,z),new Point3D(x+.12*size,1.8*size,z),.11*size,C("#675040"));
            // Palm fronds are seven cones spaced 2π/7 apart. Each runs from the trunk top out
            // 1.2·size, drooping to 1.5·size.
            if(palm) for(int i=0;i<7;i++){double angle=i*Math.PI*2/7;Tube(g,new Point3D(x,1.8*size,z),new Point3D(x+Math.Cos(angle)*1.2*size,1.5*size,z+Math.Sin(angle)*1.2*size),.18*size,C("#4CBA91"),true);}
            else { Ball(g,x,1.65*size,z,.65*size,C("#348B78"));Ball(g,x+.27*size,2.1*size,z,.48*size,C("#58B595"));Ball(g,x-.3*size,1.9*size,z+.1*size,.45*size,C("#78C79B")); }
        }
        /// <summary>
        /// The lamp is a pole, a head plate, a glowing bulb in the given color, and a flat disc at
        /// its base.
        /// </summary>
        public static void Lamp(Model3DGroup g,double x,double z,Color glow)
        {Tube(g,new Point3D(x,0,z),new Point3D(x,2.4,z),.045,C("#526079"));Box(g,x,2.4,z,.42,.08,.25,C("#A5B6C8"));Ball(g,x,2.32,z,.12,glow,true);Ellipsoid(g,x,.02,z,.6,.02,.6,C("#2B314B"));}
        /// <summary>
        /// The car is centered on the origin with its front toward +X: glowing headlights at +X and
        /// pink taillights at -X. With ghost set, the cabin gets a lighter color.
        /// </summary>
        public static void Car(Model3DGroup g,Color paint,bool ghost=false)
        {
            Shadow(g,0,0,1.15,.6);Ellipsoid(g,0,.42,0,1.05,.22,.48,paint);Box(g,-.05,.5,0,1.7,.26,.84,paint);
            Box(g,-.1,.72,0,.84,.32,.68,C(ghost?"#8289C1":"#182F45"));Box(g,-.2,.91,0,.65,.045,.65,paint);Box(g,.34,.72,0,.055,.29,.64,C("#9AD6E0"));Box(g,-.55,.72,0,.05,.26,.6,C("#608FA9"));
            // The side loop runs -1 and 1 and mirrors lamps, mirrors and both wheel pairs across
            // Z. Each wheel is a thick dark tire ring, a thinner rim ring and a hub ball in the
            // paint color.
            Box(g,.86,.47,0,.09,.1,.66,C("#1A2233"));for(int side=-1;side<=1;side+=2){Box(g,.87,.57,side*.3,.1,.065,.15,C("#FFF0C8"),true);Box(g,-.95,.5,side*.29,.06,.08,.17,C("#FF6B97"),true);Box(g,.14,.57,side*.46,.22,.045,.03,C("#B8D5E6"));foreach(var wheelX in new[]{-.63,.61}){Ring(g,wheelX,.27,side*.46,.25,C("#11192B"),1.8);Ring(g,wheelX,.27,side*.51,.15,C("#BACBDD"),.65);Ball(g,wheelX,.27,side*.52,.065,paint);}}
            Box(g,.58,.654,0,.38,.012,.065,C("#FFE6F4"));Box(g,-.72,.64,0,.27,.012,.065,C("#FFE6F4"));Box(g,-.87,.74,0,.12,.05,.95,paint);
        }
        public static void Bike(Model3DGroup g,Color paint)
        {
            // Each wheel gets six spokes spaced π/3 apart, set slightly in front of the rings at
            // z=.07.
            Shadow(g,0,0,.95,.4);foreach(var wheelX in new[]{-.65,.65}){Ring(g,wheelX,.3,0,.3,C("#11192B"),1.5);Ring(g,wheelX,.3,.05,.2,C("#BFCDDA"),.55);for(int spoke=0;spoke<6;spoke++){var angle=spoke*Math.PI/3;Tube(g,new Point3D(wheelX,.3,.07),new Point3D(wheelX+Math.Cos(angle)*.21,.3+Math.Sin(angle)*.21,.07),.014,C("#A8C6D6"),false);}}
            Tube(g,new Point3D(-.65,.3,0),new Point3D(0,.68,0),.07,paint);Tube(g,new Point3D(0,.68,0),new Point3D(.65,.3,0),.065,paint);Tube(g,new Point3D(-.65,.3,0),new Point3D(.25,.3,0),.05,paint);
            Ball(g,0,.43,0,.2,C("#53647B"));Box(g,-.12,.79,0,.5,.09,.32,C("#202536"));Tube(g,new Point3D(.65,.3,0),new Point3D(.4,.9,0),.055,C("#B9D4DD"));Tube(g,new Point3D(.4,.9,-.2),new Point3D(.4,.9,.2),.045,C("#BED1DC"));
            Ellipsoid(g,-.12,1.15,0,.22,.32,.2,paint);Ball(g,.03,1.54,0,.23,C("#FFE0C5"));Ellipsoid(g,.03,1.63,0,.24,.15,.24,C("#DBA7F7"));Box(g,.23,1.55,0,.04,.1,.3,C("#192B47"));
            Tube(g,new Point3D(-.15,1.04,.18),new Point3D(.21,.78,.22),.075,C("#27344D"));Tube(g,new Point3D(.21,.78,.22),new Point3D(-.12,.34,.2),.065,C("#27344D"));
            Tube(g,new Point3D(0,1.28,.18),new Point3D(.4,.9,.2),.065,paint);
        }
        public static void Ship(Model3DGroup g,Color paint)
        {
            // The ship points toward +X: a body ellipsoid, a nose cone, and a pale canopy on top.
            Ellipsoid(g,0,.65,0,.95,.18,.32,paint);Tube(g,new Point3D(.4,.65,0),new Point3D(1.35,.65,0),.28,paint,true);Ellipsoid(g,.05,.82,0,.34,.17,.23,C("#9DE4F0"));
            for(int side=-1;side<=1;side+=2){Tube(g,new Point3D(-.4,.62,0),new Point3D(-.8,.6,side*1.05),.21,paint,true);Box(g,-.68,.65,side*.87,.5,.1,.19,C("#C0D6EA"));}
            // The exhaust is a glowing cone that points back along -X, with a glowing ball at its
            // base.
            Tube(g,new Point3D(-.95,.65,0),new Point3D(-1.8,.65,0),.2,C("#FFBF82"),true,true);Ball(g,-1.05,.65,0,.18,C("#FF8FC6"),true);
        }
        public static void Hero(Model3DGroup g,Color suit)
        {
            // The figure stands on the ground at the origin, with body, head and hair.
            Shadow(g,0,0,.43,.27);Box(g,0,.92,0,.43,.63,.29,suit);Ball(g,0,1.48,0,.23,C("#EDC8B5"));Ellipsoid(g,0,1.64,0,.24,.12,.24,C("#27364F"));
            // Legs, shoes and arms are mirrored with side -1 and 1.
            foreach(int side in new[]{-1,1}){Tube(g,new Point3D(side*.13,.65,0),new Point3D(side*.18,.12,side*.07),.09,C("#2E3D58"));Box(g,side*.18,.08,.06,.22,.15,.34,C("#151E31"));Tube(g,new Point3D(side*.28,1.13,0),new Point3D(side*.37,.72,.13),.075,suit);}
            Box(g,0,.98,.153,.16,.16,.02,C("#FFE7F7"),true);
        }
        static MeshGeometry3D MakeCube()
        {
            var m=new MeshGeometry3D();
            var p=new[]{new Point3D(-.5,-.5,.5),new Point3D(.5,-.5,.5),new Point3D(.5,.5,.5),new Point3D(-.5,.5,.5),
            new Point3D(-.5,-.5,-.5),new Point3D(.5,-.5,-.5),new Point3D(.5,.5,-.5),new Point3D(-.5,.5,-.5)};
            // Each face lists its corners counterclockwise as seen from outside. For face 0,
            // (1,0,0)×(1,1,0) = (0,0,1), which points outward along +Z.
            int[][] faces={new[]{0,1,2,3},new[]{1,5,6,2},new[]{5,4,7,6},new[]{4,0,3,7},new[]{3,2,6,7},new[]{4,5,1,0}};
            foreach(var face in faces)
            {
                // Each face adds its own four vertices, 24 in all, so normals stay flat per face
                // and are not blended at corners.
                int first=m.Positions.Count;
                var n=Vector3D.CrossProduct(p[face[1]]-p[face[0]],p[face[2]]-p[face[0]]);n.Normalize();
                foreach(var v in face){m.Positions.Add(p[v]);m.Normals.Add(n);}
                // Each quad is split into triangles 0-1-2 and 0-2-3.
                foreach(var t in new[]{0,1,2,0,2,3}) m.TriangleIndices.Add(first+t);
            }
            m.Freeze();return m;
        }
        static MeshGeometry3D MakeSphere()
        {
            // The sphere is a grid of 15 by 25 vertices; the seam column and the pole rows repeat
            // positions. On a unit sphere each normal equals its position.
            var m=new MeshGeometry3D();const int stacks=14,slices=24;
            for(int st=0;st<=stacks;st++)for(int sl=0;sl<=slices;sl++)
            {double phi=Math.PI*st/stacks,theta=Math.PI*2*sl/slices;var v=new Vector3D(Math.Sin(phi)*Math.Cos(theta),Math.Cos(phi),Math.Sin(phi)*Math.Sin(theta));
            m.Positions.Add(new Point3D(v.X,v.Y,v.Z));m.Normals.Add(v);}
            for(int st=0;st<stacks;st++)for(int sl=0;sl<slices;sl++)
            {int a=st*(slices+1)+sl,b=a+slices+1;foreach(int t in new[]{a,a+1,b,a+1,b+1,b})m.TriangleIndices.Add(t);}
            m.Freeze();return m;
        }
        static MeshGeometry3D MakeCylinder(bool taper)
        {
            var m=new MeshGeometry3D();const int slices=20;
            // For the cone, the normal's Y of 1 tilts it 45 degrees, matching a side that rises 1
            // over radius 1. All of the cone's top vertices collapse to the apex (0,1,0).
            for(int i=0;i<=slices;i++){double a=i*Math.PI*2/slices;var normal=new Vector3D(Math.Cos(a),taper?1:0,Math.Sin(a));normal.Normalize();
            m.Positions.Add(new Point3D(Math.Cos(a),0,Math.Sin(a)));m.Positions.Add(new Point3D(taper?0:Math.Cos(a),1,taper?0:Math.Sin(a)));m.Normals.Add(normal);m.Normals.Add(normal);}
            // Vertices alternate bottom and top. Each slice makes two triangles of the side strip,
            // and no end caps are added.
            for(int i=0;i<slices;i++)foreach(int t in new[]{i*2,i*2+1,i*2+2,i*2+2,i*2+1,i*2+3})m.TriangleIndices.Add(t);
            m.Freeze();return m;
        }
        static MeshGeometry3D MakeRing()
        {
            var m=new MeshGeometry3D();const int torus=28,tube=8;
            for(int i=0;i<=torus;i++)for(int j=0;j<=tube;j++)
            {double u=Math.PI*2*i/torus,v=Math.PI*2*j/tube,cx=.79+.21*Math.Cos(v);
            m.Positions.Add(new Point3D(cx*Math.Cos(u),cx*Math.Sin(u),.21*Math.Sin(v)));m.Normals.Add(new Vector3D(Math.Cos(v)*Math.Cos(u),Math.Cos(v)*Math.Sin(u),Math.Sin(v)));}
            for(int i=0;i<torus;i++)for(int j=0;j<tube;j++){int a=i*(tube+1)+j,b=a+tube+1;foreach(int t in new[]{a,b,a+1,a+1,b,b+1})m.TriangleIndices.Add(t);}
            m.Freeze();return m;
        }
    }
}
