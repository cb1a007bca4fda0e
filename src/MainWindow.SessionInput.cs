/*
 * Starts and drives one typing-practice session inside the main window. Start stops any running
 * session, creates or resumes a SessionEngine, picks a matching ghost record, attaches a
 * per-attempt statistics handler and builds the practice page. Keystrokes reach the engine by one
 * of three paths: PreviewTextInput for plain text, InputKey for physical, Urdu, numeric and
 * editing keys, and the simulator buttons. In finger-training stages with a key sequence,
 * ProcessPhysicalTrainingKey turns modifiers and a key id into a chord string and types 'x' when
 * it matches the engine's target token or '!' when it does not. The handlers share the engine,
 * offset, watch, combo and input fields.
 */
using System.Collections;using System.Printing;using System.Text;using System.Text.Json;using System.IO;using System.Collections.ObjectModel;using Microsoft.Win32;using System.Reflection;using System.Globalization;using System.Windows;using System.Windows.Controls;using System.Windows.Controls.Primitives;using System.Windows.Documents;using System.Windows.Input;using System.Windows.Media;using System.Windows.Media.Animation;using System.Windows.Media.Imaging;using System.Windows.Shapes;using System.Windows.Threading;using System.Windows.Automation;using System.Windows.Automation.Peers;using VelreRa.Models;using VelreRa.Services;using VelreRa.Views;

