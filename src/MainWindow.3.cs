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
private void RenderFingerCourse(StackPanel root)
{
    // Any running demo from an earlier render is stopped first, so its timer cannot keep driving a
    // hand that is about to be replaced.
    StopFingerCourseDemo(true);
    fingerCourseRoot=root;
    var stages=FingerCourse.Stages;
    var stage=FingerCourse.Recommended(Profile); fingerCourseStage=stage;
    Profile.FingerCourseCurrentLessonId=stage.NextLessonId;
    // Only the PK layout selects Urdu. Every other layout code uses English.
    var language="PK".Equals(LayoutCode,StringComparison.OrdinalIgnoreCase)?"UR":"EN";
    // Selections are kept per language and profile, so switching either one keeps a separate
    // remembered level.
    var selectionKey=$"{language}|{Profile.Id}"; fingerCourseSelections[selectionKey]=stage.Id;
    // The saved test length is keyed per stage as "language|profile|stageId". Without an entry,
    // the stage's recommended length is used.
    fingerTestSeconds=fingerCourseTestDurations.GetValueOrDefault($"{selectionKey}|{stage.Id}",stage.RecommendedTestSeconds);
    var stageTitle=Ui.Text("",30,true); var stageInstruction=Ui.Text("",14.5,false,"MutedBrush");
    // Only 120, 180 and 300 seconds have their own entries. Any other value, such as 90, shows as
    // "1 minute".
    var duration=Ui.Combo(new[]{"1 minute","2 minutes","3 minutes","5 minutes"},fingerTestSeconds switch{120=>"2 minutes",180=>"3 minutes",300=>"5 minutes",_=>"1 minute"},_=>{});
    var newKeys=Ui.Text("",18,true,"Accent2Brush"); var mastery=Ui.Text("",13.5,false,"MutedBrush");
    var demoBody=new ContentControl{Margin=new Thickness(0,8,0,0)};
    // This is set while the code itself moves the picker and the list, so their SelectionChanged
    // handlers do not re-enter Select.
    var selecting=false;
    root.Children.Add(Ui.Text(FingerCopy($"Level {stage.Tier} · {stage.Number} of {stages.Count} · {stage.KeyCount} keys in a fixed order",$"درجہ {stage.Tier} · {stage.Number} از {stages.Count} · {stage.KeyCount} کیز کی مقررہ ترتیب"),14,true,"AccentBrush"));
    var track=Ui.Stack(); track.SetValue(AutomationProperties.NameProperty,FingerCopy("Current lesson progress","موجودہ سبق کی پیش رفت"));
    track.Children.Add(Ui.Text(FingerCopy($"▶ Current demonstration and focus: {stage.Number:00}. {stage.Title}",$"▶ موجودہ وضاحت اور توجہ: {stage.Number:00}. {stage.Title}"),13,true,"Accent2Brush"));
    var picker=new ComboBox();
    var choices=stages.Select(item=>new FingerStageChoice(item)).ToList();
    picker.ItemsSource=choices;
    picker.DisplayMemberPath=nameof(FingerStageChoice.Display);
    picker.SelectedValuePath=nameof(FingerStageChoice.Stage);
    picker.SelectedItem=choices.First(item=>item.Stage.Id==stage.Id);
    AutomationProperties.SetName(picker,FingerCopy("Choose any finger practice level","کسی بھی انگلی مشق کا درجہ منتخب کریں"));
    track.Children.Add(picker);
    var map=new ListBox{Height=Math.Min(260,stages.Count*34+4),ItemsSource=choices,DisplayMemberPath=nameof(FingerStageChoice.Display),SelectedValuePath=nameof(FingerStageChoice.Stage),SelectedItem=picker.SelectedItem};
    map.SelectionChanged+=(_,_)=>{if(!selecting&&map.SelectedItem is FingerStageChoice selected)Select(selected.Stage);};
    picker.SelectionChanged+=(_,_)=>{if(!selecting&&picker.SelectedItem is FingerStageChoice selected)Select(selected.Stage);};
    AutomationProperties.SetName(map,FingerCopy("Visible course path. Select a level.","قدم بہ قدم کورس کا راستہ۔ درجہ منتخب کریں۔"));
    track.Children.Add(map);
    // This is computed once per render. "Continue" jumps here even after the learner has browsed
    // to other levels.
    var recommended=FingerCourse.Recommended(Profile);
    // Stage numbers are treated as 1-based list positions. For level 3 (index 2), Previous uses
    // index 1 and Next uses index 3. Both are clamped to the ends of the list.
    var nav=Ui.Row(Ui.Button(FingerCopy("← Previous level","پچھلا درجہ ←"),()=>{if(fingerCourseStage!=null)Select(stages[Math.Max(0,fingerCourseStage.Number-2)]);}),Ui.Button(FingerCopy("Continue at the recommended place","تجویز کردہ جگہ سے آگے بڑھیں"),()=>Select(recommended)),Ui.Button(FingerCopy("Next level →","اگلا درجہ ←"),()=>{if(fingerCourseStage!=null)Select(stages[Math.Min(stages.Count-1,fingerCourseStage.Number)]);}),Ui.Button(FingerCopy("Text Drill — one key only","ٹیکسٹ ڈرل — صرف ایک کی"),()=>{Navigate("Keyboard Lab");}),Ui.Button(FingerCopy("Build a lesson from this key","اسی کی سے اپنا سبق بنائیں"),()=>{Navigate("Lesson Library");ShowLessons(true);}));
    track.Children.Add(nav); root.Children.Add(Ui.Section(FingerCopy("Visible course path","واضح کورس کا راستہ"),track));
    root.Children.Add(Ui.Section(FingerCopy($"Level {stage.Number}: {stage.Title}",$"درجہ {stage.Number}: {stage.Title}"),stageTitle,stageInstruction,newKeys,demoBody,mastery));
    // A newer render replaces fingerCourseRoot. An old root unloading later must not stop the
    // newer demo.
    root.Unloaded+=(_,_)=>{if(fingerCourseRoot==root)StopFingerCourseDemo(false);};
    void Select(FingerCourseStage selected)
    {
        // Each selection builds a new HandCoach and keyboard, so the old demo must stop before
        // fingerDemo is reassigned.
        StopFingerCourseDemo(true);
        fingerCourseRoot=root; fingerCourseStage=selected; fingerCourseSelections[selectionKey]=selected.Id;
        fingerTestSeconds=fingerCourseTestDurations.GetValueOrDefault($"{selectionKey}|{selected.Id}",selected.RecommendedTestSeconds);
        duration.SelectedItem=fingerTestSeconds switch{120=>"2 minutes",180=>"3 minutes",300=>"5 minutes",_=>"1 minute"};
        stageTitle.Text=$"{selected.Number:00} · {selected.Title}";
        stageInstruction.Text=selected.Instruction;
        // Stages without new keys demonstrate their DemoKeys instead.
        var demonstratedKeys=selected.NewKeys.Count>0?selected.NewKeys:selected.DemoKeys;
        // At most 14 captions are shown inline. The total count is appended when there are more,
        // and the tooltip lists every key.
        newKeys.Text=FingerCopy("NEW / FOCUS KEYS: ","نئی / توجہ کی کیز: ")+string.Join("   ",demonstratedKeys.Take(14).Select(id=>FingerKeyCaption(selected,id)));
        if(demonstratedKeys.Count>14)newKeys.Text+=FingerCopy($"  ·  {demonstratedKeys.Count} keys",$"  ·  {demonstratedKeys.Count} کیز");
        newKeys.ToolTip=string.Join("   ",demonstratedKeys.Select(id=>FingerKeyCaption(selected,id)));
        if(selected.Shift||selected.AltGr)newKeys.Text+="   ·   "+(selected.Shift?"Shift ":"")+(selected.AltGr?"AltGr":"");
        var progress=FingerCourse.Progress(Profile,selected);
        mastery.Text=FingerCopy($"Practice: {(progress.PracticeCompleted?"complete":"to do")} · Test: {(progress.TestPassed?"passed":"to do")} · Test goal {selected.RequiredAccuracy}% accuracy / {selected.RequiredWpm:0.#} WPM / at least {selected.MinimumTestCharacters} correct characters · Best test {progress.BestWpm:0.#} WPM",$"مشق: {(progress.PracticeCompleted?"مکمل":"باقی")} · ٹیسٹ: {(progress.TestPassed?"کامیاب":"باقی")} · ٹیسٹ کا ہدف {selected.RequiredAccuracy}% درستگی / {selected.RequiredWpm:0.#} WPM / کم از کم {selected.MinimumTestCharacters} درست حروف · بہترین ٹیسٹ {progress.BestWpm:0.#} WPM");
        var panel=Ui.Stack(Ui.Text(FingerCopy("1 · WATCH: HOME → KEY → HOME","۱ · دیکھیں: بنیادی جگہ ← کی ← بنیادی جگہ"),14,true,"AccentBrush"),Ui.Text(selected.Numeric?FingerCopy("NUMPAD HOME: Index 4 · Middle 5 · Ring 6 · Thumb 0 · Pinky + / Enter","نمبر پیڈ: شہادت 4 · درمیانی 5 · ساتھ والی 6 · انگوٹھا 0 · چھوٹی + / Enter"):FingerCopy("Left hand: A S D F     |     Right hand: J K L ;     |     Thumbs: Space","بایاں ہاتھ: A S D F     |     دایاں ہاتھ: J K L ;     |     انگوٹھے: Space"),13,true,"TextBrush"));
        fingerDemoReadout=Ui.Text("",14,true,"Accent2Brush");
        AutomationProperties.SetName(fingerDemoReadout,"Finger demonstration current key");
        AutomationProperties.SetLiveSetting(fingerDemoReadout,AutomationLiveSetting.Polite);
        panel.Children.Add(fingerDemoReadout);
        fingerDemo=new HandCoach(Pref.ReducedMotion);
        panel.Children.Add(new Viewbox{Child=fingerDemo.Canvas,Stretch=System.Windows.Media.Stretch.Uniform,HorizontalAlignment=System.Windows.HorizontalAlignment.Stretch,MaxHeight=260});
        fingerDemoKeyboard=new KeyboardView(language,false,selected.Numeric||selected.KeySequence.Count>0){MaxHeight=205,HorizontalAlignment=System.Windows.HorizontalAlignment.Stretch};
        var keyboardExpander=new Expander{Header=FingerCopy("Show the keyboard below the hands","ہاتھوں کے نیچے کی بورڈ دیکھیں"),Content=fingerDemoKeyboard,IsExpanded=false};
        keyboardExpander.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty,"TextBrush");
        panel.Children.Add(keyboardExpander);
        var play=Ui.Button("",ToggleFingerDemo); fingerDemoPlayButton=play;
        // With reduced motion the demo never animates, and stepping is done only through "Next
        // key".
        play.IsEnabled=!Pref.ReducedMotion;
        // Next pauses the demo first, so a running timer cannot advance the index as well.
        var next=Ui.Button(FingerCopy("Next key →","اگلی کی ←"),()=>{PauseFingerDemo();fingerDemoIndex++;RenderFingerDemoKey();});
        AutomationProperties.SetName(next,"Next finger demonstration key");
        var repeatDemo=Ui.Button(FingerCopy("Replay step","مرحلہ دوبارہ دیکھیں"),()=>{PauseFingerDemo();fingerDemoIndex=0;RenderFingerDemoKey();if(!Pref.ReducedMotion)PlayFingerDemo();});
        AutomationProperties.SetName(repeatDemo,"Replay finger demonstration");
        // Slow is 3000 ms or more and Quick is 1800 ms or less. The values written back are 3200,
        // 2400 and 1800.
        var speed=Ui.Combo(new[]{"Slow","Normal","Quick"},fingerDemoMilliseconds>=3000?"Slow":fingerDemoMilliseconds<=1800?"Quick":"Normal",null);
        speed.MinWidth=115;
        AutomationProperties.SetName(speed,"Choose finger demonstration speed");
        // A running timer takes the new interval at once, without a restart.
        speed.SelectionChanged+=(_,_)=>{fingerDemoMilliseconds=speed.SelectedIndex switch{0=>3200,2=>1800,_=>2400};if(fingerDemoTimer!=null)fingerDemoTimer.Interval=TimeSpan.FromMilliseconds(fingerDemoMilliseconds);};
        panel.Children.Add(Ui.Row(play,next,repeatDemo,speed));
        panel.Children.Add(Ui.Text(Pref.ReducedMotion?FingerCopy("Reduced motion is on. Use Next key to study each static direction arrow.","حرکت کم کرنے کی ترتیب آن ہے۔ ہر تیر کو سمجھنے کے لیے اگلی کی دبائیں۔"):FingerCopy("Keep the other fingers at home. Return the moving finger after every reach; follow the direction arrow.","باقی انگلیاں بنیادی جگہ پر رکھیں۔ کی دبانے کے بعد انگلی واپس لائیں اور تیر کی سمت دیکھیں۔"),12,false,"MutedBrush"));
        demoBody.Content=panel;
        // The index is reset before the first key is drawn, and the play button label is refreshed
        // afterwards. Autoplay is skipped under reduced motion.
        fingerDemoIndex=0;RenderFingerDemoKey();UpdateFingerDemoPlayButton();if(!Pref.ReducedMotion)PlayFingerDemo();
        // Setting SelectedItem raises SelectionChanged on both controls. The flag blocks
        // recursion, and finally clears it even if First throws because the stage is missing from
        // choices.
        selecting=true;try{picker.SelectedItem=choices.First(item=>item.Stage.Id==selected.Id);map.SelectedItem=picker.SelectedItem;}finally{selecting=false;}
    }
    Select(stage);
}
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
