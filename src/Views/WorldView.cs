/*
 * Builds a 3D scene in a Grid, choosing its ground, props and player model from the kind string,
 * and lays a HUD text panel over its top-left corner. Callers push game state through Update,
 * which clamps progress and ghost to 0..1 and runs Render once. Render turns that state into the
 * player and rival X positions, bob and drift offsets, plant growth and the HUD text.
 * SyncAnimation hooks Render to CompositionTarget.Rendering only while the view is loaded,
 * visible, not reduced, not paused and its window is not minimized. Reduced mode never hooks
 * frames and freezes animation time at zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace VelreRa.Views;

/// <summary>
/// The camera starts at 70 degrees; on resize the horizontal field of view is recomputed so the
/// vertical half-angle stays at 0.1π (18°). For 1600×900, tan(18°)·1.778 ≈ 0.578, atan gives about
/// 30°, so the view is 60° wide. Math.Max(1, …) keeps the ratio finite before layout gives a size.
/// </summary>
public sealed class WorldView : Grid{readonly Viewport3D viewport;readonly Model3DGroup world;readonly PerspectiveCamera camera;readonly TranslateTransform3D playerMove,rivalMove;readonly List<(TranslateTransform3D T,double P)> movers=new();readonly List<ScaleTransform3D> growth=new();readonly TextBlock hud;readonly string kind;readonly bool reduced;double progress,ghost,seconds,accuracy=100;int errors,combo;bool attached,paused;Window? owner;readonly Stopwatch renderTime=new();public WorldView(string kind,bool reduced=false,int level=0){this.kind=kind;this.reduced=reduced;Height=330;ClipToBounds=true;SetResourceReference(BackgroundProperty,"BgBrush");viewport=new Viewport3D{IsHitTestVisible=false};world=new Model3DGroup();camera=new PerspectiveCamera(new Point3D(0,7.8,16),new Vector3D(0,-6.6,-18),new Vector3D(0,1,0),70){NearPlaneDistance=.1,FarPlaneDistance=100};playerMove=new();rivalMove=new();hud=Ui.Text("",14,true,"TextBrush");viewport.Camera=camera;SizeChanged+=(_,_)=>camera.FieldOfView=2*Math.Atan(Math.Tan(.1*Math.PI)*Math.Max(1,ActualWidth)/Math.Max(1,ActualHeight))*180/Math.PI;
// The Loaded handler stores the owner window so StateChanged can be watched, and Unloaded drops
// that subscription and the frame hook. The closing Update call positions the models and fills the
// HUD before any frame runs.
viewport.ClipToBounds=true;Children.Add(viewport);world.Children.Add(new AmbientLight(SceneMesh.C("#707C99")));world.Children.Add(new DirectionalLight(SceneMesh.C("#FFF1DA"),new Vector3D(-3,-5,-4)));world.Children.Add(new DirectionalLight(SceneMesh.C("#B7C9E5"),new Vector3D(3,-2,3)));world.Children.Add(new PointLight(SceneMesh.C("#8DCFFF"),new Point3D(0,5,2)){Range=25,ConstantAttenuation=1,LinearAttenuation=.08});viewport.Children.Add(new ModelVisual3D{Content=world});Build(level);var hudFrame=new Border{CornerRadius=new CornerRadius(12),Padding=new Thickness(12,7,12,3),Margin=new Thickness(14),VerticalAlignment=VerticalAlignment.Top,HorizontalAlignment=HorizontalAlignment.Left,Child=hud};hudFrame.SetResourceReference(Border.BackgroundProperty,"PanelBrush");hudFrame.SetResourceReference(Border.BorderBrushProperty,"LineBrush");hudFrame.BorderThickness=new Thickness(1);Children.Add(hudFrame);Loaded+=(_,_)=>{owner=Window.GetWindow(this);if(owner is not null)owner.StateChanged+=OwnerStateChanged;SyncAnimation();};IsVisibleChanged+=(_,_)=>SyncAnimation();Unloaded+=(_,_)=>{if(owner is not null)owner.StateChanged-=OwnerStateChanged;owner=null;if(attached){CompositionTarget.Rendering-=Render;renderTime.Stop();attached=false;}};Update(0,0,100,0,0,0);AutomationProperties.SetName(this,$"3D {kind} typing game");}
/// <summary>
/// Each kind gets its own branch. Treasure Islands and Word Garden place 12 islands, and Word
/// Garden records one plant scale per island in growth. Any kind not named in a branch gets a field
/// of 52 movers whose random generator is seeded with 130 plus level, so a given level always
/// repeats the same layout.
/// </summary>
void Build(int level){var a=SceneMesh.ThemeColor("AccentBrush");var b=SceneMesh.ThemeColor("Accent2Brush");var gold=SceneMesh.C("#FFD58F");
// Keyboard draws a 4×12 grid of 48 keys, each with a thin top plate, and every fourth column in
// the accent color. It returns early, so it has no ground slab, player or rival.
if(kind=="Keyboard"){SceneMesh.Box(world,0,-.14,0,12,.35,4.5,SceneMesh.ThemeColor("PanelBrush"),false);SceneMesh.Box(world,0,.05,0,11.7,.09,4.2,a,false);for(int row=0;row<4;row++)for(int col=0;col<12;col++){SceneMesh.Box(world,-5.1+col*.92,.3,row*.88-1.35,.78,.35,.7,col%4==0?SceneMesh.ThemeColor("AccentBrush"):SceneMesh.ThemeColor("Panel2Brush"),false);SceneMesh.Box(world,-5.1+col*.92,.49,row*.88-1.35,.45,.025,.28,SceneMesh.ThemeColor("TextBrush"),false);}return;}
// Shared ground slab for every kind except Keyboard.
SceneMesh.Box(world,0,-.3,0,24,.4,12,SceneMesh.C("#192638"),false);
// Race kinds get a road with edge strips at z = ±2.22, rails farther out, 30 lane dashes, 14
// buildings and a 6×2 checkered finish near x = 10.4. Building height is 1 + ((i·7) % 5)·0.5. For
// i = 3 that gives 1.5, so it has 3 rows of windows.
if(kind is "Car Race" or "Bike Race" or "Number Dash"){SceneMesh.Box(world,0,-.03,0,24,.12,4.2,SceneMesh.C("#303A50"));foreach(double z in new[]{-2.22,2.22}){SceneMesh.Box(world,0,.03,z,24,.08,.08,a,true);SceneMesh.Box(world,0,.35,z*1.2,24,.16,.13,SceneMesh.C("#7389A3"));}for(int i=0;i<30;i++)SceneMesh.Box(world,-11.6+i*.8,.045,0,.4,.025,.06,gold,true);for(int i=0;i<14;i++){double x=-11+i*1.8;double h=1+i*7%5*.5;SceneMesh.Box(world,x,h/2,-4.5,.95,h,1.3,SceneMesh.C(i%2==0?"#34435E":"#4C4260"));for(int row=0;row<(int)(h*2);row++)for(int col=0;col<3;col++)SceneMesh.Box(world,x-.3+col*.3,.3+row*.42,-3.83,.12,.16,.025,i%3==0?gold:b,true);if(i%2==0){SceneMesh.Tree(world,x,4,.75,false);SceneMesh.Lamp(world,x,-2.9,a);}}for(int i=0;i<6;i++)for(int j=0;j<2;j++)SceneMesh.Box(world,10.4+i*.2,.05,-1.8+j*1.8,.2,.03,1.8,(i+j)%2==0?SceneMesh.C("#E8E2F4"):SceneMesh.C("#293347"));}
else if(kind is "Treasure Islands" or "Word Garden"){SceneMesh.Box(world,0,-.12,0,24,.08,12,SceneMesh.C(kind=="Word Garden"?"#346F65":"#28778A"));for(int i=0;i<12;i++){double x=-10.4+i*1.85,z=(i%2)*2-1;SceneMesh.Ellipsoid(world,x,.02,z,1.12,.30,1.2,gold);SceneMesh.Ellipsoid(world,x,.2,z,.93,.14,1.03,SceneMesh.C("#59AE87"));if(kind=="Treasure Islands"){SceneMesh.Tree(world,x-.38,z-.5,.7,true);var chest=SceneMesh.Group(world,SceneMesh.Transform(x+.28,.38,z+.2));SceneMesh.Box(chest,0,.16,0,.5,.34,.35,SceneMesh.C("#9C654A"));SceneMesh.Ellipsoid(chest,0,.34,0,.26,.14,.18,gold);SceneMesh.Box(chest,0,.22,.19,.08,.13,.03,gold,true);}else{var scale=new ScaleTransform3D(1,1,1);var tx=new Transform3DGroup();tx.Children.Add(scale);tx.Children.Add(new TranslateTransform3D(x,.25,z));var plant=SceneMesh.Group(world,tx);growth.Add(scale);SceneMesh.Tube(plant,new Point3D(0,0,0),new Point3D(0,1.15,0),.04,SceneMesh.C("#78C589"));for(int p=0;p<7;p++){double angle=p*Math.PI*2/7;SceneMesh.Ball(plant,Math.Cos(angle)*.22,1.18,Math.Sin(angle)*.22,.17,i%2==0?a:SceneMesh.C("#C5B1FF"),false);}SceneMesh.Ball(plant,0,1.26,0,.15,gold,true);}if(i<11)SceneMesh.Box(world,x+.92,.04,0,.8,.09,.7,SceneMesh.C("#C9A079"));}for(int i=0;i<7;i++)SceneMesh.Tree(world,-10+i*3.2,-4.4,.85,false);}
else if(kind is "Boss Arena" or "Rhythm Runner" or "Code Quest"){SceneMesh.Box(world,0,-.02,0,23,.12,4,SceneMesh.C("#36304F"));for(int i=0;i<12;i++){double x=-10.6+i*1.9;SceneMesh.Box(world,x,.035,0,1.4,.03,3.5,SceneMesh.C(i%2==0?"#674865":"#3B415B"));foreach(int side in new[]{-1,1})SceneMesh.Box(world,x,.16,side*2.2,.42,.3,.3,i%2==0?a:b,true);if(kind=="Code Quest"){foreach(int side in new[]{-1,1})SceneMesh.Tube(world,new Point3D(x,0,side*1.4),new Point3D(x,2.7,side*1.4),.09,i%2==0?a:b);SceneMesh.Tube(world,new Point3D(x,2.7,-1.4),new Point3D(x,2.7,1.4),.09,b);SceneMesh.Ball(world,x,2.7,0,.16,gold,true);}}if(kind=="Boss Arena"){var boss=SceneMesh.Group(world,SceneMesh.Transform(7.5,0,-1.3,1.8,1.8,1.8));SceneMesh.Hero(boss,SceneMesh.ThemeColor("Accent2Brush"));SceneMesh.Box(boss,0,1.5,.2,.55,.25,.2,SceneMesh.C("#312D50"));foreach(int side in new[]{-1,1}){SceneMesh.Ball(boss,side*.14,1.55,.32,.065,b,true);SceneMesh.Tube(boss,new Point3D(side*.2,1.7,0),new Point3D(side*.4,2.05,0),.09,gold,true);}SceneMesh.Ball(boss,0,1.03,.21,.14,gold,true);}}
else{SceneMesh.Box(world,0,-.09,0,24,.04,12,SceneMesh.C("#0E172B"));var r=new Random(130+level);for(int i=0;i<52;i++){double x=-13+r.NextDouble()*26;double y=.5+r.NextDouble()*5;double z=-5+r.NextDouble()*8;var tx=new TranslateTransform3D(x,y,z);var g=SceneMesh.Group(world,tx);movers.Add((tx,i*.7));SceneMesh.Ball(g,0,0,0,kind=="Meteor Guard"?.12+r.NextDouble()*.2:.025+r.NextDouble()*.04,kind=="Meteor Guard"?SceneMesh.C("#A77B85"):SceneMesh.C("#C3E6FF"),kind!="Meteor Guard");}SceneMesh.Ball(world,-7,3,-7,1.35,SceneMesh.C("#A485D2"));SceneMesh.Ring(world,-7,3,-6.8,1.8,SceneMesh.C("#D5C2E8"),.2);SceneMesh.Ball(world,7,1.8,-6,.75,SceneMesh.C("#64B8BF"));}
// The player model is picked by kind, with Hero for any kind not listed. It hangs from playerMove,
// so Render can move it without rebuilding meshes.
var player=SceneMesh.Group(world,playerMove);switch(kind){case "Car Race":case "Number Dash":SceneMesh.Car(player,a,false);break;case "Bike Race":SceneMesh.Bike(player,a);break;case "Space Mission":case "Meteor Guard":SceneMesh.Ship(player,b);break;default:SceneMesh.Hero(player,a);break;}
// Only race kinds add a rival model under rivalMove. For other kinds, rivalMove is still offset
// but nothing in the scene uses it.
if(kind is "Car Race" or "Bike Race" or "Number Dash"){var rival=SceneMesh.Group(world,rivalMove);if(kind=="Bike Race")SceneMesh.Bike(rival,SceneMesh.ThemeColor("Accent2Brush"));else SceneMesh.Car(rival,SceneMesh.ThemeColor("Accent2Brush"),true);}playerMove.OffsetX=rivalMove.OffsetX=-9;}
/// <summary>
/// accuracy, errors, combo and seconds are stored as given. Calling Render directly refreshes the
/// scene even when no frame hook is attached.
/// </summary>
public void Update(double progress,double ghost,double accuracy,int errors,int combo,double seconds){this.progress=Math.Clamp(progress,0,1);this.ghost=Math.Clamp(ghost,0,1);this.accuracy=accuracy;this.errors=errors;this.combo=combo;this.seconds=seconds;Render(null,EventArgs.Empty);}
/// <summary>
/// progress and ghost map linearly to x in -7.5..7.5, so 0.5 is centre stage. The player and rival
/// sit in separate lanes at z 0.85 and -1. Space kinds bob ±0.12 around 0.25, and Rhythm Runner
/// hops between 0 and 0.2.
/// </summary>
void Render(object? sender,EventArgs e){double t=reduced?0:renderTime.Elapsed.TotalSeconds;playerMove.OffsetX=-7.5+15*progress;playerMove.OffsetZ=.85;rivalMove.OffsetX=-7.5+15*ghost;rivalMove.OffsetZ=-1;playerMove.OffsetY=kind is "Space Mission" or "Meteor Guard"?.25+Math.Sin(t*2)*.12:kind=="Rhythm Runner"?Math.Abs(Math.Sin(t*4))*.2:0;
// Mover heights accumulate a small step on every Render call, whether it comes from a frame or
// from Update. Meteor Guard wraps x into -13..13 with a modulo of 26. Plant i grows from 0.25 to
// full scale as progress·count passes i. With 12 plants and progress 0.5, plants 0–5 are at full
// scale and plant 6 is at 0.25.
foreach(var (move,p) in movers)if(!reduced){move.OffsetY+=Math.Sin(t+p)*.0015;if(kind=="Meteor Guard")move.OffsetX=-13+(p*1.73+t*1.4)%26;}for(int i=0;i<growth.Count;i++)growth[i].ScaleY=.25+.75*Math.Clamp(progress*growth.Count-i,0,1);
// Each kind shows its own readout. For example, Space Mission with 5 errors shows a 60% shield,
// and Meteor Guard uses integer division, so 7 errors leaves 3 lives. Race kinds and any unlisted
// kind use the last line, which compares the player with the ghost.
hud.Text=kind switch{"Boss Arena"=>$"BOSS HP {Math.Max(0,100-progress*100):F0}%   •   COMBO {combo}","Space Mission"=>$"SHIELD {Math.Max(0,100-errors*8):F0}%   •   DISTANCE {progress*100:F0}%","Meteor Guard"=>$"METEORS {combo}   •   LIVES {Math.Max(0,5-errors/3)}","Word Garden"=>$"GROWTH {progress*100:F0}%   •   ACCURACY {accuracy:F0}%","Treasure Islands"=>$"TREASURE {Math.Floor(progress*12)}/12   •   ACCURACY {accuracy:F0}%","Rhythm Runner"=>$"RHYTHM COMBO {combo}   •   COURSE {progress*100:F0}%","Code Quest"=>$"GATES {Math.Floor(progress*7)}/7   •   ACCURACY {accuracy:F0}%","Keyboard"=>"YOUR NEXT LEVEL STARTS WITH ONE KEY",_=>$"YOU {progress*100:F0}%   •   PERSONAL GHOST {ghost*100:F0}%   •   COMBO {combo}"};}
/// <summary>
/// True while Render is hooked to per-frame rendering.
/// </summary>
public bool AnimationsRunning=>attached;
public int MeshCount=>CountMeshes(world);
/// <summary>
/// Counts GeometryModel3D leaves recursively through nested groups; lights and other models add
/// nothing.
/// </summary>
static int CountMeshes(Model3DGroup g)=>g.Children.Sum(m=>m is Model3DGroup child?CountMeshes(child):m is GeometryModel3D?1:0);
/// <summary>
/// Collapses only the HUD text, not the bordered frame around it.
/// </summary>
public void HideHud()=>hud.Visibility=Visibility.Collapsed;
/// <summary>
/// Pausing stops the stopwatch without resetting it, so animation resumes from the same time.
/// </summary>
public void SetPaused(bool value){paused=value;SyncAnimation();}
void OwnerStateChanged(object? sender,EventArgs e)=>SyncAnimation();
/// <summary>
/// renderTime runs only while attached, which keeps elapsed time frozen during pauses, minimizing
/// or hiding. The attached flag prevents adding the handler twice.
/// </summary>
void SyncAnimation(){bool wanted=IsLoaded && IsVisible && !reduced && !paused && owner?.WindowState != WindowState.Minimized;if(wanted && !attached){renderTime.Start();CompositionTarget.Rendering+=Render;attached=true;}else if(!wanted&&attached){CompositionTarget.Rendering-=Render;renderTime.Stop();attached=false;}}
}