namespace VelreRa{
public partial class MainWindow:Window{
/// <summary>
/// A null recovery means a fresh run; a snapshot resumes that run's engine, elapsed time and
/// stopwatch state.
/// </summary>
void Start(SessionSpec spec,SessionSnapshot? recovery=null){
StopActive();
// Only a fresh start discards the stored recovery snapshot and saves the profile; a resumed
// session leaves Profile.Recovery as it is.
if(recovery is null){Profile.Recovery=null;Save();}
lastSpec=spec;engine=recovery is null?new(spec):SessionEngine.Resume(recovery);
var fingerStage=FingerCourse.Stages(spec.Language).FirstOrDefault(s=>s.Id==spec.FingerCourseStageId);
if(fingerStage?.Simulated==true)engine.Flag("Simulated system keys");
// Session time is offset plus watch.Elapsed, as Backspace uses below, so a run resumed at 42
// seconds continues from 42. The stopwatch restarts here only when the recovered run already had
// attempts.
offset=recovery?.Elapsed??0;lastSave=offset;combo=0;renderedRevision=-1;watch.Reset();if(recovery?.Attempts>0)watch.Start();
var hash=SessionEngine.Hash(spec.Text);
// The ghost is the highest-WPM history record that is eligible, passes its digest check, has the
// same text hash and matches every listed setting. It is null when no record qualifies.
ghost=Profile.History.Where(r=>r.Eligible&&SessionEngine.CheckDigest(r)&&r.TextHash==hash&&r.Language==spec.Language&&r.LimitSeconds==spec.LimitSeconds&&r.BackspaceAllowed==spec.BackspaceAllowed&&r.RepeatUntilTime==spec.RepeatUntilTime&&r.RepeatSeparator==spec.RepeatSeparator&&r.RequireTextCompletion==spec.RequireTextCompletion&&r.SuddenDeath==spec.SuddenDeath&&r.Exam==spec.Exam).OrderByDescending(r=>r.Wpm).FirstOrDefault();
// Runs once per attempt. In physical-sequence sessions statistics are keyed "key:" plus the target
// token at the last typed position; otherwise they are keyed by the expected character itself.
engine.Attempted+=(expected,correct,interval)=>{
 var physical=spec.KeySequence.Count>0;var key=physical?"key:"+engine.TargetKeyAt(Math.Max(0,engine.TypedLength-1)):expected.ToString();Profile.KeyAttempts[key]=Profile.KeyAttempts.GetValueOrDefault(key)+1;
 // On an error, at is the index of the last typed character. Words of two or more letters get a
 // mistake count and a review due one day later. Letter-only 2- and 3-grams ending at the error
 // are counted; at index 0 the window is clamped, so a 2-gram covers indices 0 and 1.
 if(!correct){Profile.KeyMistakes[key]=Profile.KeyMistakes.GetValueOrDefault(key)+1;int at=(engine?.TypedLength??1)-1;var word=physical?"":(engine?.ExpectedWordAt(at)??"");if(word.Length>1){Profile.WordMistakes[word]=Profile.WordMistakes.GetValueOrDefault(word)+1;}if(word.Length>1)Profile.WordReviewDue[word]=DateTime.Now.AddDays(1);if(!physical)for(int len=2;len<=3;len++){var ngram=new string(Enumerable.Range(Math.Max(0,at-len+1),len).Select(i=>engine?.TargetAt(i)??'\0').ToArray());if(ngram.All(char.IsLetter))Profile.PatternMistakes[ngram]=Profile.PatternMistakes.GetValueOrDefault(ngram)+1;}}
 // For physical keys, key[4..] drops the "key:" prefix, and PhysicalChordBase reduces "Ctrl+S" to
 // "S" for the catalog finger lookup. Keys missing from the catalog fall back to "Control key".
 var finger=physical?(KeyboardCatalog.Rows.SelectMany(r=>r).FirstOrDefault(k=>k.Id==PhysicalChordBase(key[4..]))?.Finger??"Control key"):(PracticeHint(spec,expected).Finger);
 // A finger's stats entry is created on first use. combo counts consecutive correct attempts and
 // drops to 0 on any error.
 if(!Profile.Fingers.TryGetValue(finger,out var f))Profile.Fingers[finger]=f=new FingerStat();f.Attempts++;if(!correct)f.Errors++;f.Seconds+=interval;combo=correct?combo+1:0;
 sounds.Play(Pref.Sound,Pref.Volume,correct);};
if(Pref.FocusMode){NavColumn.Width=new(0);Navigation.Visibility=Visibility.Collapsed;}
var panel=new StackPanel();PracticeHud.Visibility=Visibility.Visible;PracticeMode.Text=spec.Mode;
if(fingerStage is null)panel.Children.Add(Ui.Text(spec.Language=="Urdu"?"اردو فونیٹک • Shift / AltGr guidance below.":"Accuracy first. Type in the practice field; your progress is saved automatically."));
else{
var fingerGuide=new Expander{Header=spec.Language=="Urdu"?"انگلیوں کی جگہ رکھنے کی ہدایات":"Review this stage's finger instructions",Content=Ui.Text(fingerStage.Instruction),IsExpanded=false,Margin=new(0,0,0,6)};fingerGuide.SetResourceReference(Control.ForegroundProperty,"TextBrush");panel.Children.Add(fingerGuide);
}
// The back button goes to the Dashboard, or back to the stage page in finger training. The focus
// toggle switches the sidebar column between 0 and 218 wide, saves the setting and returns focus
// to the input.
var quick=Ui.Row(Ui.Button(fingerStage is null?"← Save & return":(spec.Language=="Urdu"?"← انگلیوں کی تربیت":"← Finger Training"),()=>{if(fingerStage is null)Navigate("Dashboard");else OpenFingerCourseStage(fingerStage.Id);},false),Ui.Button(Pref.FocusMode?"Show sidebar":"Focus mode",()=>{Pref.FocusMode=!Pref.FocusMode;NavColumn.Width=new(Pref.FocusMode?0:218);Navigation.Visibility=Pref.FocusMode?Visibility.Collapsed:Visibility.Visible;Save();input?.Focus();},false));
timerLabel=PracticeTimer;timerLabel.Text=spec.LimitSeconds>0?Time(spec.LimitSeconds):"READY";panel.Children.Add(quick);live=PracticeMetrics;live.Text="WPM 0   •   ACCURACY 100%   •   ERRORS 0";
progressBar=new(){Maximum=100,Margin=new(0,2,12,14)};panel.Children.Add(progressBar);
if(spec.RepeatUntilTime)panel.Children.Add(Ui.Text(spec.RepeatSeparator.Length==0?"Full-duration test • the taught keys repeat continuously, without extra keys. Keep typing until the timer ends.":"Full-duration test • text repeats with a Space between rounds. Keep typing until the timer ends.",12,false,"MutedBrush"));
if(spec.RequireTextCompletion)panel.Children.Add(Ui.Text("MISSION • Finish the entire passage before time expires, then reach the accuracy and speed goals.",12,true,"Accent2Brush"));
if(spec.Game=="Car Race")panel.Children.Add(Ui.Text(ghost==null?"Complete an eligible test with these settings to save your first ghost.":$"YOUR SAVED GHOST • {ghost.Wpm:F1} WPM • {ghost.When:dd MMM yyyy}",13,true,"Accent2Brush"));
// The game world exists only when a game name is set; otherwise the field is set to null.
if(spec.Game.Length>0)panel.Children.Add(Ui.Card(world=new(spec.Game,Pref.ReducedMotion,spec.CampaignLevel){Height=340},0));else world=null!;
passage=Ui.Text("",Pref.TextSize,true,"TextBrush");passage.LineHeight=Pref.TextSize*1.7;
// The passage runs right-to-left only for Urdu text practice, but the input box below is
// right-to-left for every Urdu session.
passage.FlowDirection=spec.Language=="Urdu"&&spec.KeySequence.Count==0?FlowDirection.RightToLeft:FlowDirection.LeftToRight;
passage.FontFamily=new(Pref.DyslexiaFont?"Verdana":spec.Language=="Urdu"?"Urdu Typesetting, Nirmala UI, Segoe UI":"Cascadia Mono, Consolas");var passageCard=Ui.Card(passage);panel.Children.Add(passageCard);
// The box is read-only and undo is off, so its own text never changes. Every character reaches the
// engine through the handlers attached below.
input=new(){IsReadOnly=true,AcceptsReturn=true,AcceptsTab=true,Height=52,TextWrapping=TextWrapping.Wrap,FontSize=17,AllowDrop=false,ContextMenu=null,UndoLimit=0,FlowDirection=spec.Language=="Urdu"?FlowDirection.RightToLeft:FlowDirection.LeftToRight};
AutomationProperties.SetName(input,"Typing practice input. Type the highlighted text.");
// Always marks text input handled. Only non-Urdu, non-physical sessions type from here; Urdu text
// comes from InputKey's mapping. Multi-character input is flagged, then still typed character by
// character after normalization.
input.PreviewTextInput+=(_,e)=>{e.Handled=true;if(engine==null||spec.KeySequence.Count>0||spec.Language=="Urdu")return;if(e.Text.Length>1)engine.Flag("Multi-character input");foreach(var ch in SessionEngine.Normalize(e.Text))Type(ch);};
input.PreviewKeyDown+=InputKey;
// Paste, cut, undo and redo commands are cancelled and the session is flagged.
CommandManager.AddPreviewExecutedHandler(input,(_,e)=>{if(ReferenceEquals(e.Command,ApplicationCommands.Paste)||ReferenceEquals(e.Command,ApplicationCommands.Cut)||ReferenceEquals(e.Command,ApplicationCommands.Undo)||ReferenceEquals(e.Command,ApplicationCommands.Redo)){engine?.Flag("Blocked paste or edit");e.Handled=true;}});
DataObject.AddPastingHandler(input,(_,e)=>{engine?.Flag("Blocked paste");e.CancelCommand();});
panel.Children.Add(input);
if(fingerStage?.Simulated==true){
panel.Children.Add(Ui.Text(spec.Language=="Urdu"?"سسٹم کیز کی محفوظ نقل: نیچے مطلوبہ بٹن دبائیں۔ اصل Windows شارٹ کٹ چلانے کی ضرورت نہیں۔":"System-key simulator: select the requested button below. These buttons practise the key sequence without running a Windows command.",13,true,"Accent2Brush"));
var simulator=new WrapPanel();
// Adds one button per distinct token. A click types 'x' when the token is the current target key
// and '!' otherwise, then returns focus to the input.
foreach(var token in spec.KeySequence.Distinct()){
var button=Ui.Button(token,()=>{if(engine!=null){Type(engine.TargetKeyAt(engine.TypedLength)==token?'x':'!');input?.Focus();}},false);AutomationProperties.SetName(button,"Simulate "+token);simulator.Children.Add(button);}
panel.Children.Add(simulator);
}
// The keyboard uses its numeric/physical variant for key-sequence sessions, numeric stages and the
// Numeric language.
coachLabel=Ui.Text("",14,false,"AccentBrush");panel.Children.Add(coachLabel);keyboard=new(spec.Language,spec.Blind,spec.KeySequence.Count>0||fingerStage?.Numeric==true||spec.Language=="Numeric");
hands=new HandCoach(Pref.ReducedMotion);
var handView=new Viewbox{Child=hands.Canvas,MaxHeight=fingerStage is null?170:155,Stretch=Stretch.Uniform,HorizontalAlignment=HorizontalAlignment.Left};
if(fingerStage!=null)keyboard.MaxHeight=190;
// Finger stages show the hands above the keyboard, and the guide is inserted just before the
// passage card instead of appended.
var practicePhysical=fingerStage is null?Ui.Stack(keyboard,handView):Ui.Stack(handView,keyboard);
var keyboardGuide=new Expander{Header=spec.Language=="Urdu"?"کی بورڈ اور انگلیوں کی متحرک رہنمائی":"Keyboard & animated finger guide",IsExpanded=spec.Game.Length==0||spec.GameCourseTrack.Length>0,Content=practicePhysical,Foreground=Ui.B("TextBrush"),Margin=new(0,0,0,8)};
if(fingerStage==null)panel.Children.Add(keyboardGuide);else panel.Children.Insert(panel.Children.IndexOf(passageCard),keyboardGuide);
// Restart calls Start without a snapshot, so it clears any saved recovery.
panel.Children.Add(Ui.Row(Ui.Button("Finish session",FinishRequested,false),Ui.Button("Restart",()=>Start(spec),false),Ui.Button("Read prompt aloud",()=>SpeakPrompt(spec.Text,spec.Language),false)));
panel.Children.Add(Ui.Text("Net WPM = correct text / 5 / minutes. Raw WPM and KPM count all attempts. Correcting a mistake keeps it in accuracy history. Local rankings require 15+ seconds, 20+ attempts and no flags.",11,false,"MutedBrush"));
SetPage(panel);RenderPractice();clock.Start();
if(Pref.ReadAloud&&!spec.Exam)SpeakPrompt(spec.Text,spec.Language);
// Focus is queued on the dispatcher so it runs after Start returns and the new page is set.
Dispatcher.BeginInvoke(DispatcherPriority.Input,()=>{input?.Focus();Keyboard.Focus(input);});
}
void InputKey(object sender,KeyEventArgs e){
 if(engine==null)return;
 // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
 var key=e.Key==Key.System?e.SystemKey:e.Key;
 var id=PhysicalKeyId(key);
 bool ctrl=(Keyboard.Modifiers&ModifierKeys.Control)!=0;
 bool alt=(Keyboard.Modifiers&ModifierKeys.Alt)!=0;
 bool shift=(Keyboard.Modifiers&ModifierKeys.Shift)!=0;
 // Windows reports AltGr as Ctrl+Alt, so either right Alt down or both flags together count as
 // AltGr.
 bool altGr=Keyboard.IsKeyDown(Key.RightAlt)||(ctrl&&alt);
 keyboard?.Clear();
 keyboard?.Mark(id);
 // Finger Training needs the physical scan-code; no Urdu/Latin text transliteration.
 if(engine.Spec.KeySequence.Count>0){
  e.Handled=true;
  // Auto-repeat never counts. Simulated stages ignore the real keyboard, leaving the buttons as
  // the only input.
  if(e.IsRepeat)return;
  if(FingerCourse.Stages(engine.Spec.Language).FirstOrDefault(stage=>stage.Id==engine.Spec.FingerCourseStageId)?.Simulated==true)return;
  ProcessPhysicalTrainingKey(id,ctrl,alt,shift,altGr);
  return;
 }
 // In numeric stages, NumLock and modifier keys are ignored. An unmodified key from the catalog's
 // bottom row types that key's Normal character, and Return types a newline. Any other key types
 // '!'.
 if(FingerCourse.Stages(engine.Spec.Language).FirstOrDefault(stage=>stage.Id==engine.Spec.FingerCourseStageId&&stage.Numeric)!=null){
  e.Handled=true;
  if(key==Key.Back){engine.Backspace(offset+watch.Elapsed.TotalSeconds);RenderPractice();return;}
  if(key is Key.NumLock or >=Key.LeftShift and <=Key.RightAlt)
   return;
  var bottom=KeyboardCatalog.Rows[^1].FirstOrDefault(k=>k.Id==id);
  if(bottom!=null&&!ctrl&&!alt&&!shift)Type(id=="Return"?'\n':bottom.Normal[0]);else Type('!');return;
 }
 if(key is >=Key.LeftShift and <=Key.RightAlt)return;
 // Ctrl shortcuts are swallowed and flagged, but Ctrl+Alt passes because it counts as AltGr.
 if(ctrl&&!altGr){engine.Flag("Blocked paste or edit shortcut");e.Handled=true;return;}
 if(key==Key.Back){e.Handled=true;engine.Backspace(offset+watch.Elapsed.TotalSeconds);RenderPractice();return;}
 if(key is Key.Space or Key.Return or Key.Tab){e.Handled=true;Type(key==Key.Space?' ':key==Key.Return?'\n':'\t');return;}
 // Urdu characters come from the physical key mapping. On auto-repeat only single-character
 // mappings are typed. A key with no mapping falls through.
 if(engine.Spec.Language=="Urdu"){var urdu=KeyboardCatalog.Translate(id,shift,altGr,Keyboard.IsKeyToggled(Key.CapsLock));if(urdu!=null){e.Handled=true;if(!e.IsRepeat||urdu.Length==1)foreach(var mapped in urdu)Type(mapped);return;}}
 // Gray or unknown physical keys must not corrupt which character is still pending.
 if(key is >=Key.PageUp and <=Key.Down or Key.Insert or Key.Delete){e.Handled=true;return;}
}
/// <summary>
/// Builds the chord from held modifiers plus the key id. For example, Ctrl and Shift with "S" give
/// "Ctrl+Shift+S". A modifier never prefixes itself: LeftCtrl pressed alone gives "LeftCtrl". AltGr
/// replaces both the Ctrl and Alt prefixes.
/// </summary>
private void ProcessPhysicalTrainingKey(string id,bool ctrl=false,bool alt=false,bool shift=false,bool altGr=false){
 if(engine==null||engine.Finished||!engine.HasTarget)return;
 var target=engine.TargetKeyAt(engine.TypedLength);
 bool modifierKey=id is "LeftCtrl" or "RightAlt" or "RightCtrl" or "LeftShift" or "RightShift" or "LeftAlt" or "LWin" or "RWin";
 // While the target is a chord, pressing its modifiers is ignored rather than scored as an error.
 if(target.Contains('+')&&modifierKey)return;
 var chord=(altGr?"AltGr+":(ctrl&&!id.EndsWith("Ctrl",StringComparison.Ordinal)?"Ctrl+":"")+(alt&&!id.EndsWith("Alt",StringComparison.Ordinal)?"Alt+":""))+(shift&&!id.EndsWith("Shift",StringComparison.Ordinal)?"Shift+":"")+id;
 // A bare modifier target counts as matched when that key is pressed, even if other modifiers are
 // held.
 Type(chord==target||(modifierKey&&id==target)?'x':'!');
}
/// <summary>
/// "Ctrl+Shift+S" gives "S". A token made only of '+' characters splits to nothing, so the token
/// itself is returned.
/// </summary>
private static string PhysicalChordBase(string token)=>token.Split('+',StringSplitOptions.RemoveEmptyEntries).LastOrDefault()??token;
private static void MarkPhysicalChord(KeyboardView? target,string token){
 string id=PhysicalChordBase(token);target?.Clear();target?.Mark(id);
 var finger=KeyboardCatalog.Rows.SelectMany(row=>row).FirstOrDefault(key=>key.Id==id)?.Finger??"";
 // Ctrl and Shift are marked on the hand opposite the base key's finger: a "Left…" finger gets
 // RightCtrl or RightShift. Unrecognized modifier names are marked unchanged.
 foreach(var modifier in token.Split('+')[..^1])target?.Mark(modifier switch{"Ctrl"=>finger.StartsWith("Left",StringComparison.Ordinal)?"RightCtrl":"LeftCtrl","Shift"=>finger.StartsWith("Left",StringComparison.Ordinal)?"RightShift":"LeftShift","AltGr"=>"RightAlt","Alt"=>"LeftAlt","Win"=>"LWin",_=>modifier});
}
private static KeyHint PracticeHint(SessionSpec spec,char character){
 var stage=FingerCourse.Stages(spec.Language).FirstOrDefault(s=>s.Id==spec.FingerCourseStageId);
 // Finger-course stages supply their own hints; other sessions use the keyboard catalog for the
 // language.
 return stage==null?KeyboardCatalog.Hint(character,spec.Language):FingerCourse.HintForStage(stage,character);
}
}}
