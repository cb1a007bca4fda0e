/*
 * Draws an on-screen keyboard from the KeyboardCatalog rows, then either highlights the keys
 * needed for one character or colours keys by mistake rate. The constructor builds one Border per
 * catalog key and indexes them by key id. Target, Clear and Mark recolour those borders through
 * theme resource references, while Heatmap assigns computed brushes directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using VelreRa.Services;
namespace VelreRa.Views;
public sealed class KeyboardView:Viewbox
{
 /// <summary>
 /// Each key id maps to a list so that every Border built for that id is updated together.
 /// </summary>
 readonly Dictionary<string,List<Border>> keys=new();readonly string language;readonly bool blind;
 /// <summary>
 /// The compact layout skips the first catalog row and keeps the next five. Blind mode hides
 /// single-character legends behind a bullet. Key width scales with Units, so a 1.5-unit key is 72
 /// wide.
 /// </summary>
 public KeyboardView(string language,bool blind=false,bool full=true){this.language=language;this.blind=blind;Stretch=Stretch.Uniform;HorizontalAlignment=HorizontalAlignment.Left;MaxHeight=full?400:265;var outer=new StackPanel{Width=940};foreach(var row in full?KeyboardCatalog.Rows:KeyboardCatalog.Rows.Skip(1).Take(5)){var panel=new StackPanel{Orientation=Orientation.Horizontal,HorizontalAlignment=HorizontalAlignment.Center};foreach(var key in row){var shifted=key.Shift.Length==1?key.Shift+"  "+key.Normal:key.Normal;var mainText=language=="Urdu"&&KeyboardCatalog.Urdu.TryGetValue(key.Id,out var u)?u[0]+"\n"+key.Normal.ToUpperInvariant():shifted;var text=Ui.Text(blind&&key.Normal.Length==1?"•":mainText,16,true,"TextBrush");text.TextAlignment=TextAlignment.Center;text.VerticalAlignment=VerticalAlignment.Center;text.Margin=new Thickness(1);var grid=new Grid();grid.Children.Add(text);var shine=new Border{IsHitTestVisible=false,Opacity=.12,CornerRadius=new CornerRadius(8),Background=new LinearGradientBrush(Colors.White,Colors.Transparent,90)};grid.Children.Insert(0,shine);var key3d=new Border{Child=grid,Width=48*key.Units,Height=48,Margin=new Thickness(2,2,2,6),CornerRadius=new CornerRadius(9),BorderThickness=new Thickness(1,1,1,5),ToolTip=key.Id+" • "+key.Finger};key3d.SetResourceReference(Border.BackgroundProperty,"Panel2Brush");key3d.SetResourceReference(Border.BorderBrushProperty,"LineBrush");AutomationProperties.SetName(key3d,key.Id+" "+key.Finger);panel.Children.Add(key3d);if(!keys.TryGetValue(key.Id,out var list))keys[key.Id]=list=new List<Border>();list.Add(key3d);}outer.Children.Add(panel);}Child=outer;AutomationProperties.SetName(this,"Complete keyboard with finger and modifier guidance");}
 /// <summary>
 /// Shift is marked on the opposite hand: a "Left…" finger marks RightShift and any other finger
 /// marks LeftShift. Clear runs first, so only the current hint stays lit.
 /// </summary>
 public void Target(char c){Clear();var h=KeyboardCatalog.Hint(c,language);Mark(h.Id);if(h.Shift)Mark(h.Finger.StartsWith("Left")?"RightShift":"LeftShift");if(h.AltGr)Mark("RightAlt");}
 /// <summary>
 /// Re-binding both properties replaces any fixed background that Heatmap assigned.
 /// </summary>
 public void Clear(){foreach(var b in keys.Values.SelectMany(x=>x)){b.SetResourceReference(Border.BackgroundProperty,"Panel2Brush");b.SetResourceReference(Border.BorderBrushProperty,"LineBrush");}}
 /// <summary>
 /// Ids that have no Border are ignored.
 /// </summary>
 public void Mark(string id){if(keys.TryGetValue(id,out var v))foreach(var b in v){b.SetResourceReference(Border.BorderBrushProperty,"AccentBrush");b.SetResourceReference(Border.BackgroundProperty,"PanelBrush");}}
 /// <summary>
 /// Attempts and errors are summed over the key's distinct characters plus its "key:" entry. For
 /// example, 10 attempts with 3 errors gives t=0.3. Keys with no attempts keep their current
 /// colours.
 /// </summary>
 public void Heatmap(Dictionary<string,int> errors,Dictionary<string,int> attempts){foreach(var(id,borders) in keys)foreach(var b in borders){var info=KeyboardCatalog.Rows.SelectMany(x=>x).First(k=>k.Id==id);var chars=(language=="Urdu"&&KeyboardCatalog.Urdu.TryGetValue(id,out var urdu)?urdu.Where(s=>s.Length==1):new[]{info.Normal,info.Shift}.Where(s=>s.Length==1)).Concat(new[]{"key:"+id}).ToHashSet();if(id=="Space")chars.Add(" ");if(id=="Tab")chars.Add("\t");if(id=="Return")chars.Add("\n");var n=chars.Sum(s=>attempts.GetValueOrDefault(s));var e=chars.Sum(s=>errors.GetValueOrDefault(s));var t=Math.Clamp(e/(double)Math.Max(1,n),0,1);if(n==0)continue;b.Background=Ui.BlendBrush("AccentBrush","ErrorBrush",t);if(b.Child is Grid gg)foreach(var tb in gg.Children.OfType<TextBlock>())tb.SetResourceReference(TextBlock.ForegroundProperty,"OnAccentBrush");b.ToolTip=$"{id}: {n} attempts / {e} mistakes (all layers)";}}
}
