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
public async Task CaptureFingerCourseSelectionAudit()
{
    // Images are written to the parent of the data directory, not inside it.
    var directory=System.IO.Directory.GetParent(appStorage.DataDirectory)!.FullName;
    // Yielding at ApplicationIdle lets pending layout and render work finish before the window is
    // measured or drawn.
    async Task WaitForLayoutAsync(){await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();}
    async Task CaptureWindowAsync(string name)
    {
        await WaitForLayoutAsync();
        // An extra pause gives late visual updates time to settle before capture.
        await Task.Delay(120);
        UpdateLayout();
        // The window size is truncated to whole pixels at 96 DPI.
        var bitmap=new RenderTargetBitmap((int)ActualWidth,(int)ActualHeight,96,96,PixelFormats.Pbgra32);
        bitmap.Render(this);var encoder=new PngBitmapEncoder();encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream=File.Create(Path.Combine(directory,name+".png"));encoder.Save(stream);
    }
    // Single throws when no button or more than one button has this automation name, which stops
    // the audit at the broken step.
    Button button(string name)=>Descendants<Button>(MainContent).Single(item=>AutomationProperties.GetName(item)==name);
    void RaiseCharacter(char character)=>input.RaiseEvent(new TextCompositionEventArgs(Keyboard.PrimaryDevice,new TextComposition(InputManager.Current,input,character.ToString())){RoutedEvent=TextCompositionManager.PreviewTextInputEvent});
    Navigate("Interactive Lessons");
    ((TextBox)screen.FindName("SearchBox")!).Text="Finger Strength Course";button("Start / Resume Typing Course").RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
    await CaptureWindowAsync("finger-00-course-overview");
    var select=button("Select level  3. Left Neighbours");select.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));await CaptureWindowAsync("finger-01-selected-left-neighbours");
    select=button("Select level  7. Home-Row Words");select.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));await CaptureWindowAsync("finger-02-selected-home-words");
    select=button("Select level  8. Bottom-Row Z/X/C/V/N/M");select.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));await CaptureWindowAsync("finger-03-selected-bottom-row");
    select=button("Select level 16. Top + bottom recall");select.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));await CaptureWindowAsync("finger-04-selected-max-recall");
    Descendants<Button>(MainContent).Single(item=>item.Content?.ToString()=="Play one-time demo").RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
    await WaitForLayoutAsync();
    await CaptureWindowAsync("finger-05-one-time-demo-step-hand");
    // Choosing a level must leave the profile's language and selected user unchanged. Any change
    // aborts the audit with an exception.
    var languageBefore=Profile.Language;var userBefore=Profile.SelectedUserId;button("All keys").RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
    if(Profile.Language!=languageBefore||Profile.SelectedUserId!=userBefore)throw new InvalidOperationException("Selecting a finger-course level changed the global user settings.");
}
public async Task CaptureFingerCourseLevelGeometryAudit()
{
    var directory=System.IO.Directory.GetParent(appStorage.DataDirectory)!.FullName;
    async Task WaitForLayoutAsync(){await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);UpdateLayout();}
    async Task CaptureWindowAsync(string name)
    {
        await WaitForLayoutAsync();
        var bitmap=new RenderTargetBitmap((int)ActualWidth,(int)ActualHeight,96,96,PixelFormats.Pbgra32);
        bitmap.Render(this);var encoder=new PngBitmapEncoder();encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream=File.Create(Path.Combine(directory,name+".png"));encoder.Save(stream);
    }
    void RaiseKey(Key key)=>input.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice,PresentationSource.FromVisual(input)!,Environment.TickCount,key){RoutedEvent=Keyboard.PreviewKeyDownEvent});
    void SimulatePhysical(string token)
    {
        // A token such as "Ctrl+Shift+A" gives key "A" with Ctrl and Shift set. The last part is
        // always the key.
        var parts=token.Split('+');
        ProcessPhysicalTrainingKey(parts[^1],parts.Contains("Ctrl"),parts.Contains("Alt"),parts.Contains("Shift"),parts.Contains("AltGr"));
    }
    // Simulated-key buttons are found by the automation name "Simulate " + token, which must match
    // exactly one button.
    Button SimulateButton(string token)=>Descendants<Button>(MainContent).Single(button=>AutomationProperties.GetName(button)=="Simulate "+token);
    // The extra delay after layout lets the level-one view settle before the first capture.
    StartLevelOne();await WaitForLayoutAsync();await Task.Delay(180);await CaptureWindowAsync("finger-25-level-1-no-small-nav-highlight");
    Navigate("Keyboard Lab");await Task.Delay(220);await WaitForLayoutAsync();await CaptureWindowAsync("finger-26-level-1-no-small-live-highlight");
    Navigate("Interactive Lessons");await Task.Delay(220);await WaitForLayoutAsync();
    SimulateButton("D").RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
    await Task.Delay(120);await WaitForLayoutAsync();await CaptureWindowAsync("finger-27-d-shows-home-row-can-recover-f");
    SimulateButton("F").RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
    await Task.Delay(120);await WaitForLayoutAsync();await CaptureWindowAsync("finger-28-f-recovers-and-advances");
}
}
