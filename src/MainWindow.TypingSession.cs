/*
 * Drives a typing session from keystroke to results page. Type feeds each character with a session
 * time (offset plus stopwatch) into the engine, Tick advances the engine on the clock and
 * autosaves a recovery snapshot, and RenderPractice redraws the passage, input echo, keyboard
 * hints and live stats from the engine's state. Each path calls Finish once the engine reports it
 * is finished. Finish nulls the shared engine field before anything else, so later ticks or
 * keystrokes return early. It then scores the result into the profile, saves, and builds the
 * results page with follow-up actions.
 */
namespace VelreRa;
using System.Diagnostics; using System.IO; using System.Runtime.InteropServices; using System.Text.Json; using System.Windows; using System.Windows.Controls; using System.Windows.Documents; using System.Windows.Input; using System.Windows.Media; using System.Windows.Threading;

using Services; using Models; using Views;

public partial class MainWindow : Window
{

 void FinishRequested()
 {
  // A null engine means no session is running or Finish has already run. Ticking first brings
  // elapsed time up to now before the session is ended early.
  if(engine==null)return;
  if(engine.Started)engine.Tick(offset+watch.Elapsed.TotalSeconds);
  if(!engine.Finished)engine.End(false);
  Finish();
 }

 void Type(char c)
 {
  if(engine==null||engine.Finished)return;
  // The stopwatch starts on the first keystroke, so time spent before typing is not counted.
  if(!watch.IsRunning)watch.Start();
  engine.Insert(c,offset+watch.Elapsed.TotalSeconds);
  // These two games end as soon as the error count reaches their cap: 13 for Space Mission, 15 for
  // Meteor Guard.
  if((engine.Spec.Game=="Space Mission"&&engine.Errors>=13)||(engine.Spec.Game=="Meteor Guard"&&engine.Errors>=15))engine.End(false);
  RenderPractice();
  if(engine.Finished)Finish();
 }
 void Tick()
 {
  // While an arcade game is active it takes every tick, and the practice engine is not advanced
  // here.
  if(arcade!=null)
  {
   TickArcade();
   return;
  }
  if(engine==null)return;
  if(engine.Started)engine.Tick(offset+watch.Elapsed.TotalSeconds);
  RenderPractice();
  if(engine.Finished)
  {
    Finish();
    return;
  }
  // A snapshot is stored about every 5 seconds of engine time, measured from the last save. For
  // example, with lastSave at 10 it saves again once Elapsed reaches 15.
  if(engine.Started&&engine.Elapsed-lastSave>=5){lastSave=engine.Elapsed;Profile.Recovery=engine.Snapshot();Save();}
 }
 void RenderPractice()
 {
  if(engine==null||passage==null)return;var e=engine;int t=e.TypedLength;
  // The passage, input echo and hints are rebuilt only when the engine's revision changes. The
  // stats below refresh on every call.
  if(renderedRevision!=e.Revision)
  {
    renderedRevision=e.Revision;bool keySequence=e.Spec.KeySequence.Count>0;
    passage.Inlines.Clear();
    // Each typed space moves to the next question, capped at the last prompt. With 3 prompts and 2
    // spaces typed, the label reads "Question 3/3".
    if(e.Spec.Prompts.Count>0){int answer=Math.Min(e.Spec.Prompts.Count-1,e.Typed.Count(c=>c==' '));
     passage.Text=$"Question {answer+1}/{e.Spec.Prompts.Count}:  {e.Spec.Prompts[answer]}\nType the answer, then Space to move on.";}
    else if(keySequence)
    {
     // This shows 3 past keys and the next 7. A repeating session is not clamped to the sequence
     // length.
     int from=Math.Max(0,t-3),to=e.Repeating?from+10:Math.Min(e.Spec.KeySequence.Count,from+10);
     for(int i=from;i<to;i++)
     {
       // In key-sequence mode, a typed 'x' marks a key as pressed correctly; anything else is
       // shown as an error.
       var r=new Run(e.TargetKeyAt(i)+"   ");r.Foreground=Ui.B(i<t?(e.TypedAt(i)=='x'?"AccentBrush":"ErrorBrush"):i==t?"TextBrush":"MutedBrush");
       if(i==t){r.TextDecorations=TextDecorations.Underline;r.FontWeight=FontWeights.Bold;}
       passage.Inlines.Add(r);
     }
    }
    else
    {
     // The window starts 18 characters back. It then moves further back, up to 40 characters, so
     // it begins after whitespace rather than mid-word.
     int from=Math.Max(0,t-18);
     while(from>Math.Max(0,t-40)&&!char.IsWhiteSpace(e.TargetAt(from-1)))from--;
     // Finger-course stages show a 62-character window and other text shows 105. Only
     // non-repeating sessions are cut at the end of the text.
     int n=e.Spec.FingerCourseStageId.Length>0?62:105;int to=e.Repeating?from+n:Math.Min(e.Spec.Text.Length,from+n);
     for(int i=from;i<to;i++)
     {
      char target=e.TargetAt(i);
      // Newlines and tabs get visible glyphs so they can be seen as targets.
      var r=new Run(target=='\n'?" ↵\n":target=='\t'?" ⇥ ":target.ToString());
      bool bad=i<t&&e.TypedAt(i)!=target;r.Foreground=Ui.B(i<t?(bad?"ErrorBrush":"AccentBrush"):i==t?"TextBrush":"MutedBrush");
      if(bad)r.TextDecorations=TextDecorations.Strikethrough;
      if(i==t){r.TextDecorations=TextDecorations.Underline;r.Background=Ui.B("Panel2Brush");}
      passage.Inlines.Add(r);
     }
    }
    if(input!=null)
    {
     // Key sequences echo the last typed keys with a tick or cross, up to five. With t=3 the range
     // covers indices 0 to 2. Text mode echoes the last 100 typed characters.
     input.Text=keySequence?string.Join("  ",Enumerable.Range(Math.Max(0,t-5),Math.Min(5,t)).Select(index=>(e.TypedAt(index)=='x'?"✓ ":"× ")+e.TargetKeyAt(index))):e.TypedTail(100);
     input.CaretIndex=input.Text.Length;
    }
    if(e.Spec.Prompts.Count>0)
    {
     keyboard?.Clear();
     if(coachLabel!=null)coachLabel.Text="Solve the question and enter the answer. Use Space between answers.";
    }
    else if(!keySequence&&e.HasTarget)
    {
     char target=e.TargetAt(t);
     var hint=PracticeHint(e.Spec,target);
     keyboard?.Clear();
     keyboard?.Mark(hint.Id);
     // Shift is marked on the hand opposite the typing finger: a finger name starting with "Left"
     // lights RightShift, and anything else lights LeftShift.
     if(hint.Shift)keyboard?.Mark(hint.Finger.StartsWith("Left",StringComparison.Ordinal)?"RightShift":"LeftShift");
     if (hint.AltGr) keyboard?.Mark("RightAlt");
     hands?.SetDemoTarget(hint.Id,e.Spec.Language,hint.Shift,hint.AltGr,Services.FingerCourse.Stages(e.Spec.Language).Any(s=>s.Id==e.Spec.FingerCourseStageId&&s.Numeric));
     if(coachLabel!=null)coachLabel.Text="NEXT: "+KeyboardCatalog.Visible(target.ToString())+"  •  "+hint.Finger+"  •  "+(hint.Shift?"opposite Shift + ":"")+(hint.AltGr?"AltGr + ":"")+hint.Id;
    }
    else if(keySequence&&e.HasTarget)
    {
     var key=e.TargetKeyAt(t);MarkPhysicalChord(keyboard,key);
     hands?.SetDemoTarget(key,e.Spec.Language,false,false,false);
     if(coachLabel!=null)coachLabel.Text=e.Spec.Language=="Urdu"?"مطلوبہ کی یا شارٹ کٹ: "+key:"Press "+key+" in the practice field";
    }
  }
  // KPM replaces net WPM for the Numeric language, key sequences and numeric finger stages. CPS
  // divides by at least one second, so early readings are not inflated.
  if(live!=null)live.Text=$"{(e.Spec.Language=="Numeric"||e.Spec.KeySequence.Count>0||Services.FingerCourse.Stages(e.Spec.Language).Any(stage=>stage.Id==e.Spec.FingerCourseStageId&&stage.Numeric)?"KPM "+e.Kpm.ToString("F0"):"NET "+e.Wpm.ToString("F0")+" WPM")}   •   RAW {e.RawWpm:F0}   •   ACC {e.Accuracy:F1}%   •   ERR {e.Errors}   •   CPS {e.Attempts/Math.Max(1,e.Elapsed):F1}";
  // With a limit the timer counts down, rounded up and never below zero. Without one it counts up.
  // A repeating session also shows its round: t=25 with a cycle of 10 gives Round 3.
  if(timerLabel!=null)timerLabel.Text=(e.Spec.LimitSeconds>0?Time((int)Math.Ceiling(Math.Max(0,e.Spec.LimitSeconds-e.Elapsed))):Time((int)e.Elapsed))+(e.Repeating?$"  ·  Round {t/e.CycleLength+1}":"");
  if(progressBar!=null)progressBar.Value=e.Progress*100;
  // In a repeating session, race progress is correct characters against the ghost's correct count,
  // or the cycle length if there is no ghost. The ghost's position uses the same denominator.
  double race=e.Repeating?e.Correct/Math.Max(1d,(ghost?.CorrectCharacters)??e.CycleLength):e.Progress;
  world?.Update(race,SessionEngine.GhostAt(ghost,e.Elapsed)/Math.Max(1,e.Repeating?(ghost?.CorrectCharacters)??e.CycleLength:e.Spec.Text.Length),e.Accuracy,e.Errors,combo,e.Elapsed);
 }
 /// <summary>
 /// Formats minutes and seconds without wrapping hours: 125 gives "02:05" and 6000 gives "100:00".
 /// </summary>
 static string Time(int seconds)=>$"{seconds/60:00}:{seconds%60:00}";
 /// <summary>
 /// Renames a few WPF Key values to other identifiers. Every other key keeps its Key.ToString()
 /// name.
 /// </summary>
 static string PhysicalKeyId(Key key)=>key switch{Key.OemSemicolon=>"Oem1",Key.Oem2=>"OemQuestion",Key.Oem3=>"Oem3",Key.OemOpenBrackets=>"OemOpenBrackets",Key.Oem5=>"Oem5",Key.Oem6=>"OemCloseBrackets",Key.Oem7=>"OemQuotes",Key.Enter=>"Return",Key.CapsLock=>"Capital",Key.PageUp=>"Prior",Key.PageDown=>"Next",Key.PrintScreen=>"Snapshot",Key.Scroll=>"Scroll",_=>key.ToString()};

