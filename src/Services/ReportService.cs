/*
 * Exports a student's typing records in two forms: a CSV of every history entry, or a one-page PDF
 * certificate or result report. The PDF path first builds a WPF visual tree, lays it out and
 * renders it to a bitmap. It then encodes that bitmap as JPEG and wraps it in a minimal PDF it
 * writes by hand. The Pdf method's local T helper appends text blocks in order, so the page reads
 * in call order.
 */
using System; using System.Collections.Generic; using System.Globalization; using System.IO; using System.Linq; using System.Text; using System.Windows; using System.Windows.Controls; using System.Windows.Media; using System.Windows.Media.Imaging; using VelreRa.Models;
namespace VelreRa.Services;
public static class ReportService {
 /// <summary>
 /// The header ends with "\n" while rows use AppendLine, which follows the platform's newline.
 /// Every field goes through Escape, and the file is written as UTF-8 with a byte-order mark.
 /// </summary>
 public static void Csv(StudentProfile p,string path){ var sb=new StringBuilder("Student,TestId,Date,Language,Mode,NetWPM,RawWPM,Accuracy,KPM,Attempts,Errors,Seconds,Eligible,Flags,LocalDigest\n"); foreach(var r in p.History) sb.AppendLine(string.Join(",",new object[]{p.Name,r.TestId,r.When.ToString("O"),r.Language,r.Mode,r.Wpm,r.RawWpm,r.Accuracy,r.Kpm,r.Attempts,r.Errors,r.DurationSeconds,r.Eligible,string.Join("; ",r.Flags),SessionEngine.CheckDigest(r)}.Select(Escape))); File.WriteAllText(path,sb.ToString(),new UTF8Encoding(true)); }
 public static void Pdf(StudentProfile p,TestResult? result,string path) {
  // 1240 by 1754 pixels at 96 DPI has nearly the same aspect ratio as the 595.28 by 841.89 point
  // page, so the image fills the page without visible distortion.
  var canvas=new Grid{Width=1240,Height=1754,Background=Brushes.White};
  var border=new Border{Margin=new Thickness(60),BorderThickness=new Thickness(7),BorderBrush=new SolidColorBrush(Color.FromRgb(33,118,125)),Padding=new Thickness(65)};
  var stack=new StackPanel(); border.Child=stack; canvas.Children.Add(border);
  T("RENVIRIO NETWORK LABS",22,true); T("RENVIRIO TYPING\nACADEMY",60,true);
  T(result==null?"CERTIFICATE OF PROGRESS":"TYPING RESULT REPORT",28,true); T(p.Name,48,true);
  // With no result, the page becomes a progress certificate, and its session count adds standard
  // and arcade history.
  if(result==null) { T("Awarded for practice and measurable learning progress.",27,false); T($"Completed lessons: {p.CompletedLessonIds.Count}\nPractice sessions: {p.History.Count+p.ArcadeHistory.Count}\nBest eligible English speed: {p.BestWpm:F1} WPM\nBest accuracy: {p.BestAccuracy:F1}%\nLevel: {p.Level}",28,false); }
  else { T($"{result.Language} • {result.Mode}",28,true); T($"Net WPM: {result.Wpm:F1}\nRaw WPM: {result.RawWpm:F1}\nAccuracy: {result.Accuracy:F1}%\nKeystrokes / minute: {result.Kpm:F1}\nAttempts: {result.Attempts} • Errors: {result.Errors}\nDuration: {result.DurationSeconds}s\nConsistency: {result.Consistency:F1}%",28,false);
   T("Test ID: "+result.TestId,23,true); T($"Completed: {result.Completed}\nEligible for local rankings: {result.Eligible}\nRecord digest matches: {SessionEngine.CheckDigest(result)}\nFlags: {(result.Flags.Count==0?"None":string.Join(", ",result.Flags))}",21,false); }
  T(DateTime.Now.ToString("dd MMMM yyyy"),23,false);
  T("Local offline learning record. This document is not an independently verified qualification. Record digest detects accidental changes; it is not an external anti-cheat certificate.",19,false);
  // The grid is never shown in a window, so layout must be forced here or the bitmap would render
  // empty.
  canvas.Measure(new Size(1240,1754)); canvas.Arrange(new Rect(0,0,1240,1754)); canvas.UpdateLayout();
  var rtb=new RenderTargetBitmap(1240,1754,96,96,PixelFormats.Pbgra32); rtb.Render(canvas);
  var encoder=new JpegBitmapEncoder{QualityLevel=94}; encoder.Frames.Add(BitmapFrame.Create(rtb));
  using var fs=new MemoryStream(); encoder.Save(fs); WriteImagePdf(path,fs.ToArray(),1240,1754); void T(string s,int size,bool bold=false)=>Text(s,size,bold,ref stack);
 }
 /// <summary>
 /// Offsets starts with a placeholder for object 0, so index n holds object n's byte position;
 /// objects must be written as 1 to 5 in order.
 /// </summary>
 static void WriteImagePdf(string path,byte[] jpeg,int width,int height){
  using var fs=File.Create(path); void W(string s){var b=Encoding.ASCII.GetBytes(s);fs.Write(b);} var offsets=new List<long>{0};
  void Obj(int n,string text){offsets.Add(fs.Position);W($"{n} 0 obj\n{text}\nendobj\n");}
  W("%PDF-1.4\n"); Obj(1,"<< /Type /Catalog /Pages 2 0 R >>"); Obj(2,"<< /Type /Pages /Kids [3 0 R] /Count 1 >>");
  Obj(3,"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595.28 841.89] /Resources << /XObject << /Im0 4 0 R >> >> /Contents 5 0 R >>");
  // Object 4 is written directly because the JPEG bytes are binary; Length is their byte count.
  offsets.Add(fs.Position);W($"4 0 obj\n<< /Type /XObject /Subtype /Image /Width {width} /Height {height} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length {jpeg.Length} >>\nstream\n");fs.Write(jpeg);W("\nendstream\nendobj\n");
  string content="q\n595.28 0 0 841.89 0 0 cm\n/Im0 Do\nQ\n"; Obj(5,$"<< /Length {content.Length} >>\nstream\n{content}endstream");
  // Each xref entry is exactly 20 bytes: a 10-digit offset, a space, a 5-digit generation, a
  // space, n, a space and a newline.
  long xref=fs.Position; W("xref\n0 6\n0000000000 65535 f \n"); foreach(var o in offsets.Skip(1)) W(o.ToString("D10",CultureInfo.InvariantCulture)+" 00000 n \n");
  W($"trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
 }
 /// <summary>
 /// Only strings starting with = + - or @ (after leading spaces) get an apostrophe, so numbers such
 /// as -3 stay unchanged. For example, " =SUM" becomes "' =SUM", and embedded quotes are doubled.
 /// </summary>
 internal static string Escape(object s){var v=Convert.ToString(s,CultureInfo.InvariantCulture)??""; if(s is string && v.TrimStart() is {Length:>0} z && "=+-@".Contains(z[0])) v="'"+v; return '"'+v.Replace("\"","\"\"")+'"';}
 static void Text(string s,int size,bool bold,ref StackPanel stack){stack.Children.Add(new TextBlock{Text=s,FontFamily=new FontFamily("Segoe UI"),Foreground=new SolidColorBrush(Color.FromRgb(24,43,62)),FontSize=size,FontWeight=bold?FontWeights.Bold:FontWeights.Normal,TextWrapping=TextWrapping.Wrap,Margin=new Thickness(0,0,0,30)});}
}
