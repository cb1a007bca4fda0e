using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VelreRa.Models;
using VelreRa.Services;
using VelreRa.Views;
namespace VelreRa;
public partial class MainWindow : System.Windows.Window
{
// The self-test's helpers. A failed Check throws, so App writes SMOKE-FAIL.txt and SMOKE-PASS.txt
// is written only when every check held.
List<string> checks=[];
void Check(bool ok,string name){if(!ok)throw new InvalidOperationException("Self-test check failed: "+name);checks.Add("PASS  "+name);}
// Images are written to the parent of the data directory, not inside it.
static string SmokeDirectory=>System.IO.Directory.GetParent(StorageService.DataFolder)!.FullName;
// Yielding at ApplicationIdle lets pending layout and render work finish before the window is
// measured or drawn.
async Task SmokeSettle(){await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();}
Task WaitForTextRenderAsync()=>SmokeSettle();
async Task SmokeCapture(string directory,string name)
{
    await SmokeSettle();
    // An extra pause gives late visual updates time to settle before capture.
    await Task.Delay(120);
    UpdateLayout();
    // The window size is truncated to whole pixels at 96 DPI.
    var bitmap=new RenderTargetBitmap((int)ActualWidth,(int)ActualHeight,96,96,PixelFormats.Pbgra32);
    bitmap.Render(this);var encoder=new PngBitmapEncoder();encoder.Frames.Add(BitmapFrame.Create(bitmap));
    using var stream=File.Create(Path.Combine(directory,name+".png"));encoder.Save(stream);
}
Task Snap(string name)=>SmokeCapture(SmokeDirectory,name);
async Task Wait(int milliseconds,string name){await Task.Delay(milliseconds);await Snap(name);}
// A paused game draws no frames, so its view is refreshed to show the engine's current state.
async Task Photo(ArcadeEngine? game,string name){if(game is not null)arcadeView?.Refresh();await Snap(name);}
// Single throws when no button or more than one button has this automation name, which stops
// the self-test at the broken step.
Button SmokeControl(string name)=>Descendants<Button>(MainContent).Single(item=>AutomationProperties.GetName(item)==name);
void SmokeType(char character)=>input.RaiseEvent(new TextCompositionEventArgs(Keyboard.PrimaryDevice,new TextComposition(InputManager.Current,input,character.ToString())){RoutedEvent=TextCompositionManager.PreviewTextInputEvent});
void PressKey(Key key)=>input.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice,PresentationSource.FromVisual(input)!,Environment.TickCount,key){RoutedEvent=Keyboard.PreviewKeyDownEvent});
// A raised key event cannot carry modifiers, so a chord goes straight to the physical-key check.
void PressKey(string token)
{
    // A token such as "Ctrl+Shift+A" gives key "A" with Ctrl and Shift set. The last part is
    // always the key.
    var parts=token.Split('+');
    ProcessPhysicalTrainingKey(parts[^1],parts.Contains("Ctrl"),parts.Contains("Alt"),parts.Contains("Shift"),parts.Contains("AltGr"));
}
// Simulated-key buttons are found by the automation name "Simulate " + token, which must match
// exactly one button.
Button SimulateKeyButton(string token)=>Descendants<Button>(MainContent).Single(button=>AutomationProperties.GetName(button)=="Simulate "+token);
}
