namespace VelreRa.Services;

/// <summary>
/// The Keyboard Lab's NumPad drills are the texts of LessonService's own NumPad and data-entry
/// lessons, joined where one drill covers several of them.
/// </summary>
public static class NumericTrainerService
{
    static readonly List<Models.Lesson> Lessons=LessonService.GetLessons();
    static string Text(params string[] titles)=>string.Join(" ",titles.Select(t=>Lessons.First(l=>l.Title==t).Text));
    public static string HomeRow{get;}=Text("NumPad Home 4 5 6");
    public static string UpperRow{get;}=Text("NumPad Upper 7 8 9");
    public static string LowerRow{get;}=Text("NumPad Lower 1 2 3");
    public static string ZeroDecimal{get;}=Text("NumPad Zero","Decimal Entry");
    public static string Operators{get;}=Text("Addition Entries","Subtraction Entries","Multiply and Divide");
    public static string InvoiceEntry{get;}=Text("Invoice Amounts");
}
