/*
 * Describes a US-style keyboard as rows of keys, each with its key id, unshifted and shifted
 * labels, a finger and a relative size, and adds an Urdu table giving four characters per key.
 * Translate turns a key id plus modifier state into the text it types. Hint goes the other way,
 * from a character to the key, finger and modifiers that produce it, using the numeric pad, the
 * Urdu table or the Latin labels depending on the language. The Urdu lookups take their finger
 * from Rows, so every Urdu key id must also exist there.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelreRa.Services;

/// <summary>
/// Shift is empty for keys with no shifted label; Finger holds one of the FingerNames strings;
/// Units is the key's relative size, 1 unless given, as with Space at 6.
/// </summary>
public record KeyInfo(string Id, string Normal, string Shift, string Finger, double Units=1);
/// <summary>
/// Shift and AltGr say which modifiers must be held; an empty Id means no key was found, and Finger
/// then carries a message instead.
/// </summary>
public record KeyHint(string Id, string Finger, bool Shift=false, bool AltGr=false);
public static class KeyboardCatalog
{
    /// <summary>
    /// Line turns the digits '0' to '8' into positions in this array, so its order defines the
    /// finger codes: 0 is the left pinky, 4 the thumb, 8 the right pinky.
    /// </summary>
    public static readonly string[] FingerNames={"Left pinky","Left ring","Left middle","Left index","Thumb","Right index","Right middle","Right ring","Right pinky"};
    /// <summary>
    /// Builds eight rows in order: function keys, digits, Q row, A row, Z row, modifiers with
    /// Space, navigation, and numeric pad. Hint and Printable rely on the first six and first five
    /// rows, and on the pad row being last.
    /// </summary>
    static List<List<KeyInfo>> Build()
    { var rows=new List<List<KeyInfo>>{
      new(){new KeyInfo("Escape","Esc","","Left pinky"),new KeyInfo("F1","F1","","Left pinky"),new KeyInfo("F2","F2","","Left ring"),new KeyInfo("F3","F3","","Left middle"),new KeyInfo("F4","F4","","Left index"),new KeyInfo("F5","F5","","Left index"),new KeyInfo("F6","F6","","Right index"),new KeyInfo("F7","F7","","Right index"),new KeyInfo("F8","F8","","Right middle"),new KeyInfo("F9","F9","","Right ring"),new KeyInfo("F10","F10","","Right pinky"),new KeyInfo("F11","F11","","Right pinky"),new KeyInfo("F12","F12","","Right pinky"),new KeyInfo("Snapshot","PrtSc","","Right pinky"),new KeyInfo("Scroll","ScrLk","","Right pinky"),new KeyInfo("Pause","Pause","","Right pinky")},
      Line("Oem3 D1 D2 D3 D4 D5 D6 D7 D8 D9 D0 OemMinus OemPlus","`1234567890-=","~!@#$%^&*()_+","0012335567888")};
      // rows[^1] is whichever row was added most recently, so each Add or Insert must come
      // straight after the rows.Add it belongs to. Here it is the digit row, which gets Backspace
      // at its end.
      rows[^1].Add(new KeyInfo("Back","Backspace","","Right pinky",2)); rows.Add(Line("Q W E R T Y U I O P OemOpenBrackets OemCloseBrackets Oem5","qwertyuiop[]\\","QWERTYUIOP{}|","0123355678888"));
      rows[^1].Insert(0,new KeyInfo("Tab","Tab","","Left pinky",1.5)); rows.Add(Line("A S D F G H J K L Oem1 OemQuotes","asdfghjkl;'","ASDFGHJKL:\"","01233556788"));
      rows[^1].Insert(0,new KeyInfo("Capital","Caps Lock","","Left pinky",1.8));
      rows[^1].Add(new KeyInfo("Return","Enter","","Right pinky",2)); rows.Add(Line("Z X C V B N M OemComma OemPeriod OemQuestion","zxcvbnm,./","ZXCVBNM<>?","0123355678"));
      rows[^1].Insert(0,new KeyInfo("LeftShift","Shift","","Left pinky",2));
      rows[^1].Add(new KeyInfo("RightShift","Shift","","Right pinky",2.6));
      rows.Add(new(){new KeyInfo("LeftCtrl","Ctrl","","Left pinky",1.5),new KeyInfo("LWin","Win","","Left pinky"),new KeyInfo("LeftAlt","Alt","","Left pinky"),new KeyInfo("Space","Space","","Thumb",6),new KeyInfo("RightAlt","AltGr","","Right pinky",1.5),new KeyInfo("RWin","Win","","Right pinky"),new KeyInfo("Apps","Menu","","Right pinky"),new KeyInfo("RightCtrl","Ctrl","","Right pinky",1.5)});
      rows.Add(new(){new KeyInfo("Insert","Insert","","Right index"),new KeyInfo("Home","Home","","Right middle"),new KeyInfo("Prior","PageUp","","Right ring"),new KeyInfo("Delete","Delete","","Right index"),new KeyInfo("End","End","","Right middle"),new KeyInfo("Next","PageDown","","Right ring"),new KeyInfo("Left","←","","Right index"),new KeyInfo("Down","↓","","Right middle"),new KeyInfo("Up","↑","","Right middle"),new KeyInfo("Right","→","","Right ring")});
      rows.Add(new(){new KeyInfo("NumLock","NumLock","","Right middle"),new KeyInfo("Divide","/","","Right middle"),new KeyInfo("Multiply","*","","Right ring"),new KeyInfo("Subtract","-","","Right pinky"),new KeyInfo("NumPad7","7","","Right index"),new KeyInfo("NumPad8","8","","Right middle"),new KeyInfo("NumPad9","9","","Right ring"),new KeyInfo("Add","+","","Right pinky"),new KeyInfo("NumPad4","4","","Right index"),new KeyInfo("NumPad5","5","","Right middle"),new KeyInfo("NumPad6","6","","Right ring"),new KeyInfo("NumPad1","1","","Right index"),new KeyInfo("NumPad2","2","","Right middle"),new KeyInfo("NumPad3","3","","Right ring"),new KeyInfo("NumPad0","0","","Thumb"),new KeyInfo("Decimal",".","","Right ring"),new KeyInfo("Return","Enter","","Right pinky",1.5)});
      return rows;
    }
    /// <summary>
    /// The three strings must have one character per space-separated id, or indexing throws. In the
    /// digit row, D5 sits at position 5, which is '5', '%' and finger '3', giving "Left index".
    /// </summary>
    static List<KeyInfo> Line(string ids,string normal,string shifted,string fingers)=>
        ids.Split(' ').Select((id,i)=>new KeyInfo(id,normal[i].ToString(),shifted[i].ToString(),FingerNames[fingers[i]-'0'])).ToList();
    /// <summary>
    /// FingerNames is declared above, so it is set before Build calls Line; moving this field above
    /// it would leave FingerNames null.
    /// </summary>
    public static readonly List<List<KeyInfo>> Rows=Build();
    /// <summary>
    /// Each entry holds four strings in a fixed order: plain, Shift, AltGr, and Shift with AltGr.
    /// Translate and Hint both depend on that order.
    /// </summary>
    static Dictionary<string,string[]> BuildUrdu(){var d=new Dictionary<string,string[]>();void Add(string key,string a,string s,string l,string m)=>d[key]=new[]{a,s,l,m};
      // The 26 letter ids are matched by position with the four space-separated lists below, so
      // all the lists must keep the same order and length.
      var ids="Q W E R T Y U I O P A S D F G H J K L Z X C V B N M".Split(' ');var nonLatin="ق و ع ر ت ے ئ ی ہ پ ا س د ف گ ھ ج ک ل ز ش چ ط ب ن م".Split(' ');
      var shift="ﷺ ؤ ؑ ڑ ٹ ۓ ء ٰ ۃ ُ آ ص ڈ ٖ غ ح ض خ ؒ ذ ژ ث ظ ﷽ ں ؐ".Split(' ');var alt="ۥ \u200D ۠ ؓ \u200C \u0601 ٔ ي ه پ أ ۜ د ف گ ھ ۚ ك ۙ ۡ ش ۣ ؕ ب ۨ ۘ".Split(' ');
      var shalt="ڪ ۥ ؑ رضی_اللہ_عنہ ٹ ۦ ٕ ى ة ۗ إ ۪ ڈ ٖ غ ح ۭ خ رحمۃ_اللہ_علیہ ذ ﷻ ث ظ ﷽ ۿ ۢ".Split(' ');
      // Multi-word entries are stored with underscores so that Split keeps each one whole; the
      // underscores are turned back into spaces here.
      for(int i=0;i<ids.Length;i++)d[ids[i]]=new[]{nonLatin[i],shift[i],alt[i],shalt[i].Replace('_',' ')};
      // D0 to D9 type their own digit plainly and with Shift+AltGr; AltGr gives the ten
      // consecutive characters starting at code point 1776.
      var digitShift=new[]{"(","!","@","#","$","٪","ۂ","&","٭",")"};for(int i=0;i<=9;i++)d["D"+i]=new[]{i.ToString(),digitShift[i],((char)(1776+i)).ToString(),i.ToString()};
      Add("Oem3","ٍ","ً","ۤ",".");Add("OemMinus","-","ـ","\u0600","-");Add("OemPlus","ٓ","ۤ","\u0602","=");Add("OemOpenBrackets","ٌ","ٗ","۩","ۖ");Add("OemCloseBrackets","ْ","ّ","٘","]");Add("Oem5","؎","ؔ","؏","\u0603");Add("Oem1","؛",":","“","‘");Add("OemQuotes","'","\"","”","’");Add("OemComma","،","ِ","۫","؍");Add("OemPeriod","۔","َ","ۯ","\u06DD");Add("OemQuestion","/","؟","/","ۛ");
      return d;}
    public static readonly Dictionary<string,string[]> Urdu=BuildUrdu();
    /// <summary>
    /// Space, Return and Tab give whitespace, and NumPad ids give their last character, so
    /// "NumPad7" yields "7". The pad operators take their label from Rows. Any other id uses the
    /// Urdu table, and ids it lacks, such as "F1" or "LeftShift", return null.
    /// </summary>
    public static string Translate(string id,bool shift,bool altGr,bool caps=false)
    { if(id=="Space")return " ";if(id=="Return")return "\n";if(id=="Tab")return "\t";if(id.StartsWith("NumPad"))return id[^1].ToString();if(id is "Decimal" or "Add" or "Subtract" or "Multiply" or "Divide")return Rows.SelectMany(x=>x).First(x=>x.Id==id).Normal;
      // The index is (altGr?2:0)+(shift?1:0), so Shift alone gives 1 and Shift with AltGr gives 3.
      if(!Urdu.TryGetValue(id,out var vals))return null;return vals[(altGr?2:0)+(shift?1:0)];
    }
    public static KeyHint Hint(char c,string language)
    { if(c==' ')return new KeyHint("Space","Thumb");if(c=='\n')return new KeyHint("Return","Right pinky");if(c=='\t')return new KeyHint("Tab","Left pinky");
      // Only ASCII digits map to NumPad keys. A character with no pad key gets the id "", which
      // matches nothing, so the search falls through to the later lookups.
      if(language=="Numeric"){var id=char.IsDigit(c)&&c<128?"NumPad"+c: c=='.'?"Decimal":c=='+'?"Add":c=='-'?"Subtract":c=='*'?"Multiply":c=='/'?"Divide":"";var pad=Rows[^1].FirstOrDefault(k=>k.Id==id);if(pad!=null)return new KeyHint(pad.Id,pad.Finger);}
      // Works out the modifiers from the slot that matched: an odd slot means Shift and slot 2 or
      // higher means AltGr. Slots are checked in ascending order, so a digit stored in both slot 0
      // and slot 3 is reported without modifiers.
      if(language=="Urdu")foreach(var (id,vals) in Urdu){for(int i=0;i<vals.Length;i++)if(vals[i]==c.ToString())return new KeyHint(id,Rows.SelectMany(x=>x).First(x=>x.Id==id).Finger,i%2==1,i>=2);}
      // Each key's plain label is checked before its shifted one. Only the first six rows are
      // searched, so navigation and pad keys never match, and a character found nowhere gets the
      // message hint.
      foreach(var k in Rows.Take(6).SelectMany(x=>x))if(k.Normal==c.ToString())return new KeyHint(k.Id,k.Finger);else if(k.Shift==c.ToString())return new KeyHint(k.Id,k.Finger,true);return new KeyHint("","Use the selected OS layout");
    }
    public static string Visible(string s)=>s switch{" "=>"Space","\n"=>"Enter","\t"=>"Tab",_=>s};
    /// <summary>
    /// Only the keys built by Line have single-character labels in both states, so this yields
    /// those 47 keys and skips the function row and the wide keys.
    /// </summary>
    public static IEnumerable<KeyInfo> Printable=>Rows.Take(5).SelectMany(x=>x).Where(k=>k.Normal.Length==1&&k.Shift.Length==1);
}
