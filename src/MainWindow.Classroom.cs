/*
 * Builds the classroom page and starts exam-style and arithmetic sessions. ShowClassroom shows
 * only a PIN form until teacherUnlocked is set. Once unlocked, it offers class creation, a class
 * picker that refreshes a member panel, a form for assigning a shared assessment, and a ranking
 * per assignment. StartAssignment and StartCalculator each build a SessionSpec and pass it to
 * Start with null as the second argument.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Windows; using System.Windows.Controls; using VelreRa.Models; namespace VelreRa { public partial class MainWindow : Window {
 /// <summary>
 /// Assignment sessions are strict: the text repeats until the time limit, backspace is off, and
 /// 90% accuracy is required. The spec carries the assignment's Id.
 /// </summary>
 void StartAssignment(Assignment a){ Start(new SessionSpec{Text=a.Text,Mode=a.Name,Language=a.Language,LimitSeconds=a.Seconds,RepeatUntilTime=true,Exam=true,BackspaceAllowed=false,AssignmentId=a.Id,RequiredAccuracy=90},null); }
 /// <summary>
 /// While locked, the page holds only the PIN form and returns early. An empty TeacherPinHash means
 /// no PIN exists yet, so the same box creates one. UnlockClassroom receives the box itself rather
 /// than its text.
 /// </summary>
 void ShowClassroom(){ var s=Views.Ui.Stack(Header("Learn together, on this computer.","Teacher PIN, classes, assignments and comparable local scoreboards.",false)); if(!teacherUnlocked){ var pin=new PasswordBox{MaxWidth=260,HorizontalAlignment=HorizontalAlignment.Left,MaxLength=12}; s.Children.Add(Views.Ui.Text(data.TeacherPinHash.Length==0?"Create a teacher PIN (4–12 digits).":"Enter the teacher PIN.",20,true,"TextBrush")); s.Children.Add(pin); s.Children.Add(Views.Ui.Button(data.TeacherPinHash.Length==0?"Set PIN & open":"Open classroom",()=>UnlockClassroom(pin),true)); s.Children.Add(Views.Ui.Text("The PIN is a local classroom convenience. Anyone with access to the computer's data files can alter them.",13,false,"MutedBrush")); SetPage(s); return;}
  var className=new TextBox{Text="My class",Width=240}; s.Children.Add(Views.Ui.Row(className,Views.Ui.Button("Create class",()=>CreateClass(className),false),Views.Ui.Button("Lock teacher tools",LockClassroom,false)));
  // The first class is preselected. With no classes, the picker, member list and assignment form
  // are skipped. The assignment loop below then lists nothing, because each listed assignment
  // needs an existing class.
  var sel=data.Classes.FirstOrDefault(); if(sel!=null){
   var picker=new ComboBox{ItemsSource=data.Classes,DisplayMemberPath="Name",SelectedItem=sel,MinWidth=220}; s.Children.Add(picker);
   var members=new WrapPanel();
   // Members are filled once now and again on every selection change, both times into the same
   // WrapPanel.
   picker.SelectionChanged+=(_,_)=>ShowClassMembers(picker,members); ShowClassMembers(picker,members); s.Children.Add(Views.Ui.Text("Class members",18,true,"TextBrush")); s.Children.Add(members);
   // The language is either the preferred language or "Numeric", defaulting to the preference. The
   // due date defaults to a week from today.
   var title=new TextBox{Text="Weekly assessment",Width=260};var lang=Views.Ui.Combo(new[]{Pref.Language,"Numeric"},Pref.Language,null);var minutes=new TextBox{Text="3",Width=70};var due=new DatePicker{SelectedDate=DateTime.Today.AddDays(7),Margin=new Thickness(0,8,10,8)};var custom=new TextBox{Height=90,TextWrapping=TextWrapping.Wrap,AcceptsReturn=true,MaxLength=50000,ToolTip="Optional shared passage; leave empty to generate"}; s.Children.Add(Views.Ui.Text("Create a shared assessment / tournament",20,true,"TextBrush")); s.Children.Add(Views.Ui.Row(title,lang,minutes,due));s.Children.Add(custom);
   // Minutes become seconds ("3" gives 180), and a value outside 1–180 is reported. An empty
   // passage is replaced by generated text.
   s.Children.Add(Views.Ui.Button("Assign to selected class",()=>AssignToClass(picker,minutes,lang,title,due,custom),true));}
  // Only assignments whose class still exists are listed. Each class member's best result is the
  // fastest one in their own history that counts for the assignment, and students are ordered by
  // its Wpm. Students with no such result are left out.
  foreach(var a in data.Assignments.Where(x=>data.Classes.Any(c=>c.Id==x.ClassId))){ s.Children.Add(Views.Ui.Text(a.Name+" • "+a.Language+" • Due "+a.Due.ToString("d"),20,true,"AccentBrush")); var ranking=data.Students.Where(x=>StudentInClass(a,x)).Select(x=>new{x.Name,Best=x.History.Where(r=>CountsForAssignment(a,r)).OrderByDescending(r=>r.Wpm).FirstOrDefault()}).Where(x=>x.Best!=null).OrderByDescending(x=>x.Best!.Wpm).ToList(); foreach(var x in ranking)s.Children.Add(Views.Ui.Text( $"{x.Name}   {x.Best!.Wpm:F1} WPM   /   {x.Best.Accuracy:F1}%   /   {x.Best.Kpm:F0} KPM",15,false,"TextBrush")); if(ranking.Count==0)s.Children.Add(Views.Ui.Text("No eligible completed results yet.",14,false,"MutedBrush"));} s.Children.Add(Views.Ui.Button("Export active student's CSV",ExportCsv,false)); s.Children.Add(Views.Ui.Text("Classes and rankings are local to this computer. Assignments compare the same passage, language, timer and backspace policy.",13,false,"MutedBrush"));
  // Everything is added to the stack before SetPage shows it.
  SetPage(s);
 }
 /// <summary>
 /// Twelve problems cycle through add, subtract and multiply by i%3, with a in 10–99 and b in 2–9,
 /// so a difference is never negative. For example, at i=1 with a=47 and b=5 the prompt is "47 - 5
 /// = ?" and the answer is "42". Answers are joined by spaces into one text that must be finished
 /// at 90% accuracy within 180 seconds, with no WPM minimum.
 /// </summary>
 void StartCalculator(){ var r=new Random();var texts=new List<string>();var prompts=new List<string>();for(int i=0;i<12;i++){int a=r.Next(10,100),b=r.Next(2,10);switch(i%3){case 0:prompts.Add($"{a} + {b} = ?");texts.Add((a+b).ToString());break;case 1:prompts.Add($"{a} - {b} = ?");texts.Add((a-b).ToString());break;default:prompts.Add($"{a} × {b} = ?");texts.Add((a*b).ToString());break;}} Start(new SessionSpec{Mode="Calculator Challenge",Language="Numeric",Text=string.Join(" ",texts),LimitSeconds=180,RequireTextCompletion=true,RequiredWpm=0,RequiredAccuracy=90,Prompts=prompts},null); }
 }
}
