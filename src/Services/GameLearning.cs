using VelreRa.Models;
namespace VelreRa.Services;

public sealed record KeyCoverage(int Total,int Practiced,int Strong);
/// <summary>
/// The game course: twelve stages per track, built from the FingerCourse stages and lessons that
/// already exist, plus the arcade scopes that ArcadeEngine's deck does not serve.
/// </summary>
public static class GameLearning
{
    /// <summary>
    /// Each source names a FingerCourse stage id or English group, or a lesson title or category
    /// prefix. A language uses the sources it has content for; Numeric uses the NumPad ones.
    /// </summary>
    static readonly (string Track,string[] Sources)[] Course=[
        ("Home row",["1 · Home row","Foundation","Beginner • Home Row","Urdu Home Familiarity","numpad-home","NumPad Home 4 5 6"]),
        ("Upper row",["2 · Upper row","Beginner • Top Row","numpad-upper","NumPad Upper 7 8 9"]),
        ("Lower row",["3 · Lower row","Beginner • Bottom Row","numpad-lower","NumPad Lower 1 2 3"]),
        ("Capital / Shift",["5 · Shift & symbols","Intermediate • Mechanics"]),
        ("Numbers",["4 · Numbers & punctuation","Intermediate • Numbers","urdu-altgr-numbers","Urdu • اعداد","numpad-zero-decimal","NumPad Zero","Decimal Entry"]),
        ("Symbols",["shift-number-symbols","shift-punctuation","Intermediate • Symbols","All ASCII symbols","Urdu • رموز","numpad-operators","Data Entry • Calculator"]),
        ("Words",[]),
        ("Sentences",["Speed Training","Applied","Urdu • Intermediate","Urdu • کہانیاں","Urdu • Expert","Urdu • مہارت"]),
        ("Office & code",["Office","Coding","Urdu • Professional","Urdu • دفتر","Data Entry • Accounting","Data Entry • Professional"]),
        ("Full keyboard",["7 · Document skills","all-base-keys","all-shift-keys","mixed-layer-review","urdu-altgr-letters","urdu-altgr-shift","Assessment","Master Assessment","numpad-review"]),
        ("Function keys",["Function keys F1–F12","function-left","function-right"]),
        ("Physical NumPad",["Physical NumPad challenge"])];
    static readonly List<Lesson> Lessons=Curriculum.All();
    static readonly Dictionary<string,string> EnglishGroup=FingerCourse.Stages("English").ToDictionary(s=>s.Id,s=>s.Group);
    public static IReadOnlyList<string> Tracks(string language)=>Course.Select(c=>c.Track).ToList();
    public static bool IsControlTrack(string track)=>track is "Function keys" or "Physical NumPad";
    public static string Title(string game,string track,int stage)=>$"{game} • {track} • Stage {stage:00}";
    public static SessionSpec Build(string game,string language,string track,int stage)
    {
        bool numeric=language=="Numeric";int t=Array.FindIndex(Course,c=>c.Track==track);
        // Urdu stages carry Urdu group names, so groups are matched through the English stage with
        // the same id. Key sequences are the same in every language and serve all three. The
        // sources take turns: the first item of each, then the second, and so on.
        var pool=Course[t].Sources.SelectMany(name=>
            FingerCourse.Stages(language).Where(s=>(s.KeySequence.Count>0||s.Numeric==numeric)&&(s.Id==name||EnglishGroup.GetValueOrDefault(s.Id)==name)).Select(s=>(Text:s.PracticeText,Keys:s.KeySequence))
            .Concat(Lessons.Where(l=>(l.KeySequence.Count>0||l.Language==language)&&(l.Title==name||l.Category.StartsWith(name,StringComparison.Ordinal))).Select(l=>(Text:l.Text,Keys:(IReadOnlyList<string>)l.KeySequence)))
            .Select((item,i)=>(i,item))).OrderBy(x=>x.i).Select(x=>x.item).ToList();
        // Words, and a track with nothing for the language, use passages that grow by six words a
        // stage.
        if(pool.Count==0)pool=Enumerable.Range(1,12).Select(i=>(Curriculum.Passage(language,t*12+i,6+6*i),(IReadOnlyList<string>)[])).ToList();
        // Past the end of a short pool the stages cycle through it again, one repetition longer
        // each pass while the text stays within about 400 characters.
        var (text,keys)=pool[(stage-1)%pool.Count];int reps=Math.Clamp(400/Math.Max(1,text.Length),1,1+(stage-1)/pool.Count);
        var sequence=Enumerable.Repeat(keys,reps).SelectMany(k=>k).ToList();
        return new SessionSpec{Game=game,Language=language,GameCourseTrack=track,GameCourseStage=stage,Mode=Title(game,track,stage),RequiredAccuracy=90,KeySequence=sequence,Text=sequence.Count>0?new string('x',sequence.Count):Curriculum.Repeat(text,reps)};
    }
    /// <summary>
    /// Attempts are keyed by the expected character, so physical "key:..." entries never match.
    /// </summary>
    public static KeyCoverage Coverage(StudentProfile p,string language)
    {
        var chars=(language=="Urdu"?KeyboardCatalog.Urdu.Values.SelectMany(v=>v).Where(v=>v.Length==1&&v is not("\u200C" or "\u200D")):KeyboardCatalog.Printable.SelectMany(k=>new[]{k.Normal,k.Shift})).Append(" ").Distinct().ToList();
        int Attempts(string c)=>p.KeyAttempts.GetValueOrDefault(c);
        return new(chars.Count,chars.Count(c=>Attempts(c)>0),chars.Count(c=>Attempts(c)>=10&&Attempts(c)-p.KeyMistakes.GetValueOrDefault(c)>=.95*Attempts(c)));
    }
    /// <summary>
    /// For Urdu, one non-ASCII character is enough to keep a word. For English, every character
    /// must be ASCII. Numeric keeps digits and the keypad's . + - * /.
    /// </summary>
    public static bool InLanguage(string text,string language)=>language switch
    {
        "Urdu"=>text.Any(c=>c>127),"Numeric"=>text.All(c=>char.IsAsciiDigit(c)||".+-*/".Contains(c)),_=>text.All(c=>c<127)
    };
    public static IReadOnlyList<string> ArcadeScopes(string language)=>["Words","Home row","Custom keys","Symbols","Sentences","Space / Enter / Tab"];
    public static string? Target(ArcadeSpec spec,int index)
    {
        // Six corpus words stay under the 64 characters that ArcadeEngine.Resume accepts.
        if(spec.Scope=="Sentences")return Curriculum.Passage(spec.Language,spec.Seed+index*7919,6);
        if(spec.Scope!="Space / Enter / Tab")return null;
        // Runs of the A key's letter (a, or ا in Urdu) joined by Space, Enter or Tab, so the target
        // never starts with white space.
        var r=new Random(spec.Seed+index*7919);string a=FingerCourse.KeyOutput(spec.Language,"A");
        return string.Concat(Enumerable.Range(0,4).Select(i=>(i==0?"":" \n\t"[r.Next(3)].ToString())+string.Concat(Enumerable.Repeat(a,r.Next(1,4)))));
    }
    public static string Display(string text)=>new(text.Select(c=>c switch{' '=>'␣','\n'=>'↵','\t'=>'⇥',_=>c}).ToArray());
}
