/*
 * Builds a fixed catalogue of typing lessons, a long speed-test passage, and a drill string based
 * on a student's most frequent mistakes. GetLessons fills a fresh list on every call through a
 * local helper that assigns sequential ids, so a lesson's Id depends only on its position among
 * the Add calls. SpeedPassage repeats one paragraph into a long text. SmartPractice reads the
 * mistake tallies on a StudentProfile, ranks them, and places the top keys and patterns into a
 * repeated practice template. Nothing is cached or shared between calls, and each member rebuilds
 * its result from literals and its arguments.
 */
using System.Collections.Generic;
using System.Linq;
using VelreRa.Models;
namespace VelreRa.Services;
/// <summary>
/// Holds no fields, so the three members do not depend on each other or on call order, and each
/// result is rebuilt from the literals below or from the profile passed in.
/// </summary>
public static class LessonService
{
 /// <summary>
 /// Returns a new list on every call, so callers can add, remove or reorder entries without
 /// affecting later calls, and each call builds all 154 Lesson objects again. Entries appear in the
 /// order of the Add calls. That order is grouped by skill area rather than sorted by RequiredWpm:
 /// the bottom-row group starts at 17 after the top-row assessment at 21, and the endurance lesson
 /// at 55 follows the 100 sprint.
 /// </summary>
 public static List<Lesson> GetLessons()
 {
 // The counter starts at 1 and exists only for this call, so ids restart at 1 on each run and
 // repeated calls give the same Id to the same position.
 var lessons=new List<Lesson>();var id=1;
 // The local function captures both the list and the counter, and id++ hands out the current value
 // before incrementing, so the first lesson gets Id 1, the next 2, and so on. Arguments map in
 // order to Title, Category, FocusKeys, Text, RequiredWpm and RequiredAccuracy, so swapping two
 // string arguments still compiles but fills the wrong fields. Inserting an Add call anywhere but
 // the end shifts the Id of every later lesson.
 void Add(string title,string category,string focus,string text,int wpm,int acc){lessons.Add(new Lesson{Id=id++,Title=title,Category=category,FocusKeys=focus,Text=text,RequiredWpm=wpm,RequiredAccuracy=acc});}
 // Start/home row
 Add("Meet the Keyboard","Foundation","A S D F J K L ; + Space","asdf jkl; asdf jkl; fdsa ;lkj asdf jkl;",8,85);
 Add("Find F and J","Foundation","F J + Space","f j f j jf fj fff jjj fjfj jfjf fj jf ff jj",8,88);
 Add("Home Position","Foundation","F J anchor position + Space","ff jj fj jf ffjj jjff fjfj jfjf f j f j",9,88);
 Add("Eyes Up Challenge","Foundation","F J + Space","fj jf ff jj fjfj jfjf f j fj jf ffjj jjff",10,90);
 // Category is free text rather than an enum, and these labels join a level and a row with a
 // bullet character. Lessons only share a label when the whole string, separator included, is
 // spelled identically.
 Add("F and J Anchors","Beginner • Home Row","F J + Space","fff jjj fjf jfj ffjj jjff fj fj jf jf fjfj jfjf",10,90);
 Add("D and K","Beginner • Home Row","D K + F J + Space","ddd kkk dkd kdk fdf jkj dk dk kd fdk jkd dfjk kjfd",10,90);
 Add("S and L","Beginner • Home Row","S L + D F J K + Space","sss lll sls lsl fsf jlj dsd klk sdf jkl fsld jklf",11,90);
 Add("A and Semicolon","Beginner • Home Row","A ; + S D F J K L + Space","aaa ;;; a;a ;a; as sad dad; all; fall; salad; flask;",11,91);
 Add("G and H","Beginner • Home Row","G H + home keys + Space","ggg hhh ghg hgh had hag hash gash hall glad half",12,91);
 Add("Left Home Hand","Beginner • Home Row","A S D F G + Space","asdfg gfdsa sad fad gas dad gag sag add dads fads",12,92);
 Add("Right Home Hand","Beginner • Home Row","H J K L ; + Space","hjkl; ;lkjh jhj kjk l;l hkj jl; ;lk klj hjk",12,92);
 Add("Home Row Words I","Beginner • Home Row","Home row","sad dad add fall hall glad glass flash salad flask ask all",13,92);
 Add("Home Row Words II","Beginner • Home Row","Home row","dash gash hash shall flask flags salads falls halls asks",14,93);
 Add("Home Row Rhythm","Beginner • Home Row","Home row rhythm","asdf jkl; fdsa ;lkj sad lad glad hall flash glass salad flask",14,93);
 Add("Home Row Accuracy","Review • Home Row","A S D F G H J K L ; + Space","all lads fall; glad dads ask; flash glass; salad falls; shall all flags fall;",15,94);
 // Most groups end with a lesson in the plain Assessment category. Here its targets, 15 and 94,
 // match the review lesson just before it, and its text reuses words from the earlier home-row
 // drills.
 Add("Home Row Assessment","Assessment","A S D F G H J K L ; + Space","asdfg hjkl; sad dad add fall hall glad glass flash salad flask ask all; dash gash hash shall flags;",15,94);
 // Top row
 Add("R and U","Beginner • Top Row","R U + home row + Space","rrr uuu rur uru frf juj far fur jar rug rush hurl sugar",14,92);
 Add("E and I","Beginner • Top Row","E I","eee iii eie iei ride fire side idea field relief",14,92);
 Add("W and O","Beginner • Top Row","W O","www ooo wow owo slow flow glow food wood road",15,92);
 Add("Q and P","Beginner • Top Row","Q P + learned home/top keys","qqq ppp qpq pqp quip quad quill squad pair paper people",15,92);
 Add("T and Y","Beginner • Top Row","T Y","ttt yyy tyt yty try yet type style tidy today",16,93);
 Add("Left Top Reach","Beginner • Top Row","Q W E R T + left home keys","aqa sws ded frf ftf qwer trew were we read red far fast draft",16,93);
 Add("Right Top Reach","Beginner • Top Row","Y U I O P + right home keys","jyj juj kik lol ;p; yuiop poiuy you joy lily jolly holy oil pool",16,93);
 Add("Top Row Word Flow","Beginner • Top Row","Top + home rows","write type read quiet story report paper idea route power daily effort",17,94);
 Add("Common Word Builder I","Beginner • Top Row","the you are","the you are here there where your day will feel after their other",18,94);
 Add("Common Word Builder II","Beginner • Top Row","to of it is","to of it is do go we us our out at as if or for that this those these",18,94);
 Add("Top Row Sentences","Intermediate • Top Row","Home + top rows + semicolon","we type with quiet keys; our eyes stay up; we rest after our work;",19,94);
 Add("Top Row Accuracy","Review • Top Row","Home + Q W E R T Y U I O P","type with ease; keep your eyes up; use a light tap; feel the right key;",20,95);
 Add("Top Row Speed","Review • Top Row","Home + top rows + Space","steady typewriter keys flow with ease; quiet words feel light; slow work grows sure;",21,95);
 Add("Top Row Assessment","Assessment","Home + top rows + semicolon","we type quiet words; your task is to write a short report; keep the flow steady; read proof after work;",21,95);
 // Bottom row
 Add("C and Comma","Beginner • Bottom Row","C , + home/top keys","ccc ,,, c,c ,c, ace care, clear, create, each, reach, quick, course,",17,93);
 Add("V and M","Beginner • Bottom Row","V M","vvv mmm vmv mvm move calm volume save movie time",17,93);
 Add("X and Period","Beginner • Bottom Row","X . + learned keys","xxx ... x.x .x. extra text. fix. mix. relax. exact. six.",18,93);
 Add("Z and Slash","Beginner • Bottom Row","Z / + learned keys","zzz /// z/z /z/ zoom size zero azure / path / file /",18,93);
 Add("B and N","Beginner • Bottom Row","B N","bbb nnn bnb nbn ban bean number begin banner noon",18,94);
 Add("Left Bottom Reach","Beginner • Bottom Row","Z X C V B + left home/top keys","aza sxs dcd fvf fbf zxcvb bvcxz cab crabs wax tax exact cave brave craft",19,94);
 Add("Right Bottom Reach","Beginner • Bottom Row","N M , . / + right home/top keys","jnj jmj k,k l.l ;/; nm,./ /.,mn minimum. moon, noon. milk, pink. / oil /",19,94);
 Add("Bottom Row Words","Beginner • Bottom Row","Home + top + bottom rows","calm name basic move cabin zoom exam value clean brave",20,94);
 Add("Full Alphabet I","Intermediate • Alphabet","All lowercase letters","bright minds learn quickly when calm fingers move across the keyboard with purpose",21,95);
 Add("Full Alphabet II","Intermediate • Alphabet","All lowercase letters","every careful keystroke builds muscle memory and turns difficult words into familiar patterns",22,95);
 Add("Alphabet Accuracy","Review • Alphabet","All lowercase letters","focus on clean letters before speed; smooth motion and correct fingers create reliable typing",23,95);
 Add("Alphabet Assessment","Assessment","a-z + Space","the quick brown fox jumps over the lazy dog pack my box with five dozen liquor jugs",24,95);
 // Mechanics/punctuation
 Add("Left Shift Capitals","Intermediate • Mechanics","Left Shift + right-hand letters","Jump Keep Look Move Now Open People Happy Ink You",22,94);
 Add("Right Shift Capitals","Intermediate • Mechanics","Right Shift + left-hand letters","Ask Build Create Drive Fast Great Work Type Save Renvirio",22,94);
 Add("Capitalized Sentences","Intermediate • Mechanics","Shift","VelreRa Makes Practice Clear, Friendly, Focused, and Rewarding.",23,95);
 Add("Period and Comma","Intermediate • Mechanics",". ,","Accuracy comes first, rhythm comes next, and speed follows naturally. Stay relaxed, type cleanly, and keep moving.",24,95);
 Add("Question Mark","Intermediate • Mechanics","?","Are your hands relaxed? Can you find home without looking? Is your accuracy above ninety five percent?",24,95);
 Add("Exclamation Mark","Intermediate • Mechanics","!","Great work! Keep your eyes up! Trust the correct finger! Build speed without losing accuracy!",24,95);
 Add("Colon and Semicolon","Intermediate • Mechanics",": ;","Remember: posture matters; rhythm matters; accuracy matters; speed develops after control.",25,95);
 // The backslash escapes store literal double-quote characters in the text, so the learner types
 // the quotation marks as well.
 Add("Quotes and Apostrophes","Intermediate • Mechanics","' \"","Typing isn't a race at first. A coach might say, \"Accuracy creates speed.\"",25,95);
 Add("Parentheses","Intermediate • Mechanics","( )","Practice (with relaxed hands) every day. Review (your weak keys) before a speed test.",26,95);
 Add("Hyphen and Dash","Intermediate • Mechanics","-","Use short-term goals, accuracy-first practice, and well-timed breaks to build long-term skill.",26,95);
 Add("Punctuation Mix","Review • Mechanics","Learned punctuation","Ready? Type this carefully: accuracy, rhythm, posture, and focus - all matter! Don't rush; stay smooth.",27,96);
 Add("Mechanics Assessment","Assessment","Shift + punctuation","A professional typist writes clear sentences, uses punctuation accurately, and controls Shift without breaking rhythm.",28,96);
 // Numbers and symbols
 Add("Numbers 1 2 3","Intermediate • Numbers","1 2 3","1 2 3 11 22 33 123 321 132 231 Room 12 has 23 desks and 31 books.",22,94);
 Add("Numbers 4 5 6","Intermediate • Numbers","4 5 6","4 5 6 44 55 66 456 654 546 645 Batch 45 contains 64 items.",22,94);
 Add("Numbers 7 8 9 0","Intermediate • Numbers","7 8 9 0","7 8 9 0 78 90 789 907 870 980 Invoice 709 has 98 units.",23,94);
 Add("Dates","Intermediate • Numbers","Dates","08/09/2026 15/10/2026 01/01/2027 31/12/2027 record each date carefully and verify every digit.",24,95);
 Add("Percent and Currency","Intermediate • Symbols","% $","$25.00 $149.95 10% 25% 99% compare each amount and percentage before moving to the next entry.",24,95);
 Add("At and Hash","Intermediate • Symbols","@ #","student@academy.test #typing #accuracy coach@renvirio.test #practice",24,95);
 Add("Ampersand and Plus","Intermediate • Symbols","& +","speed + accuracy; focus & rhythm support consistent typing",25,95);
 Add("Asterisk and Slash","Intermediate • Symbols","* /","5*8 64/8 path/file/report.txt 12*4 96/12 check each operator before pressing the next key",25,95);
 Add("Brackets","Intermediate • Symbols","[ ] { }","[draft] [approved] {open} {close} array[5] settings{mode} type each bracket with control",26,95);
 Add("Mixed Number Row","Review • Numbers","0-9 + symbols","Order #2048 costs $375.50; apply 12% tax, add 4 items, and email accounts@renvirio.test.",27,96);
 Add("Number Accuracy","Review • Numbers","Digits + symbols","Reference 483920, invoice 10587, total $8,450.75, discount 7%, balance $7,859.20.",28,96);
 Add("Numbers Assessment","Assessment","Number row mastery","Report 2026-Q4: 1,250 units, 98.5% accuracy, 42 tasks, and a final value of $19,875.00.",28,96);
 // Speed fluency
 Add("TH Pattern","Fluency • Patterns","th","the this that there their then think through three together healthy rhythm",25,95);
 Add("ING Pattern","Fluency • Patterns","ing","typing learning building improving practicing focusing reading writing working growing",26,95);
 Add("TION Pattern","Fluency • Patterns","tion","attention action motion section solution position creation information correction",27,95);
 Add("ER and RE","Fluency • Patterns","er re","return order better reader report prepare remember correct restore review",28,95);
 Add("ED and ES","Fluency • Patterns","ed es","typed saved moved tested checked notes files reports closes changes",28,95);
 Add("Double Letters","Fluency • Patterns","ll ss ee oo tt","letter better smooth coffee little success process speed address collect",29,95);
 Add("Common Short Words","Fluency • Words","high-frequency words","the of and to in is you that it for on with as are this be at or",30,96);
 Add("Common Work Words","Fluency • Words","office vocabulary","report email meeting update client project task schedule balance invoice account",31,96);
 Add("Word Bursts","Fluency • Rhythm","3-5 letter words","time work file data plan send read save open close note type check start",32,96);
 Add("Long Word Control","Fluency • Rhythm","long words","professional information development communication organization productivity accuracy",32,96);
 Add("Pattern Mix","Review • Patterns","th ing tion doubles","consistent typing improves when the fingers recognize common patterns instead of thinking about every single key",33,96);
 Add("Pattern Assessment","Assessment","word chunks","Attention to recurring letter patterns improves recognition, reduces hesitation, and supports smoother professional typing.",34,96);
 // Speed progression
 Add("20 WPM Builder","Speed Training","accuracy-first speed","calm fingers and clear focus create steady progress every day",20,96);
 Add("25 WPM Builder","Speed Training","short sentences","Type each sentence smoothly and avoid sudden bursts of speed that create errors.",25,96);
 Add("30 WPM Builder","Speed Training","flow","Reliable speed comes from rhythm, not force. Keep moving at a comfortable and repeatable pace.",30,96);
 Add("35 WPM Builder","Speed Training","flow","Look ahead by one or two words while your fingers complete the current word with calm control.",35,96);
 Add("40 WPM Builder","Speed Training","professional rhythm","Build a steady cadence across sentences and let punctuation become part of the natural typing rhythm.",40,96);
 Add("45 WPM Builder","Speed Training","longer passage","Strong typists balance speed with precision, recover quickly from difficult words, and maintain a relaxed posture.",45,96);
 Add("50 WPM Builder","Speed Training","sustained flow","At higher speeds, consistent rhythm matters more than aggressive key presses. Stay light, accurate, and focused.",50,96);
 Add("60 WPM Builder","Speed Training","advanced flow","Read slightly ahead, trust trained finger paths, and keep unnecessary corrections from breaking your overall cadence.",60,96);
 Add("70 WPM Builder","Speed Training","expert flow","Expert speed grows from thousands of accurate repetitions that make common words and patterns feel automatic.",70,97);
 Add("80 WPM Builder","Speed Training","expert flow","Control remains the priority even at high speed; smooth transitions and precise punctuation separate fast typing from professional typing.",80,97);
 Add("100 WPM Sprint","Expert • Speed","short sprint","fast accurate focused steady smooth reliable clear confident professional typing",100,97);
 // Endurance Rhythm comes after the sprint with a lower target of 55, so the list does not rise
 // steadily in speed even within one group. This group has no Assessment lesson.
 Add("Endurance Rhythm","Expert • Speed","long-duration control","Maintain a comfortable pace for an extended session. Relax the shoulders, keep the wrists neutral, and protect accuracy from fatigue.",55,97);
 // Office and business
 Add("Professional Email Greeting","Office • Email","email","Hello Team, Thank you for your update. I have reviewed the notes and will send the revised file before the meeting.",32,96);
 Add("Email Follow-up","Office • Email","email","Dear Client, I am following up on the quotation shared yesterday. Please let me know if you need any changes before approval.",34,96);
 Add("Meeting Notes","Office • Business","notes","Meeting notes: confirm the delivery date, review the budget, assign owners, and send the final action list by Friday.",35,96);
 Add("Memo Practice","Office • Business","memo","Internal memo: all departments should submit monthly figures after checking totals, dates, references, and supporting documents.",36,96);
 Add("Invoice Narrative","Office • Accounting","invoice text","Invoice 1048 covers twelve service hours, document preparation, technical support, and one on-site review visit.",36,97);
 Add("Payment Note","Office • Accounting","payment text","Payment received against invoice 1048. Record the amount, transaction reference, posting date, and remaining balance accurately.",37,97);
 Add("Customer Support Reply","Office • Service","customer response","Thank you for contacting support. We have reviewed your request and attached the steps needed to resolve the issue safely.",38,97);
 Add("Project Update","Office • Projects","status update","The project is on schedule. Design is complete, testing is in progress, and the final review is planned for next week.",39,97);
 Add("Report Summary","Office • Reports","formal paragraph","This report summarizes monthly performance, key variances, completed actions, current risks, and priorities for the next review period.",40,97);
 Add("Business Letter","Office • Documents","formal writing","We appreciate the opportunity to work with your organization and look forward to delivering the agreed services according to the approved scope.",40,97);
 Add("Office Shortcut Language","Office • Productivity","Ctrl/Alt vocabulary","Copy, paste, save, undo, redo, find, replace, select all, print, switch windows, and close the active document carefully.",40,97);
 Add("Office Assessment","Assessment","business fluency","Professional office typing requires accurate names, dates, amounts, punctuation, references, and clear language under realistic time pressure.",42,97);
 // Real-world course topics
 Add("Science: Water Cycle","Applied • Science","paragraph","Water moves through evaporation, condensation, precipitation, and collection. Energy from the sun drives this continuous cycle.",32,96);
 Add("Science: Plants","Applied • Science","paragraph","Plants use light, water, and carbon dioxide to produce energy-rich sugars while releasing oxygen into the surrounding air.",33,96);
 Add("Math: Problem Language","Applied • Math","numbers + words","A class has 24 students. If each student completes 15 practice minutes, the class completes 360 minutes in total.",33,96);
 Add("Geography: Maps","Applied • Geography","paragraph","Maps use symbols, scale, direction, and coordinates to represent locations and help people understand spatial relationships.",34,96);
 Add("History: Evidence","Applied • History","paragraph","Historians compare documents, objects, dates, and accounts to build explanations about people and events from the past.",35,96);
 Add("Digital Citizenship","Applied • Technology","online safety","Protect private information, use strong passwords, verify unfamiliar messages, and think carefully before sharing content online.",35,97);
 Add("Research Notes","Applied • Academic","structured notes","Research question: What evidence supports the claim? Record the source, key idea, date, and a short summary in your own words.",36,97);
 Add("Academic Assessment","Assessment","applied typing","Accurate typing helps students capture ideas efficiently so they can spend more attention on reasoning, revision, and communication.",38,97);
 // Coding basics
 Add("HTML Tags","Coding • Web","< > / = \" \"","<main><h1>Renvirio Academy</h1><p>Practice accurate code typing.</p></main>",28,96);
 Add("CSS Rules","Coding • Web","{ } : ;","body { margin: 0; font-size: 16px; } .card { padding: 20px; border-radius: 12px; }",29,96);
 Add("JavaScript Basics","Coding • JavaScript","() {} => ;","const score = 95; const message = score >= 90 ? 'Great' : 'Keep practicing';",30,96);
 Add("C# Basics","Coding • C#","{} () ; \"","public static void Main() { Console.WriteLine(\"Accuracy before speed\"); }",30,96);
 // This string literal is not interpolated, so the dollar sign and the word after it are stored as
 // text rather than replaced by a value.
 Add("Kotlin Basics","Coding • Kotlin","() {} =","fun main() { val goal = 50; println(\"Target WPM: $goal\") }",30,96);
 Add("Python Basics","Coding • Python",": () []","def average(values): return sum(values) / len(values)",31,96);
 Add("SQL Query","Coding • SQL","SELECT WHERE = ;","SELECT name, score FROM students WHERE score >= 90 ORDER BY score DESC;",32,97);
 Add("JSON Practice","Coding • Data","{ } [ ] : , \"","{ \"student\": \"Ayesha\", \"wpm\": 48, \"accuracy\": 97.5, \"passed\": true }",32,97);
 Add("Command Line","Coding • Tools","- / .","dotnet build -c Release && dotnet run --project VelreRa.csproj",33,97);
 Add("Coding Assessment","Assessment","technical symbols","if (accuracy >= 97 && wpm >= target) { status = \"passed\"; } else { status = \"practice\"; }",35,97);
 // Number pad / data entry
 Add("NumPad Home 4 5 6","Data Entry • NumPad","4 5 6","456 654 445 556 664 465 546 645 564 456 654 546",0,97);
 Add("NumPad Lower 1 2 3","Data Entry • NumPad","1 2 3","123 321 112 223 331 132 213 312 231 123 321 213",0,97);
 Add("NumPad Upper 7 8 9","Data Entry • NumPad","7 8 9","789 987 778 889 997 798 879 978 897 789 987 879",0,97);
 Add("NumPad Zero","Data Entry • NumPad","0","100 200 500 900 1200 4500 7800 10000 25000 60050",0,97);
 Add("Decimal Entry","Data Entry • NumPad","0 .","12.50 9.75 100.00 148.95 0.85 2500.40 75.25 999.99",0,98);
 Add("Addition Entries","Data Entry • Calculator","+","125+375 48+62 910+90 1250+875 45.50+18.75",0,98);
 Add("Subtraction Entries","Data Entry • Calculator","-","500-125 900-450 1250-875 75.50-18.25 10000-2468",0,98);
 Add("Multiply and Divide","Data Entry • Calculator","* /","12*8 25*16 144/12 960/24 48*5 1250/10",0,98);
 Add("Invoice Amounts","Data Entry • Accounting","amounts","1250.00 780.50 3499.99 875.25 12000.00 485.75 999.50 6400.00",0,98);
 Add("Ledger References","Data Entry • Accounting","digits","100245 100246 100247 200118 200119 300501 300502 400775",0,98);
 Add("Mixed Data Entry","Data Entry • Professional","digits + decimals","1048 15.75 2099 850.00 7105 42.50 9981 12500.75 3004 0.95",0,98);
 Add("NumPad Assessment","Assessment","10-key mastery","456 123 789 0 125.50 8750.00 998.75 104820 775501 25000.95",0,98);
 // Urdu support
 Add("Urdu Home Familiarity","Urdu • Beginner","Urdu keyboard","ا س د ف ج ک ل یہ ایک آسان مشق ہے",8,88);
 Add("Urdu Short Words","Urdu • Beginner","common Urdu words","آج ہم نئی مشق کریں گے اور درست انداز سے لکھیں گے",9,90);
 Add("Urdu Education","Urdu • Beginner","words","تعلیم انسان کو علم دیتی ہے اور مسلسل مشق مہارت بہتر بناتی ہے",10,90);
 Add("Urdu Accuracy","Urdu • Intermediate","accuracy","رفتار سے پہلے درستگی اہم ہے اس لیے ہر لفظ کو توجہ سے لکھیں",11,92);
 Add("Urdu Daily Practice","Urdu • Intermediate","sentences","روزانہ تھوڑی دیر کی مشق ہاتھوں کو مضبوط اور ذہن کو پراعتماد بناتی ہے",12,92);
 Add("Urdu Office Note","Urdu • Professional","office Urdu","براہ کرم ماہانہ رپورٹ مکمل کر کے مقررہ تاریخ سے پہلے دفتر میں جمع کر دیں",13,93);
 Add("Urdu Message","Urdu • Professional","message","آپ کی درخواست موصول ہو گئی ہے ہم معلومات کا جائزہ لے کر جلد جواب دیں گے",14,93);
 Add("Urdu Paragraph","Urdu • Professional","paragraph","اچھی ٹائپنگ صرف تیز رفتار کا نام نہیں بلکہ درستگی روانی اور باقاعدہ مشق کا مجموعہ ہے",15,94);
 Add("Urdu Speed Builder","Urdu • Expert","flow","مسلسل درست مشق سے انگلیاں کی بورڈ پر اپنی جگہ پہچان لیتی ہیں اور رفتار قدرتی طور پر بڑھتی ہے",18,94);
 Add("Urdu Professional","Urdu • Expert","formal text","ایک ماہر ٹائپسٹ واضح انداز میں لکھتا ہے درست رموز استعمال کرتا ہے اور کام کے دوران یکساں رفتار برقرار رکھتا ہے",20,95);
 Add("Urdu Review","Review • Urdu","all practiced Urdu","تعلیم محنت توجہ درستگی رفتار اور اعتماد سب باقاعدہ مشق سے بہتر ہوتے ہیں",18,95);
 Add("Urdu Assessment","Assessment","Urdu fluency","اپنی نظریں سکرین پر رکھیں ہاتھوں کو آرام دیں اور ہر لفظ کو درست انگلیوں سے مسلسل روانی کے ساتھ لکھیں",20,95);
 // Final professional/exam-style programs
 Add("Clerical Copy Test","Professional • Exam Prep","formal copy","The records department completed the monthly review and verified that each entry included a date, reference number, description, and approved amount.",40,97);
 Add("Data Entry Copy Test","Professional • Exam Prep","mixed data","Account 48205 | Ref 70931 | Amount 12,850.75 | Date 08/09/2026 | Status: Verified | Batch 18",40,98);
 Add("Executive Paragraph","Professional • Advanced","formal paragraph","Effective communication depends on accurate information, clear structure, careful review, and timely delivery to the people responsible for action.",45,97);
 Add("Legal-Style Precision","Professional • Advanced","precision","The document must be reviewed in full before approval; names, dates, figures, references, and punctuation should match the authorized record.",45,98);
 Add("Medical-Style Precision","Professional • Advanced","precision","Accurate transcription requires careful attention to terminology, measurements, dates, abbreviations, and the exact order of recorded information.",45,98);
 Add("Mixed Professional Copy","Professional • Advanced","letters + numbers + punctuation","Project ZTA-2048 reached 96.8% accuracy at 58 WPM; the next goal is 65 WPM while keeping errors below 2%.",50,98);
 Add("Professional 60 WPM","Professional • Mastery","sustained prose","Professional typing combines speed, accuracy, consistency, punctuation control, numeric confidence, and the ability to stay focused through longer documents.",60,98);
 Add("Professional 80 WPM","Professional • Mastery","high-speed prose","At advanced speed, the typist reads ahead, recognizes word patterns instantly, maintains light keystrokes, and avoids allowing a single error to disrupt the next sentence.",80,98);
 Add("Professional 100 WPM","Professional • Mastery","elite speed","Elite performance is built on accuracy first, efficient finger travel, strong pattern recognition, calm concentration, and thousands of deliberate repetitions.",100,98);
 // As the last Add call this lesson receives the highest Id, 154. Its speed target of 70 is below
 // the 100 of the lesson before it, so the highest Id does not carry the highest speed target.
 Add("Renvirio Master Assessment","Master Assessment","complete keyboard","A complete typist can move from plain text to numbers, symbols, office documents, code, Urdu, timed examinations, and data entry while preserving accuracy and control.",70,98);
 // The list is returned only after every Add call has run, so callers always receive the complete,
 // fully numbered catalogue.
 return lessons;
 }
 /// <summary>
 /// An expression-bodied property, so every read builds a new string: 60 copies of the paragraph
 /// joined by single spaces, 59 separators in all. The paragraph ends with a period, so each join
 /// reads as the start of a new sentence.
 /// </summary>
 public static string SpeedPassage=>string.Join(" ",Enumerable.Repeat("Great typing combines accuracy, rhythm, focus, posture, and consistent practice. Keep your eyes on the screen, trust the correct fingers, and let speed grow from clean repetitions. Professional typists remain relaxed, read slightly ahead, and correct weak patterns through deliberate practice.",60));
 /// <summary>
 /// Builds a practice text from the learner's mistake tallies. The most frequent key and pattern
 /// mistakes are ranked, picked and placed into a fixed template, and defaults fill in for
 /// whichever list is empty.
 /// </summary>
 public static string SmartPractice(StudentProfile profile)
 {
 // Take(6) runs before the blank filter, so an empty or whitespace key among the top six is
 // dropped rather than replaced by the seventh-ranked key, leaving fewer than six.
 // OrderByDescending is a stable sort, so keys with equal counts keep the order in which
 // KeyMistakes enumerates them.
 var weakKeys=profile.KeyMistakes.OrderByDescending(x=>x.Value).Take(6).Select(x=>x.Key).Where(x=>!string.IsNullOrWhiteSpace(x)).ToArray();
 // Patterns get the top five with no blank filter, so a blank pattern key would be joined into the
 // text as an extra run of spaces.
 var weakPatterns=profile.PatternMistakes.OrderByDescending(x=>x.Value).Take(5).Select(x=>x.Key).ToArray();
 // The fixed drill is used only when both lists end up empty. That includes a profile with no
 // pattern mistakes whose only recorded key mistakes are blank keys.
 if(weakKeys.Length==0 && weakPatterns.Length==0)return "accuracy rhythm posture focus home row return th ing tion ee ll er re type smoothly keep your eyes on the screen and trust your trained fingers";
 // An empty key list falls back to the single word steady, which the template already uses, so the
 // output keeps its shape.
 var letters=weakKeys.Length==0?"steady":string.Join(" ",weakKeys);
 // With no recorded patterns, the common chunks th ing tion ee ll er re take their place.
 var patterns=weakPatterns.Length==0?"th ing tion ee ll er re":string.Join(" ",weakPatterns);
 // Each of the 8 repetitions names the letters twice and the patterns twice, so every weak key
 // appears 16 times. For example, KeyMistakes f=3 and j=5 with no patterns give letters "j f".
 // Each repetition then reads "j f th ing tion ee ll er re practice j f steady rhythm th ing tion
 // ee ll er re accuracy control smooth return home", joined to the next by one space.
 return string.Join(" ",Enumerable.Repeat($"{letters} {patterns} practice {letters} steady rhythm {patterns} accuracy control smooth return home",8));
 }
}