 void Finish()
 {
  // Clearing engine first makes Finish run once per session and stops further input from being
  // processed.
  if(engine==null)return;var completed=engine;engine=null;clock.Stop();watch.Stop();hands?.Stop();sounds.Stop();speech.Stop();PracticeHud.Visibility=Visibility.Collapsed;
  var result=completed.Result();var spec=completed.Spec;lastResult=result;Profile.Recovery=null;Profile.History.Add(result);
  // Success needs a completed run that meets all three thresholds. For finger-course stages it is
  // replaced by what FingerCourse.Record returns.
  bool success=result.Completed&&result.Accuracy>=spec.RequiredAccuracy&&result.Wpm>=spec.RequiredWpm&&result.Kpm>=spec.RequiredKpm;
  var fingerStage=Services.FingerCourse.Stages(spec.Language).FirstOrDefault(stage=>stage.Id==spec.FingerCourseStageId);if(fingerStage!=null)success=Services.FingerCourse.Record(Profile,spec,result);
  // The review word comes due in 3 days at 95% accuracy or better, otherwise in 1 day.
  if(spec.ReviewWord.Length>0)Profile.WordReviewDue[spec.ReviewWord]=DateTime.Now.AddDays(result.Accuracy>=95?3:1);
  if(success&&spec.LessonId>0)Profile.CompletedLessonIds.Add(spec.LessonId);
  // Stars go to 3 at 98% or better, 2 at 94% or better, else 1. A replay never lowers a stage's
  // stored stars.
  if(success&&spec.CampaignLevel>0){string key=spec.Language+":"+spec.CampaignLevel;int stars=result.Accuracy>=98?3:result.Accuracy>=94?2:1;Profile.CampaignStars[key]=Math.Max(stars,Profile.CampaignStars.GetValueOrDefault(key));}
  // Best WPM is only tracked for eligible English text sessions. Best accuracy counts any eligible
  // session.
  if(result.Eligible&&spec.Language=="English"&&spec.KeySequence.Count==0)Profile.BestWpm=Math.Max(Profile.BestWpm,result.Wpm);
  if(result.Eligible)Profile.BestAccuracy=Math.Max(Profile.BestAccuracy,result.Accuracy);
  // Runs with fewer than 20 attempts earn no XP and leave the streak unchanged. Level is 1 +
  // Xp/500 with integer division, so 1020 XP gives level 3. Practising on the day after the last
  // practice extends the streak, any longer gap resets it to 1, and a second session on the same
  // day leaves it as is.
  if(result.Attempts>=20){Profile.Xp+=success?25:10;Profile.Level=1+Profile.Xp/500;var today=DateTime.Today;if(Profile.LastPracticeDate.Date!=today){Profile.Streak=Profile.LastPracticeDate.Date==today.AddDays(-1)?Profile.Streak+1:1;Profile.LastPracticeDate=today;}}
  // Adds an achievement only once, however often its condition holds.
  void A(bool ok,string id){if(ok&&!Profile.Achievements.Contains(id))Profile.Achievements.Add(id);}
  A(Profile.CompletedLessonIds.Count>=1,"First lesson");A(Profile.CompletedLessonIds.Count>=10,"Ten lessons");A(Profile.CompletedLessonIds.Count>=50,"Fifty lessons");A(Profile.BestWpm>=30,"30 WPM");A(Profile.BestWpm>=60,"60 WPM");A(Profile.BestAccuracy>=98,"Precision 98%");A(Profile.Streak>=7,"Seven-day streak");A(Profile.CampaignStars.Count>=10,"World explorer");A(Profile.CampaignStars.Count>=100,"100-stage champion");
  // Profile changes are saved before the page is built. The navigation panel hidden during
  // practice is shown again.
  Save();NavColumn.Width=new GridLength(218);Navigation.Visibility=Visibility.Visible;
  var p=Ui.Stack(Header(success?"Session complete. Well done!":"Practice recorded. Keep building.",spec.Mode,false));
  p.Children.Add(Ui.Row(Stat("Net speed",$"{result.Wpm:F1} WPM"),Stat("Accuracy",$"{result.Accuracy:F1}%"),Stat("Keystrokes",$"{result.Kpm:F0} KPM")));
  p.Children.Add(Ui.Card(Ui.Stack(Ui.Text($"Raw {result.RawWpm:F1} WPM   •   Errors {result.Errors}   •   Attempts {result.Attempts}   •   Backspaces {result.Backspaces}   •   Time {Time(result.DurationSeconds)}   •   Consistency {result.Consistency:F0}%",17,false,"TextBrush"),Ui.Text("Test ID: "+result.TestId,13,true,"AccentBrush"),Ui.Text(result.Eligible?"Eligible local result • digest recorded":"Practice result • "+(result.Flags.Count==0?"rankings require 15 seconds and 20 attempts":string.Join(", ",result.Flags)),13,false,"MutedBrush")),22));
  var actions=Ui.Row(Ui.Button("Try again",()=>Start(spec),true),Ui.Button("Save PDF report",()=>SavePdf(result)),Ui.Button("Dashboard",ShowDashboard));
  if(fingerStage!=null)
  {
   actions.Children.Add(Ui.Button(spec.Language=="Urdu"?"متحرک سبق دیکھیں":"Show animated lesson",()=>OpenFingerCourseStage(fingerStage.Id)));
   if(!spec.FingerCourseTest)actions.Children.Add(Ui.Button(spec.Language=="Urdu"?"اسی مرحلے کا رفتار ٹیسٹ":"Test these keys · 1 minute",()=>StartFingerCourse(fingerStage,true,60)));
   if(spec.FingerCourseTest&&success)
   {
    // The button is offered only if the next-numbered stage exists and its test is not passed yet.
    var next=Services.FingerCourse.Stages(spec.Language).FirstOrDefault(s=>s.Number==fingerStage.Number+1&&!Services.FingerCourse.Progress(Profile,s).TestPassed);
    if(next!=null)actions.Children.Add(Ui.Button(spec.Language=="Urdu"?"اگلا مرحلہ →":"Next finger stage →",()=>OpenFingerCourseStage(next.Id)));
   }
   p.Children.Add(Ui.Card(Ui.Stack(Ui.Text(spec.Language=="Urdu"?"انگلیوں کی تربیت کا نتیجہ":"FINGER TRAINING RESULT",14,true,"AccentBrush"),Ui.Text(fingerStage.Title,19,true,"TextBrush"),Ui.Text(success?spec.FingerCourseTest?spec.Language=="Urdu"?"پورے وقت کا ٹیسٹ اور مرحلے کے اہداف مکمل۔":"Full-duration stage test and goals passed.":spec.Language=="Urdu"?"مشق مکمل۔ اب انہی کلیدوں کا رفتار ٹیسٹ کریں۔":"Practice complete. Take a speed test using these same keys.":spec.Language=="Urdu"?"نتیجہ محفوظ ہے۔ مرحلہ پاس کرنے کے لیے مشق دوبارہ مکمل کریں۔":"Result saved. Complete another attempt to reach this stage's goals.",14,false,"TextBrush")),22));
  }
  // Builds a drill from the first 10 missed words repeated 5 times, with a 120-second limit and a
  // 98% accuracy goal.
  if(result.MissedWords.Count>0)actions.Children.Add(Ui.Button("Retry missed words",()=>Start(new SessionSpec{Mode="Missed words",Language=spec.Language,LimitSeconds=120,Text=Curriculum.Repeat(string.Join(" ",result.MissedWords.Take(10)),5),RequiredAccuracy=98})));
  if(spec.LessonId>0){var next=lessons.FirstOrDefault(l=>l.Id>spec.LessonId&&l.Language==spec.Language);if(next!=null)actions.Children.Add(Ui.Button("Next lesson →",()=>StartLesson(next)));}
  // Campaign stages stop offering a next stage at level 100.
  if(spec.CampaignLevel>0&&spec.CampaignLevel<100)actions.Children.Add(Ui.Button("Next stage →",()=>Start(Curriculum.Campaign(spec.CampaignLevel+1,spec.Language))));
  if(spec.GameCourseTrack.Length>0){
   // Game learning tracks offer a next stage up to stage 12. Each new stage takes the current
   // blind-keyboard preference.
   if(spec.GameCourseStage<12)actions.Children.Add(Ui.Button("Next learning stage →",()=>{var s=GameLearning.Build(spec.Game,spec.Language,spec.GameCourseTrack,spec.GameCourseStage+1);s.Blind=Pref.BlindKeyboard;Start(s);}));
   actions.Children.Add(Ui.Button("Choose typing skill",()=>ShowGameStudy(spec.Game,spec.GameCourseTrack)));
  }
  p.Children.Add(actions);p.Children.Add(Ui.Text($"Goal: {spec.RequiredAccuracy}% accuracy"+(spec.RequiredWpm>0?$" / {spec.RequiredWpm:F0} WPM":"")+(spec.RequiredKpm>0?$" / {spec.RequiredKpm:F0} KPM":"")+$". {(success?"Goal achieved.":"Replay to reach the goal.")}",15));
  p.Children.Add(Ui.Card(Ui.Stack(Ui.Text("YOUR NEXT STEP",13,true,"Accent2Brush"),Ui.Text(LearningInsights.Advice(result,spec),18)),22));
  SetPage(p);
 }
}
