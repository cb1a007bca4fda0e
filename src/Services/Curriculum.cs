/*
 * Builds the full lesson list. It starts from LessonService's lessons, tags each with a language
 * and cleans its text, then appends generated per-key English and Urdu drills, fixed passages, and
 * control-key sequence lessons, all numbered on from the highest existing Id. The remaining
 * helpers produce seeded random passages, level-scaled campaign session specs, seeds and start
 * dates for daily, weekly and monthly periods, and drill text built from a profile's worst
 * mistakes.
 */
using System.Globalization;
using System.Text.Json;
using VelreRa.Models;
namespace VelreRa.Services;

public static class Curriculum
{
    public static List<Lesson> All()
    {
        var list = LessonService.GetLessons();
        // Titles starting with "Urdu" become Urdu; otherwise a RequiredWpm of 0 marks the lesson
        // Numeric, and anything else is English. Clean is applied here so base lessons use the
        // same plain punctuation as the added ones.
        foreach (var l in list) { l.Language = l.Title.StartsWith("Urdu") ? "Urdu" : (l.RequiredWpm == 0 ? "Numeric" : "English"); l.Text = Clean(l.Text); }
        // New Ids continue after the largest existing Id; Max throws if GetLessons returns an
        // empty list.
        int next = list.Max(x => x.Id)+1;
        // Each printable key yields two drills: one on its unshifted character, and one mixing its
        // shifted and unshifted characters. FocusKeys holds the key Id, with a "Shift + " prefix
        // for the second drill.
        foreach (var k in KeyboardCatalog.Printable)
        {
            Add($"Key {k.Normal} • {k.Finger}", "English • Every key", Repeat($"{k.Normal} {k.Normal}{k.Normal} {k.Normal} {k.Normal}",5), "English", k.Id);
            Add($"Shift + {k.Normal} → {k.Shift}", "English • Shift & symbols", Repeat($"{k.Shift} {k.Normal}{k.Shift} {k.Shift}{k.Shift}",5), "English", "Shift + "+k.Id);
        }
        // Only keys that have an Urdu mapping get Urdu drills; u[0] is used as the unshifted
        // character and u[1] as the shifted one.
        foreach (var k in KeyboardCatalog.Printable) if (KeyboardCatalog.Urdu.TryGetValue(k.Id,out var u))
        {
            Add($"اردو • {u[0]} ({k.Normal})", "Urdu • ہر حرف", Repeat($"{u[0]} {u[0]}{u[0]} {u[0]}",5), "Urdu", k.Id);
            Add($"اردو Shift • {u[1]}", "Urdu • شفٹ اور اعراب", Repeat($"{u[1]} {u[0]}{u[1]} {u[1]}",5), "Urdu", "Shift + "+k.Id);
        }
        Add("اردو حروف کا مکمل جائزہ","Urdu • الفاظ","ا آ ب پ ت ٹ ث ج چ ح خ د ڈ ذ ر ڑ ز ژ س ش ص ض ط ظ ع غ ف ق ک گ ل م ن ں و ؤ ہ ھ ء ئ ی ے","Urdu");
        Add("اردو اعداد • AltGr + number","Urdu • اعداد","۰ ۱ ۲ ۳ ۴ ۵ ۶ ۷ ۸ ۹ ۱۰ ۲۵ ۵۰ ۱۰۰ ۲۵۰ ۱۰۰۰","Urdu", "AltGr + number row");
        Add("اردو رموز","Urdu • رموز","کیا آپ تیار ہیں؟ جی ہاں، ہم درست لکھتے ہیں۔ رفتار: ۲۵؛ درستگی: ۹۸٪۔","Urdu");
        Add("اردو دفتر","Urdu • دفتر","محترم استاد، براہ کرم آج کی رپورٹ مکمل کریں۔ طلبہ روزانہ مشق کرتے ہیں اور اعتماد کے ساتھ درست لکھنا سیکھتے ہیں۔","Urdu");
        Add("اردو کہانی","Urdu • کہانیاں","ایک طالب علم روزانہ تھوڑی سی مشق کرتا تھا۔ اس نے پہلے درستگی سیکھی، پھر اس کی رفتار بہتر ہوئی۔ محنت اور توجہ کامیابی کا راستہ ہیں۔","Urdu");
        Add("اردو پیراگراف","Urdu • مہارت","ہم علم حاصل کرتے ہیں تاکہ اپنی زندگی بہتر بنا سکیں۔ آرام دہ انداز میں بیٹھیں، سکرین دیکھیں، اور اپنی انگلیوں کو صحیح جگہ پر رکھیں۔","Urdu");
        Add("All ASCII symbols","English • Complete keyboard","! @ # $ % ^ & * ( ) _ + - = [ ] { } \\ | ; : ' \" , . < > / ? ~ `");
        Add("Tabs and new lines","English • Documents","Name\tScore\tResult\nAyesha\t98\tPass\nAli\t95\tPass");
        Add("Left-hand practice","English • One hand","a sad dad sees a red dress a safe area a few stars a great cave");
        Add("Right-hand practice","English • One hand","jolly milk moon minimum onion hill jump pink you look up");
        Add("Digital citizenship","Life skills • Safe computing","Keep passwords private. Ask a trusted adult before sharing personal information. Check facts, respect others, and report unsafe messages.");
        Add("Files and folders","Life skills • Computing","Save your document with a clear name. Create a folder for your work. Keep a backup and check the file before sending it.");
        Add("Online information","Life skills • Computing","Read a claim carefully, compare reliable sources, check the date, and separate evidence from opinion.");

        // Each row is the key sequence for one control-key lesson, matched by index to the five
        // titles in the loop below.
        string[][] categories = [
            ["Tab","Return","Back","Escape","Space","Left","Right","Up","Down","Home","End","Prior","Next","Insert","Delete"],
            ["LeftShift","RightShift","Capital","LeftCtrl","RightCtrl","LeftAlt","RightAlt","NumLock","Apps","Scroll","Pause"],
            Enumerable.Range(1,12).Select(i=>"F"+i).ToArray(),
            ["Ctrl+A","Ctrl+C","Ctrl+V","Ctrl+X","Ctrl+Z","Ctrl+S","Ctrl+F","Ctrl+P"],
            ["NumPad7","NumPad8","NumPad9","Divide","NumPad4","NumPad5","NumPad6","Multiply","NumPad1","NumPad2","NumPad3","Subtract","NumPad0","Decimal","Add","Return"]
        ];
        // These lessons are driven by KeySequence, and Text holds one 'x' per key so its length
        // equals the sequence length, e.g. 12 for the F1–F12 row. Only index 4, the NumPad row, is
        // Numeric.
        for (int i=0;i<categories.Length;i++) list.Add(new Lesson{Id=next++,Title=new[]{"Navigation keys","Modifier keys","Function keys F1–F12","Safe shortcut simulator","Physical NumPad challenge"}[i],Category="Keyboard Lab • Control keys",Language=i==4?"Numeric":"English",KeySequence=categories[i].ToList(),Text=new string('x',categories[i].Length),RequiredWpm=0,RequiredAccuracy=85});
        // ToList snapshots the matching lessons before the loop, so adding to list does not change
        // the collection being enumerated. Every English lesson with a key sequence gets an Urdu
        // copy; the Numeric NumPad lesson is not copied.
        foreach (var l in list.Where(l=>l.KeySequence.Count>0 && l.Language=="English").ToList()) list.Add(new Lesson{Id=next++,Title="اردو • "+l.Title,Category="Urdu • کنٹرول کیز",Language="Urdu",Text=l.Text,KeySequence=l.KeySequence.ToList(),RequiredWpm=0,RequiredAccuracy=85});
        return list;

        // The local function shares list and next with All, so each call takes the next Id. Urdu
        // needs 5 WPM, Numeric 0, and anything else 10, all at 90% accuracy.
        void Add(string title,string category,string text,string language="English",string focus="")
        {
            list.Add(new Lesson{Id=next++,Title=title,Category=category,FocusKeys=focus,Text=text,Language=language,RequiredWpm=language=="Urdu"?5:(language=="Numeric"?0:10),RequiredAccuracy=90});
        }
    }
    /// <summary>
    /// After SessionEngine.Normalize, dashes, curly quotes and bullets are mapped to ASCII
    /// characters that can be typed on a standard keyboard.
    /// </summary>
    public static string Clean(string s)=>SessionEngine.Normalize(s).Replace('—','-').Replace('–','-').Replace('’','\'').Replace('‘','\'').Replace('“','"').Replace('”','"').Replace('•','-');
    /// <summary>
    /// Joins n copies with single spaces, e.g. Repeat("ab",3) gives "ab ab ab".
    /// </summary>
    public static string Repeat(string s,int n)=>string.Join(" ",Enumerable.Repeat(s,n));
    public static readonly string[] Games={"Car Race","Bike Race","Space Mission","Treasure Islands","Boss Arena","Meteor Guard","Word Garden","Rhythm Runner","Code Quest","Number Dash"};
    /// <summary>
    /// The same seed, language and word count give the same sequence from Random. Numeric words are
    /// 1–99998, and about one in three gets two decimals, e.g. "4821.07", formatted with the
    /// invariant culture. Any language other than Urdu or Numeric uses the English corpus.
    /// </summary>
    public static string Passage(string language,int seed,int words=120)
    {
        var r=new Random(seed);
        if(language=="Numeric") return string.Join(" ",Enumerable.Range(0,words).Select(_=>r.Next(1,99999).ToString(CultureInfo.InvariantCulture)+(r.Next(3)==0?"."+r.Next(100).ToString("00"):"")));
        var corpus=(language=="Urdu"
            ? "علم محنت کتاب قلم طالب استاد سکول گھر خوشی درست رفتار مشق توجہ اعتماد کامیابی سبق وقت دوست آرام زندگی روشن سفر کہانی سوال جواب"
            : "learn practice steady rhythm calm focus bright journey garden river mountain explore puzzle courage student teacher keyboard fingers accuracy progress story future create discover").Split(' ');
        return string.Join(" ",Enumerable.Range(0,words).Select(_=>corpus[r.Next(corpus.Length)]));
    }
    /// <summary>
    /// Levels 1–88 fall into tracks of ten with stages 1–10, e.g. level 37 gives "Capital / Shift"
    /// stage 7 in "Word Garden" (index 36 % 10). Levels 81–88 are "Office &amp; code" stages 1–8,
    /// and 89–100 are "Full keyboard" stages 1–12.
    /// </summary>
    public static SessionSpec Campaign(int level,string language)
    {
        level=Math.Clamp(level,1,100);
        string[] tracks={"Home row","Upper row","Lower row","Capital / Shift","Numbers","Symbols","Words","Sentences","Office & code"};
        string track=level>=89?"Full keyboard":tracks[(level-1)/10];
        int stage=level>=89?level-88:(level-1)%10+1;
        var s=GameLearning.Build(Games[(level-1)%Games.Length],language,track,stage);
        s.CampaignLevel=level;
        s.GameCourseTrack="";
        s.GameCourseStage=0;
        s.LimitSeconds=180;
        s.Mode=$"Campaign {level} • {track}";
        // At level 50, English needs 24 WPM, Urdu 11.5, and Numeric 160 KPM. Accuracy rises from
        // 85 at level 1 to 97 at level 100.
        s.RequiredWpm=language=="Numeric"?0:(language=="Urdu"?4+level*.15:8+level*.32);
        s.RequiredKpm=language=="Numeric"?60+level*2:0;
        s.RequiredAccuracy=85+Math.Min(13,level/8);return s;
    }
    /// <summary>
    /// A weekly seed is ISO year × 100 + ISO week, a monthly seed is year × 100 + month, and any
    /// other period gives year × 10000 + month × 100 + day.
    /// </summary>
    public static int PeriodSeed(string period,DateTime today)=>period switch
    {
        "Weekly"=>ISOWeek.GetYear(today)*100+ISOWeek.GetWeekOfYear(today),
        "Monthly"=>today.Year*100+today.Month,_=>today.Year*10000+today.Month*100+today.Day
    };
    /// <summary>
    /// (DayOfWeek + 6) % 7 is 0 on Monday and 6 on Sunday, so a weekly period starts on Monday. A
    /// monthly period starts on the 1st, and any other period starts on today's date.
    /// </summary>
    public static DateTime PeriodStart(string period,DateTime today)=>period switch
    {
        "Weekly"=>today.Date.AddDays(-(((int)today.DayOfWeek+6)%7)),
        "Monthly"=>new DateTime(today.Year,today.Month,1),_=>today.Date
    };
    /// <summary>
    /// Single-character keys are ranked by mistake rate, dividing by attempts with a floor of 1,
    /// while words and patterns are ranked by raw count; the top 8, 8 and 6 for the language are
    /// joined and repeated 8 times. With no mistakes, a 60-word passage from seed 42 is returned.
    /// </summary>
    public static string Smart(StudentProfile p,string language)
    {
        var chars=p.KeyMistakes.Where(x=>x.Key.Length==1&&GameLearning.InLanguage(x.Key,language)).OrderByDescending(x=>(double)x.Value/Math.Max(1,p.KeyAttempts.GetValueOrDefault(x.Key))).Take(8).Select(x=>x.Key);
        var words=p.WordMistakes.Where(x=>GameLearning.InLanguage(x.Key,language)).OrderByDescending(x=>x.Value).Take(8).Select(x=>x.Key);
        var pats=p.PatternMistakes.Where(x=>GameLearning.InLanguage(x.Key,language)).OrderByDescending(x=>x.Value).Take(6).Select(x=>x.Key);
        var source=string.Join(" ",chars.Concat(words).Concat(pats));
        return string.IsNullOrWhiteSpace(source)?Passage(language,42,60):Repeat(source,8);
    }
}
