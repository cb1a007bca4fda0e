/*
 * Writes an HTML certificate showing the profile's encoded name, best WPM, best accuracy, level
 * and today's date to a fixed file in the data folder. It then opens the file with the shell and
 * returns the path. Each call overwrites the previous certificate.
 */
using System.IO;
using VelreRa.Models;
namespace VelreRa.Services;
public static class CertificateService
{
 public static string Create(StudentProfile p)
 {
  // The name is HTML-encoded before it is inserted; the other inserted values are numbers or a
  // date.
  string path=Path.Combine(StorageService.DataFolder,"VelreRa_Certificate.html");string name=System.Net.WebUtility.HtmlEncode(p.Name);
  string html="<!doctype html><html><head><meta charset='utf-8'><title>VelreRa Certificate</title>\r\n"+
   "<style>body{font-family:Segoe UI;background:#0b1020;color:white;display:flex;align-items:center;justify-content:center;height:100vh;margin:0}.c{width:900px;padding:70px;border:8px double #6c63ff;text-align:center;background:#111a2f}h1{font-size:52px;margin:0;color:#8f89ff}h2{font-size:32px}p{font-size:20px;color:#c5cee5}.name{font-size:42px;color:#21d4a7;margin:28px}.stats{font-size:22px}</style></head><body><div class='c'><h1>VELRERA</h1><h2>Certificate of Achievement</h2><p>This certificate is proudly presented to</p>"+
   $"<div class='name'>{name}</div><p>for dedication to typing practice and measurable skill development.</p><div class='stats'>Best Speed: {p.BestWpm:F0} WPM &nbsp; • &nbsp; Best Accuracy: {p.BestAccuracy:F1}% &nbsp; • &nbsp; Level: {p.Level}</div><p>{DateTime.Now:dd MMMM yyyy}</p></div></body></html>";
  // UseShellExecute lets the operating system open the .html file with its associated application.
  File.WriteAllText(path,html);System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path){UseShellExecute=true});return path;
 }
}
