/*
 * Builds WPF controls in code and keeps a live, switchable colour theme for them. Theme turns a
 * theme name into ten colours and publishes one brush per resource key in the application
 * resources. Later calls change those same brush objects instead of replacing them. Text, Card and
 * BlendBrush read those keys, so they follow each theme switch. Button, Toggle and Combo wire
 * their events to caller callbacks, and Button and Enter add short animations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Automation;
using VelreRa.Models;

namespace VelreRa.Views;

public static class Ui
{
    /// <summary>
    /// These are the only names that Theme and UpgradeAppearance accept, compared case-sensitively;
    /// any other name is reset to "Rose".
    /// </summary>
    public static IReadOnlyList<string> ThemeNames { get; } = Array.AsReadOnly(new[] {
        "Rose","Midnight","Ocean","Forest","Aurora","Sunrise","Light","High contrast"});
    /// <summary>
    /// Button calls this before each hover animation, and a null delegate counts as allowed.
    /// </summary>
    public static Func<bool>? MotionAllowed { get; set; }
    /// <summary>
    /// FindResource throws when the key is missing, so the theme keys must be registered before
    /// this is called.
    /// </summary>
    public static Brush B(string key) => (Brush)Application.Current.FindResource(key);
    /// <summary>
    /// The colour is a resource key tracked by reference, so the text recolours when Theme changes
    /// that key's brush.
    /// </summary>
    public static TextBlock Text(string text,double size=16,bool bold=false,string color="TextBrush"){
        var t=new TextBlock{Text=text,FontSize=size,FontWeight= bold?FontWeights.Bold:FontWeights.SemiBold,TextWrapping=TextWrapping.Wrap,Margin=new Thickness(0,0,0,7)};
        t.SetResourceReference(TextBlock.ForegroundProperty,color);return t;}
    /// <summary>
    /// Holds one entry per theme resource key, created on the first Theme call and reused after
    /// that.
    /// </summary>
    private static readonly Dictionary<string, PaletteColor> palette = new();
    /// <summary>
    /// Puts the colour in a dependency property so that Brush can bind to it and change without
    /// being replaced.
    /// </summary>
    private sealed class PaletteColor : DependencyObject
    {
        public Color Value { get => (Color)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public SolidColorBrush Brush { get; } = new();
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(Color), typeof(PaletteColor), new PropertyMetadata(Colors.Transparent));
        public PaletteColor(Color color)
        {
            Value = color;
            BindingOperations.SetBinding(Brush, SolidColorBrush.ColorProperty,
                new Binding(nameof(Value)) { Source = this, Mode = BindingMode.OneWay });
            // Pushes the starting colour into the brush now, instead of waiting for the binding to
            // update.
            BindingOperations.GetBindingExpression(Brush, SolidColorBrush.ColorProperty)?.UpdateTarget();
        }
        public void SetColor(Color color)
        {
            Value = color;
            BindingOperations.GetBindingExpression(Brush, SolidColorBrush.ColorProperty)?.UpdateTarget();
        }
    }
    public static StackPanel Stack(params UIElement[] elements) { var s=new StackPanel(); foreach(var e in elements)s.Children.Add(e); return s; }
    public static WrapPanel Row(params UIElement[] elements) { var s=new WrapPanel(); foreach(var e in elements)s.Children.Add(e); return s; }
    public static Border Card(UIElement child,double pad=22){
        var c=new Border{CornerRadius=new CornerRadius(20),BorderThickness=new Thickness(1,1,1,3),Padding=new Thickness(pad),Margin=new Thickness(0,0,12,18),Child=child};
        c.SetResourceReference(Border.BackgroundProperty,"PanelBrush");c.SetResourceReference(Border.BorderBrushProperty,"LineBrush");return c;}
    public static Button Button(string text, Action click, bool primary=false){
        // The hover tween scales to 1.025 and back to 1 over 150 ms, and does nothing when
        // MotionAllowed returns false.
        var scale=new ScaleTransform(1,1); void Tween(double value){if(MotionAllowed?.Invoke()==false)return;var anim=new DoubleAnimation(value,TimeSpan.FromMilliseconds(150)){EasingFunction=new CubicEase{EasingMode=EasingMode.EaseOut}};scale.BeginAnimation(ScaleTransform.ScaleXProperty,anim);scale.BeginAnimation(ScaleTransform.ScaleYProperty,anim);}       
        // Passing null on Unloaded removes both scale animations, so the scale returns to its base
        // value of 1.
        var b=new Button{Content=text,RenderTransformOrigin=new Point(.5,.5),RenderTransform=scale};b.MouseEnter+=(_,_)=>Tween(1.025);b.MouseLeave+=(_,_)=>Tween(1);b.Unloaded+=(_,_)=>{scale.BeginAnimation(ScaleTransform.ScaleXProperty,null);scale.BeginAnimation(ScaleTransform.ScaleYProperty,null);};AutomationProperties.SetName(b,text);if(primary)b.Style=(Style)Application.Current.FindResource("PrimaryButton");b.Click+=(_,_)=>click();return b;}
    public static CheckBox Toggle(string text,bool value,Action<bool> changed){
        // IsChecked is set before the handlers are attached, so the starting value does not call
        // changed.
        var c=new CheckBox{Content=text,IsChecked=value};AutomationProperties.SetName(c,text);
        c.Checked+=(_,_)=>changed(true);c.Unchecked+=(_,_)=>changed(false);return c;}
    public static ComboBox Combo(IEnumerable<string> items,string selected,Action<string>? changed=null)
    {
        // The items are copied to an array, and the selection is set before the handler exists, so
        // the initial value does not call changed.
        var box = new ComboBox { ItemsSource = items.ToArray(), SelectedItem = selected };
        box.SelectionChanged += (_,_) => { if (box.SelectedItem is string value) changed?.Invoke(value); };
        // The automation name keeps the value chosen at creation and is not updated when the
        // selection changes.
        AutomationProperties.SetName(box,"Choose " + selected);
        return box;
    }
    /// <summary>
    /// Each array lists ten colours in the same order as the keys in Theme. Any name without its
    /// own case, including "Midnight", gets the last (default) array.
    /// </summary>
    public static string[] ThemeColors(string name)=>name switch{
        "Rose"=>new[]{"#21111F","#45263C","#63344F","#FFF7FC","#E9BED5","#FFAFD2","#D8C0FF","#FFC18F","#9D6283","#21111F"},
        "Ocean"=>new[]{"#081C2D","#122F46","#1D455F","#F1F9FF","#B2CCDD","#8DCFFF","#7EE3DB","#FFB3AE","#51778F","#081C2D"},
        "Aurora"=>new[]{"#17132B","#25203F","#363054","#FBF5FF","#C1B4D7","#D9ABFF","#80E9DC","#FFAFB9","#74658D","#17132B"},
        "Sunrise"=>new[]{"#231C11","#382D1C","#51412A","#FFF8E9","#D8C8A9","#FFD080","#A9D9FF","#FFB5A4","#8D7755","#231C11"},
        "Forest"=>new[]{"#0B201D","#12342D","#214B3D","#EEFFF2","#AFCEBB","#B8E586","#8CE0D4","#FFADB5","#5F8B70","#0B201D"},
        "Light"=>new[]{"#EFF4FA","#FFFFFF","#DFE9F5","#172A42","#415873","#135DA6","#6347A7","#A62C3A","#7F98B3","#FFFFFF"},
        "High contrast"=>new[]{"#000000","#000000","#151515","#FFFFFF","#FFFFFF","#FFFF00","#00FFFF","#FFB3B3","#FFFFFF","#000000"},
        _=>new[]{"#080F1E","#111E33","#1B2D47","#EEF6FF","#B4C7DF","#80E5D4","#B9BDFF","#FFACBB","#57738F","#080F1E"}};
    private sealed class PaletteBlend : System.Windows.Data.IMultiValueConverter
    {
        public double Ratio { get; init; }
        public object Convert(object[] values, Type target, object parameter, System.Globalization.CultureInfo culture)
        {
            // If either input is missing or is not a Color, the result is Transparent.
            if (values.Length < 2 || values[0] is not Color first || values[1] is not Color second)
                return Colors.Transparent;
            // Mix moves linearly from a toward b. For example, a=32, b=255 and Ratio 0.25 gives
            // 32+223·0.25=87.75, which rounds to 88.
            byte Mix(byte a, byte b) => (byte)Math.Round(a + (b - a) * Ratio);
            return Color.FromArgb(Mix(first.A, second.A), Mix(first.R, second.R), Mix(first.G, second.G), Mix(first.B, second.B));
        }
        public object[] ConvertBack(object value, Type[] target, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }
    public static SolidColorBrush HexBrush(string hex)
        =>new((Color)ColorConverter.ConvertFromString(hex));

    public static Brush BlendBrush(string first, string second, double ratio)
    {
        var brush = new SolidColorBrush();
        // Clamping the ratio to 0–1 keeps every mixed channel inside the byte range.
        var binding = new MultiBinding { Converter = new PaletteBlend { Ratio = Math.Clamp(ratio, 0, 1) } };
        // Binding to the resource brushes' Color means the blend recalculates whenever Theme
        // recolours those brushes.
        binding.Bindings.Add(new Binding(nameof(SolidColorBrush.Color)) { Source = B(first) });
        binding.Bindings.Add(new Binding(nameof(SolidColorBrush.Color)) { Source = B(second) });
        BindingOperations.SetBinding(brush, SolidColorBrush.ColorProperty, binding);
        return brush;
    }

    public static void Theme(Preferences p){
        // This writes the "Rose" fallback back into the preferences as well as using it here.
        if(!ThemeNames.Contains(p.Theme)) p.Theme="Rose";
        var colors=ThemeColors(p.Theme);
        var keys=new[]{"BgBrush","PanelBrush","Panel2Brush","TextBrush","MutedBrush","AccentBrush","Accent2Brush","ErrorBrush","LineBrush","OnAccentBrush"};
        for(int i=0;i<keys.Length;i++)
        {
            var target=(Color)ColorConverter.ConvertFromString(colors[i]);
            // Only the first call for a key puts a brush into the application resources. Later
            // calls recolour that brush, so every existing reference to it updates.
            if(!palette.TryGetValue(keys[i],out var dynamicColor))
            {
                dynamicColor=new PaletteColor(target);
                palette[keys[i]]=dynamicColor;
                Application.Current.Resources[keys[i]]=dynamicColor.Brush;
            }
            else dynamicColor.SetColor(target);
        }
    }
    /// <summary>
    /// Applies the same theme-name fallback and raises AppearanceVersion to at least 1. No colours
    /// change here.
    /// </summary>
    public static void UpgradeAppearance(Preferences p){if(!ThemeNames.Contains(p.Theme))p.Theme="Rose";p.AppearanceVersion=Math.Max(1,p.AppearanceVersion);}
    public static void Enter(FrameworkElement element,bool reduced){
        // When motion is allowed, any existing RenderTransform is replaced. The element fades in
        // over 180 ms and slides up 10 units over 220 ms, and both animations hold their end
        // values.
        if(reduced)return;element.Opacity=0;var move=new TranslateTransform(0,10);element.RenderTransform=move;element.BeginAnimation(UIElement.OpacityProperty,new DoubleAnimation(0,1,TimeSpan.FromMilliseconds(180)));move.BeginAnimation(TranslateTransform.YProperty,new DoubleAnimation(10,0,TimeSpan.FromMilliseconds(220)));
    }
}
