/*
 * Runs a timed typing game in which words spawn into lanes with deadlines and the player types
 * them one key at a time. Callers drive it by passing total elapsed seconds to Tick and Insert,
 * and Insert calls Tick first, so expiries and spawns happen before a key is judged. Tick turns
 * overdue targets into misses and spawns words according to nextSpawn and Capacity. Insert picks a
 * target by its first letter, grows Prefix and scores the word once it is complete. Snapshot and
 * Resume save and restore this state, and Result turns the counters into stars and coins.
 */
using System.Linq;
using VelreRa.Models;
namespace VelreRa.Services; public sealed class ArcadeEngine
{
 /// <summary>
 /// spawnIndex counts spawned words and supplies both the next target Id and the DeckWord index;
 /// nextSpawn is the absolute time at which the next regular spawn is due.
 /// </summary>
 public const string ZombieMode="Zombie Survival"; int spawnIndex; double nextSpawn;
 public ArcadeSpec Spec{get;}
 public double Elapsed{get;private set;}
 public int Attempts{get;private set;}
 public int Errors{get;private set;}
 public int Cleared{get;private set;}
 public int Missed{get;private set;}
 public int Score{get;private set;}
 public int Combo{get;private set;}
 public int BestCombo{get;private set;}
 public int Hints{get;private set;}
 public List<WordTarget> Targets{get;}=[];
 public string Prefix{get;private set;}=""; public List<string> MissedWords{get;}=[];
 public bool IsZombie=>Spec.Mode==ZombieMode;
 /// <summary>
 /// Zombie mode has one life, so its first miss ends the game; the other modes allow five misses.
 /// </summary>
 public int MaxLives=>IsZombie?1:5;
 public int Lives=>Math.Max(0,MaxLives-Missed);
 /// <summary>
 /// Wave rises by one for every 8 cleared words, so 17 cleared gives wave 3.
 /// </summary>
 public int Wave=>1+(Cleared/8);
 public bool PlayerDefeated=>IsZombie&&Lives==0;
 public WordTarget? LastBreach{get;private set;}
 public bool Finished{get;private set;}
 public bool Recovered{get;private set;}
 public int? SelectedId{get;private set;}
 public double RevealUntil{get;private set;}
 public bool Revealing=>Spec.Mode=="Memory Trail"&&Elapsed<RevealUntil;
 public double Accuracy=>Attempts==0?100:100.0*(Attempts-Errors)/Attempts;
 /// <summary>
 /// A selected target takes priority; with none selected, the target with the earliest deadline is
 /// current.
 /// </summary>
 public WordTarget? Current=>Targets.FirstOrDefault(t=>t.Id==SelectedId)??Targets.OrderBy(t=>t.Deadline).FirstOrDefault();
 public char? NextKey=>Current is{} t&&Prefix.Length<t.Word.Length?t.Word[Prefix.Length]:null;
 public event Action<char,bool>? Attempted;public event Action<WordTarget>? WordCleared,TargetMissed;
 int Difficulty=>Spec.Difficulty=="Expert"?2:Spec.Difficulty=="Standard"?1:0;
 /// <summary>
 /// Memory Trail and the Sentences and Space / Enter / Tab scopes show one word at a time;
 /// otherwise the lane count is 2, 3 or 4 by difficulty.
 /// </summary>
 int Capacity=>Spec.Mode=="Memory Trail"||Spec.Scope=="Sentences"||Spec.Scope=="Space / Enter / Tab"?1:Difficulty+2;
 /// <summary>
 /// Standard non-zombie play with 20 cleared gives 5.0-0.9-0.5=3.6 seconds; the floor is 1.6
 /// seconds, or 3.2 in Zombie mode.
 /// </summary>
 double SpawnGap=>IsZombie?Math.Max(3.2,7-Difficulty-(Cleared*0.045)):Math.Max(1.6,5.0-(Difficulty*0.9)-(Cleared*0.025));
 public ArcadeEngine(ArcadeSpec spec){if(!Modes.Contains(spec.Mode)||spec.Seconds is<30 or>300||spec.Language is not("English"or"Urdu"or"Numeric"))throw new ArgumentException("Invalid word-game settings.");Spec=spec;Spawn(0);nextSpawn=SpawnGap;}
 /// <summary>
 /// The redraws shift the seed by attempt*37 to avoid a first letter that a live target already
 /// uses, because Insert auto-selects by first letter; after 19 attempts the last draw is kept even
 /// if it clashes.
 /// </summary>
 void Spawn(double at){string word=DeckWord(Spec,spawnIndex,Cleared);for(int attempt=1;attempt<20&&Targets.Any(t=>t.Word[0]==word[0]);attempt++)word=DeckWord(new(){Mode=Spec.Mode,Language=Spec.Language,Scope=Spec.Scope,CustomKeys=Spec.CustomKeys,Seed=Spec.Seed+attempt*37},spawnIndex,Cleared);
  // A 5-letter word at Standard gets 6+5*1.4=13 seconds, clamped to 8..30.
  double life=Math.Clamp(6.0+(word.Length*(Difficulty==0?2.2:Difficulty==1?1.4:.9)),8,30);
  // A 5-letter Beginner zombie word in wave 1 gets 13+12=25 seconds; later waves take off up to 5
  // seconds.
  if(IsZombie)life=Math.Clamp(13.0+(word.Length*(Difficulty==0?2.4:Difficulty==1?1.8:1.3))-Math.Min(5,Wave-1),16,80);
  else if(word.Length>12)life=Math.Clamp(8.0+(word.Length*(Difficulty==0?2.2:1.3)),20,80);if(Spec.Mode=="Memory Trail"){RevealUntil=at+Math.Max(2,4-Difficulty*.6);life+=RevealUntil-at;}
  // Takes the first lane whose centre is not within .01 of a live target; First throws when every
  // lane is taken.
  int id=++spawnIndex;int lane=Enumerable.Range(0,Capacity).First(i=>Targets.All(t=>Math.Abs(t.X-((i+.5)/Capacity))>.01));
  // In Zombie mode every fourth id is a Brute worth 100 bonus points. Id equals DeckWord's
  // index+1, so it lines up with DeckWord's boss words.
  Targets.Add(new(){Id=id,Word=word,Born=at,Deadline=at+life,X=(lane+.5)/Capacity,Brute=IsZombie&&id%4==0});}
 public void Tick(double elapsed)
 {
  if(Finished)return; if(!double.IsFinite(elapsed))throw new ArgumentException("Invalid game time.");
  // The clock is clamped to 0..Spec.Seconds and never moves backward.
  double target=Math.Max(Elapsed,Math.Min(Spec.Seconds,Math.Max(0,elapsed)));
  if(IsZombie)
  {
   var nearest=Targets.OrderBy(t=>t.Deadline).FirstOrDefault();
   // Only the earliest deadline is checked: the clock stops at that breach and the game ends at
   // once, so any other overdue targets are not counted.
   if(nearest is not null&&nearest.Deadline<=target)
   {
    Elapsed=nearest.Deadline;LastBreach=Copy(nearest);Targets.Remove(nearest);Missed++;Combo=0;if(!MissedWords.Contains(nearest.Word))MissedWords.Add(nearest.Word);SelectedId=null;Prefix="";Finished=true;TargetMissed?.Invoke(nearest);return;
   }
  }
  Elapsed=target;
  // ToList copies the overdue set so that Remove does not change the sequence being enumerated.
  foreach(var t in Targets.Where(t=>t.Deadline<=Elapsed).ToList())
  {
   Targets.Remove(t);Missed++;Combo=0;if(!MissedWords.Contains(t.Word))MissedWords.Add(t.Word);if(SelectedId==t.Id){SelectedId=null;Prefix="";}TargetMissed?.Invoke(t);
  }
  if(Lives==0||Elapsed>=Spec.Seconds){Finished=true;return;}
  // Memory Trail spawns only when the screen is empty and ignores nextSpawn.
  if(Spec.Mode=="Memory Trail"){if(Targets.Count==0)Spawn(Elapsed);return;}
  // While the lanes are full, nextSpawn keeps moving forward, so a freed lane does not spawn the
  // instant it opens.
  if(nextSpawn<=Elapsed&&Targets.Count<Capacity){Spawn(Elapsed);nextSpawn=Elapsed+SpawnGap;}else if(Targets.Count>=Capacity&&nextSpawn<Elapsed)nextSpawn=Elapsed+SpawnGap;
 }
 public bool Insert(char c,double elapsed)
 {
  // A key is rejected when the game is finished, during a reveal, for control characters other
  // than tab and newline, and for whitespace when no target is selected.
  Tick(elapsed);if(Finished||Revealing||(char.IsControl(c)&&(c!='\t'&&c!='\n'))||(char.IsWhiteSpace(c)&&SelectedId is null))return false;
  if(SelectedId is null&&Targets.Where(t=>t.Word[0]==c).OrderBy(t=>t.Deadline).FirstOrDefault() is{} autoSelect)SelectedId=autoSelect.Id;
  // The wrong key still counts as an attempt. Attempted receives the expected character, clamped
  // to the word's last letter.
  var t=Current;if(t is null)return false;bool ok=Prefix.Length<t.Word.Length&&t.Word[Prefix.Length]==c;Attempts++;Attempted?.Invoke(t.Word[Math.Min(Prefix.Length,t.Word.Length-1)],ok);
  if(!ok){Errors++;Combo=0;return false;}
  // A correct key locks the selection onto this target.
  SelectedId=t.Id;Prefix+=c;Combo++;BestCombo=Math.Max(BestCombo,Combo);
  if(Prefix.Length==t.Word.Length)
  {
   // A 6-letter word with combo 10 at Standard scores 60+20+10=90, plus 100 for a Brute; the combo
   // bonus is capped at 100.
   Cleared++;Score+=t.Word.Length*10+Math.Min(100,Combo*2)+(Difficulty*10)+(t.Brute?100:0);Targets.Remove(t);SelectedId=null;Prefix="";WordCleared?.Invoke(t);
   // Outside Memory Trail, a clear only spawns at once when it empties the screen, and nextSpawn
   // is never moved earlier.
   if(Spec.Mode=="Memory Trail")Spawn(Elapsed);else if(Targets.Count==0){Spawn(Elapsed);nextSpawn=Math.Max(nextSpawn,Elapsed+SpawnGap);}
  }return true;
 }
 /// <summary>
 /// Backspace keeps the selection but breaks the combo.
 /// </summary>
 public void Backspace(){if(!Finished&&Prefix.Length>0){Prefix=Prefix[..^1];Combo=0;}}
 public void ReleaseTarget(){if(Finished)return;if(Prefix.Length>0)Combo=0;SelectedId=null;Prefix="";}
 public void Hint(){if(Spec.Mode=="Memory Trail"&&!Finished){Hints++;RevealUntil=Elapsed+2;}}
 public void Stop(){Finished=true;}
 /// <summary>
 /// 12 cleared at 98% earns 3 stars, 7 at 95% earns 2, and under 3 cleared earns 0. 20 cleared with
 /// score 1500 earns 40+15=55 coins, capped at 100.
 /// </summary>
 public ArcadeResult Result()=>new(){Spec=Spec,Score=Score,Cleared=Cleared,Missed=Missed,Attempts=Attempts,Errors=Errors,BestCombo=BestCombo,DurationSeconds=(int)Math.Ceiling(Elapsed),Completed=Elapsed>=Spec.Seconds&&Lives>0,PlayerDefeated=PlayerDefeated,Recovered=Recovered,Hints=Hints,Stars=Cleared<3?0:(Accuracy>=98&&Cleared>=12?3:Accuracy>=95&&Cleared>=7?2:1),Coins=Cleared==0?0:Math.Min(100,Cleared*2+Score/100),MissedWords=MissedWords.ToList()};
 /// <summary>
 /// Builds a new WordTarget so that snapshots and LastBreach do not share the live objects.
 /// </summary>
 static WordTarget Copy(WordTarget t)=>new(){Id=t.Id,Word=t.Word,Born=t.Born,Deadline=t.Deadline,X=t.X,Brute=t.Brute};
 public static readonly string[] Modes={"Meteor Defence","Balloon Pop","Memory Trail",ZombieMode};
 public ArcadeSnapshot Snapshot()=>new(){Spec=Spec,Elapsed=Elapsed,Attempts=Attempts,Errors=Errors,Cleared=Cleared,Missed=Missed,Score=Score,Combo=Combo,BestCombo=BestCombo,SpawnIndex=spawnIndex,SelectedId=SelectedId,Prefix=Prefix,NextSpawn=nextSpawn,RevealUntil=RevealUntil,Hints=Hints,Targets=Targets.Select(Copy).ToList(),MissedWords=MissedWords.ToList()};
 public static ArcadeEngine Resume(ArcadeSnapshot s)
 {
  // Persistence crosses a trust boundary: only an internally consistent game state may resume.
  if(s==null||s.Spec is null||s.Targets is null||s.MissedWords is null||s.Prefix is null||!double.IsFinite(s.Elapsed)
   ||s.Elapsed<0||s.Elapsed>s.Spec.Seconds
   ||s.Attempts<0||s.Errors<0||s.Errors>s.Attempts||s.Cleared<0||s.Missed<0||s.Missed>5||s.Score<0||s.Combo<0
   ||s.BestCombo<s.Combo||s.BestCombo>s.Attempts||s.Hints<0||s.SpawnIndex<0||!double.IsFinite(s.NextSpawn)||!double.IsFinite(s.RevealUntil)
   ||s.Targets.Count>4||s.Targets.Select(t=>t?.Id).Distinct().Count()!=s.Targets.Count
   ||s.Targets.Any(t=>t==null||string.IsNullOrEmpty(t.Word)||t.Word.Length>64||!double.IsFinite(t.Born)||!double.IsFinite(t.Deadline)||!double.IsFinite(t.X)||t.Born<0||t.Born>s.Elapsed||t.Deadline<=t.Born||t.Id<=0||t.Id>s.SpawnIndex)
   ||(s.SelectedId is{} selectedId&&s.Targets.All(t=>t.Id!=selectedId))||(s.Prefix.Length>0&&s.SelectedId is null))throw new ArgumentException("Invalid saved game.");
  // The constructor validates the spec again and spawns a fresh word, so Targets is cleared and
  // refilled, and the initializer replaces the spawnIndex the constructor advanced.
  var e=new ArcadeEngine(s.Spec){Elapsed=s.Elapsed,Attempts=s.Attempts,Errors=s.Errors,Cleared=s.Cleared,Missed=s.Missed,Score=s.Score,Combo=s.Combo,BestCombo=s.BestCombo,spawnIndex=s.SpawnIndex,SelectedId=s.SelectedId,Prefix=s.Prefix,nextSpawn=s.NextSpawn,RevealUntil=s.RevealUntil,Hints=s.Hints,Recovered=true};e.Targets.Clear();e.Targets.AddRange(s.Targets.Select(Copy));e.MissedWords.AddRange(s.MissedWords);
  // These checks need Capacity, MaxLives and Current, which exist only on a built engine; Brute
  // targets must be zombie ids divisible by 4.
  if(e.Targets.Count>e.Capacity||e.Missed>e.MaxLives||e.Targets.Any(t=>t.X<0||t.X>1||(t.Brute&&(!e.IsZombie||t.Id%4!=0)))||e.Prefix.Length>(e.Current?.Word.Length??0)||(e.Current!=null&&!e.Current.Word.StartsWith(e.Prefix,StringComparison.Ordinal)))throw new ArgumentException("Invalid word prefix or targets.");
  // Finished is recomputed from the restored lives and clock, not read from the save.
  e.Finished=e.Lives==0||e.Elapsed>=e.Spec.Seconds;
  return e;
 }
 public static string DeckWord(ArcadeSpec spec,int index,int cleared=0)
 {
  // A non-null GameLearning.Target result is used as is.
  if(GameLearning.Target(spec,index) is{} targeted)return targeted;
  // The seed comes from Seed plus index*7919, so the same spec and index give the same word; in
  // Zombie mode every fourth index draws a boss word.
  var r=new Random(spec.Seed+index*7919);string keys=spec.CustomKeys;bool boss=spec.Mode==ZombieMode&&(index+1)%4==0;
  if(spec.Scope=="Home row")keys=spec.Language=="Urdu"?"اسدفجکل":spec.Language=="Numeric"?"456":"asdfghjkl";
  // Length is 9..12 for bosses, 3+cleared/3 capped at 9 in Memory Trail (9 cleared gives 6), and
  // 3..5 otherwise; with no non-whitespace keys it throws.
  if(spec.Scope=="Custom keys"||spec.Scope=="Home row"){var chars=keys.Where(c=>!char.IsWhiteSpace(c)).Distinct().ToArray();if(chars.Length==0)throw new ArgumentException("Enter at least one practice key.");int n=boss?r.Next(9,13):spec.Mode=="Memory Trail"?Math.Min(9,3+cleared/3):r.Next(3,6);return new string(Enumerable.Range(0,n).Select(_=>chars[r.Next(chars.Length)]).ToArray());}
  // Bosses join two 5-digit numbers into 10 digits, Symbols gives a form like 42.07, and otherwise
  // it returns 100..9999.
  if(spec.Language=="Numeric")return boss?r.Next(10000,99999)+""+r.Next(10000,99999):spec.Scope=="Symbols"?$"{r.Next(10,100)}.{r.Next(100):00}":r.Next(100,10000).ToString(System.Globalization.CultureInfo.InvariantCulture);
  if(spec.Mode==ZombieMode){var horrible=(boss?(spec.Language=="Urdu"?"خوبصورت معلومات ذمہداری خوداعتمادی کامیابیاں شہزادیاں شخصیات ضروریات مہربانی خوشخبری نوجوانوں رہنمائی":"determination imagination extraordinary communication responsibility achievement understanding perseverance concentration confidence"):(spec.Language=="Urdu"?"علم قلم کتاب سبق دوست خوشی گھر وقت نام کام بات سوال جواب روشن سفر سکول محنت استاد":"learn calm focus type river cloud bright green brave story skill dream grow star moon")).Split(' ');return horrible[r.Next(horrible.Length)];}
  if(spec.Scope=="Symbols"){string[] symbols=spec.Language=="Urdu"?new[]{"کیا؟","جی،","اُردُو","۱۲۳","درست۔","اچھا!","۹۸٪"}:new[]{"<>?","a+b","x=y","[42]","{ok}","a/b","x!=0","@home","a_b","1.25"};return symbols[r.Next(symbols.Length)];}
  var words=(spec.Language=="Urdu"?"علم قلم کتاب سبق دوست خوشی گھر وقت نام کام بات سوال جواب روشن سفر سکول محنت استاد":"learn calm focus type river cloud bright green brave rhythm story skill dream grow star moon").Split(' ');return words[r.Next(words.Length)];
 }
}
