using System; using System.Collections.Generic; using System.Linq; using System.Windows; using System.Windows.Controls; using VelreRa.Models; namespace VelreRa { public partial class MainWindow : Window {
 /// <summary>
 /// The assignment name is passed as Mode, and the classroom ranking matches results by that name.
 /// </summary>
 void StartAssignment(Assignment a){ Start(new SessionSpec{Text=a.Text,Mode=a.Name,Language=a.Language,LimitSeconds=a.Seconds,RepeatUntilTime=true,Exam=true,BackspaceAllowed=false,AssignmentId=a.Id,RequiredAccuracy=90},null); }
 /// <summary>
 /// While locked, only the PIN form is shown. An empty hash means no PIN exists yet, so this entry
 /// creates it.
 /// </summary>
 void ShowClassroom(){ var s=Views.Ui.Stack(Header("Learn together, on this computer.","Teacher PIN, classes, assignments and comparable local scoreboards.",false)); if(!teacherUnlocked){ var pin=new PasswordBox{MaxWidth=260,HorizontalAlignment=HorizontalAlignment.Left,MaxLength=12}; s.Children.Add(Views.Ui.Text(data.TeacherPinHash.Length==0?"Create a teacher PIN (4–12 digits).":"Enter the teacher PIN.",20,true,"TextBrush")); s.Children.Add(pin); s.Children.Add(Views.Ui.Button(data.TeacherPinHash.Length==0?"Set PIN & open":"Open classroom",()=>SetTeacher(pin.Password),true)); s.Children.Add(Views.Ui.Text("The PIN is a local classroom convenience. Anyone with access to the computer's data files can alter them.",13,false,"MutedBrush")); SetPage(s); return;}
  var className=new TextBox{Text="My class",Width=240}; s.Children.Add(Views.Ui.Row(className,Views.Ui.Button("Create class",()=>MakeClass(className.Text),false),Views.Ui.Button("Lock teacher tools",()=>{teacherUnlocked=false;ShowPage("Classroom");},false)));
  // Class controls appear only once at least one class exists.
  var sel=data.Classes.FirstOrDefault(); if(sel!=null){
   var picker=new ComboBox{ItemsSource=data.Classes,DisplayMemberPath="Name",SelectedItem=sel,MinWidth=220}; s.Children.Add(picker);
   var members=new WrapPanel();
   // Re-reads the picker each time it is called. A 4-character PIN is shown as individual, and any
   // other length as shared.
   void ShowClassMembers(){var chosen=picker.SelectedItem as SchoolClass?? sel;members.Children.Clear();if(chosen==null)return;var rows=data.Students.Where(student=>student.ClassId==chosen.Id).ToList();if(rows.Count==0){members.Children.Add(Views.Ui.Text("No students have signed in yet. They can choose this class from Start by Name.",14,false,"MutedBrush"));return;}foreach(var row in rows)members.Children.Add(new Border{BorderBrush=TryFindResource("BorderBrush") as System.Windows.Media.Brush,BorderThickness=new Thickness(1),CornerRadius=new CornerRadius(12),Background=TryFindResource("PanelBrush") as System.Windows.Media.Brush,MaxWidth=260,Margin=new Thickness(0,0,10,10),Padding=new Thickness(10),Child=new StackPanel{Children={Views.Ui.Text($"{row.FirstName} {row.LastName}",14,true,"TextBrush"),Views.Ui.Text(row.Pin.Length==4?"Individual PIN":"Shared class PIN",12,false,"MutedBrush")}}});}
   picker.SelectionChanged+=(_,_)=>ShowClassMembers(); ShowClassMembers(); s.Children.Add(Views.Ui.Text("Class members",18,true,"TextBrush")); s.Children.Add(members);
   var title=new TextBox{Text="Weekly assessment",Width=260};var lang=Views.Ui.Combo(new[]{Pref.Language,"Numeric"},Pref.Language,null);var minutes=new TextBox{Text="3",Width=70};var due=new DatePicker{SelectedDate=DateTime.Today.AddDays(7),Margin=new Thickness(0,8,10,8)};var custom=new TextBox{Height=90,TextWrapping=TextWrapping.Wrap,AcceptsReturn=true,MaxLength=50000,ToolTip="Optional shared passage; leave empty to generate"}; s.Children.Add(Views.Ui.Text("Create a shared assessment / tournament",20,true,"TextBrush")); s.Children.Add(Views.Ui.Row(title,lang,minutes,due));s.Children.Add(custom);
   // The picker is disabled while the assignment is built and re-enabled on both success and
   // failure. Minutes become seconds ("3" gives 180). Non-numeric input throws and is shown as a
   // message. An empty passage is replaced by generated text.
   s.Children.Add(Views.Ui.Button("Assign to selected class",()=>{picker.IsEnabled=false;try{var cls=picker.SelectedItem as SchoolClass??data.Classes.First(); var text=string.IsNullOrWhiteSpace(custom.Text)?Generator(lang.SelectedItem?.ToString()??"English",0):custom.Text.Trim(); Validate.Text(text); data.Assignments.Add(new(){ClassId=cls.Id,Name=title.Text.Trim(),Language=lang.SelectedItem?.ToString()??"English",Text=text,Seconds=int.Parse(minutes.Text)*60,Due=due.SelectedDate??DateTime.Today.AddDays(7)}); Save(); ShowPage("Classroom");picker.IsEnabled=true;}catch(Exception ex){picker.IsEnabled=true;View.Message("Assignment not created",ex.Message,this);}},true));}
  // Only assignments whose class still exists are listed. Each student's best result is picked by
  // Score.Value among results whose TextSource equals the assignment name, then students are
  // ordered by that result's Wpm. Students with no matching result are left out.
  foreach(var a in data.Assignments.Where(x=>data.Classes.Any(c=>c.Id==x.ClassId))){ s.Children.Add(Views.Ui.Text(a.Name+" • "+a.Language+" • Due "+a.Due.ToString("d"),20,true,"AccentBrush")); var ranking=data.Students.Where(x=>x.ClassId==a.ClassId).Select(x=>new{Name=x.FirstName+" "+x.LastName,Best=data.Results.Where(r=>r.StudentId==x.Id&&r.TextSource==a.Name).OrderByDescending(r=>Score.Value(r)).FirstOrDefault()}).Where(x=>x.Best!=null).OrderByDescending(x=>x.Best!.Wpm).ToList(); foreach(var x in ranking)s.Children.Add(Views.Ui.Text( $"{x.Name}   {x.Best!.Wpm:F1} WPM   /   {x.Best.Accuracy:F1}%   /   {x.Best.Kpm:F0} KPM",15,false,"TextBrush")); if(ranking.Count==0)s.Children.Add(Views.Ui.Text("No eligible completed results yet.",14,false,"MutedBrush"));} s.Children.Add(Views.Ui.Button("Export active student's CSV",ExportCsv,false)); s.Children.Add(Views.Ui.Text("Classes and rankings are local to this computer. Assignments compare the same passage, language, timer and backspace policy.",13,false,"MutedBrush"));
  SetPage(s);
 }
 /// <summary>
 /// Operands are 10–99 and 2–9, so subtraction never goes negative. Operators cycle +, −, × by
 /// index, and prompts stay index-aligned with answers. For example, a=47 and b=6 give 53, 41 or
 /// 282. The answers are joined with spaces into one line to type.
 /// </summary>
 void StartCalculator(){ var r=new Random();var texts=new List<string>();var prompts=new List<string>();for(int i=0;i<12;i++){int a=r.Next(10,100),b=r.Next(2,10);switch(i%3){case 0:prompts.Add($"{a} + {b} = ?");texts.Add((a+b).ToString());break;case 1:prompts.Add($"{a} - {b} = ?");texts.Add((a-b).ToString());break;default:prompts.Add($"{a} × {b} = ?");texts.Add((a*b).ToString());break;}} Start(new SessionSpec{Mode="Calculator Challenge",Language="Numeric",Text=string.Join(" ",texts),LimitSeconds=180,RequireTextCompletion=true,RequiredWpm=0,RequiredAccuracy=90,Prompts=prompts},null); }
 }
}
