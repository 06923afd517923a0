/*
 * Defines a nine-colour palette addressed by fixed string keys, plus a static Theme that styles
 * WinForms controls from the current palette. Palettes round-trip through "#RRGGBB" string
 * dictionaries. FromValues starts from the defaults, applies the valid entries, then runs
 * EnsureAccessible. EnsureAccessible blends colours toward black or white until each reaches a
 * contrast ratio of 4.5 against the surfaces it is drawn on, and collects the localized names of
 * the colours it changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BackupStart
{
    internal sealed class ThemePalette
    {
        /// <summary>
        /// The key order matches the DeNames and EnNames indexes, and it also sets the entry order
        /// in ToValues and in the settings file.
        /// </summary>
        public static readonly string[] Keys = new[] { "background", "header", "panel", "secondary_surface", "text", "muted", "accent", "button_text", "error" };
        private static readonly string[] DeNames = new[] { "Haupthintergrund", "Kopfbereich", "Karten / Flächen", "Sekundäre Flächen", "Primäre Schrift", "Sekundäre Schrift", "Akzent / Buttons", "Button-Schrift", "Fehlerfarbe" };
        private static readonly string[] EnNames = new[] { "Main background", "Header", "Cards / surfaces", "Secondary surfaces", "Primary text", "Secondary text", "Accent / buttons", "Button text", "Error color" };
        public Color Background, Header, Panel, SecondarySurface, Text, Muted, Accent, ButtonText, Error;
        /// <summary>
        /// Throws IndexOutOfRangeException unless the index is 0..8.
        /// </summary>
        public static string DisplayName(int index) { return L.IsEnglish ? EnNames[index] : DeNames[index]; }
        public static ThemePalette Defaults()
        {
            return new ThemePalette { Background = Color.FromArgb(24,28,30), Header = Color.FromArgb(34,40,43), Panel = Color.FromArgb(34,40,43), SecondarySurface = Color.FromArgb(43,50,53), Text = Color.FromArgb(235,239,239), Muted = Color.FromArgb(161,173,174), Accent = Color.FromArgb(57,165,158), ButtonText = Color.White, Error = Color.FromArgb(224,111,111) };
        }
        public ThemePalette Clone() { return new ThemePalette { Background=Background, Header=Header, Panel=Panel, SecondarySurface=SecondarySurface, Text=Text, Muted=Muted, Accent=Accent, ButtonText=ButtonText, Error=Error }; }
        /// <summary>
        /// An unknown key reads as black, and Set ignores an unknown key.
        /// </summary>
        public Color Get(string key) { switch(key){case "background":return Background;case "header":return Header;case "panel":return Panel;case "secondary_surface":return SecondarySurface;case "text":return Text;case "muted":return Muted;case "accent":return Accent;case "button_text":return ButtonText;case "error":return Error;default:return Color.Black;} }
        public void Set(string key, Color value){switch(key){case "background":Background=value;break;case "header":Header=value;break;case "panel":Panel=value;break;case "secondary_surface":SecondarySurface=value;break;case "text":Text=value;break;case "muted":Muted=value;break;case "accent":Accent=value;break;case "button_text":ButtonText=value;break;case "error":Error=value;break;}}
        /// <summary>
        /// Alpha is dropped. For example, the default accent (57,165,158) becomes "#39A59E".
        /// </summary>
        public Dictionary<string,string> ToValues(){var result=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);foreach(var key in Keys){var c=Get(key);result[key]="#"+c.R.ToString("X2")+c.G.ToString("X2")+c.B.ToString("X2");}return result;}
        /// <summary>
        /// Missing or unparsable entries keep their default colour. The list of corrected names is
        /// discarded here.
        /// </summary>
        public static ThemePalette FromValues(Dictionary<string,string> values){var p=Defaults();if(values!=null){string raw;foreach(var key in Keys)if(values.TryGetValue(key,out raw)){Color c;if(TryParse(raw,out c))p.Set(key,c);}}List<string> changed;p.EnsureAccessible(out changed);return p;}
        public void EnsureAccessible(out List<string> corrected)
        {
            corrected = new List<string>();
            var backgrounds = new[] { "background", "header", "panel", "secondary_surface" };
            Color adjusted;
            // Text must pass against all four surfaces. If a blend toward black or white passes,
            // only the text colour changes. Otherwise the text becomes pure black or white, and
            // each surface is adjusted against that new text instead.
            if (Find(Text, backgrounds.Select(Get).ToArray(), 4.5, out adjusted))
                SetChanged("text", adjusted, corrected);
            else
            {
                // Picks whichever of black or white has the higher minimum contrast across the
                // surfaces. A tie picks black.
                Color fallback = Worst(Color.Black, backgrounds.Select(Get).ToArray()) >= Worst(Color.White, backgrounds.Select(Get).ToArray()) ? Color.Black : Color.White;
                SetChanged("text", fallback, corrected);
                foreach (var key in backgrounds)
                {
                    // Compares against the Text field just set to the fallback. If no blend
                    // passes, Find's fallback still replaces the surface with black or white.
                    Find(Get(key), new[] { Text }, 4.5, out adjusted);
                    SetChanged(key, adjusted, corrected);
                }
            }
            // The order matters: muted, accent and error are checked against surfaces already
            // adjusted above. Button text is checked only after accent has settled, because it is
            // drawn on the accent colour.
            Find(Muted, backgrounds.Select(Get).ToArray(), 4.5, out adjusted);
            SetChanged("muted", adjusted, corrected);
            Find(Accent, new[] { Background, Header }, 4.5, out adjusted);
            SetChanged("accent", adjusted, corrected);
            Find(ButtonText, new[] { Accent }, 4.5, out adjusted);
            SetChanged("button_text", adjusted, corrected);
            Find(Error, backgrounds.Select(Get).ToArray(), 4.5, out adjusted);
            SetChanged("error", adjusted, corrected);
        }
        /// <summary>
        /// The ratio of the lighter to the darker relative luminance, each plus 0.05, ranging from
        /// 1 to 21. Black against white gives 1.05/0.05 = 21.
        /// </summary>
        public static double Contrast(Color a, Color b) { double x=Lum(a),y=Lum(b); return (Math.Max(x,y)+.05)/(Math.Min(x,y)+.05); }
        /// <summary>
        /// A tie favours black.
        /// </summary>
        public static Color BestText(Color background) { return Contrast(Color.Black,background) >= Contrast(Color.White,background) ? Color.Black : Color.White; }
        private void SetChanged(string key, Color value, List<string> corrected)
        {
            Color current = Get(key);
            // Compares by ARGB value because Color equality also compares names, and Color.White
            // is not equal to FromArgb(255,255,255).
            if (current.ToArgb() == value.ToArgb()) return;
            Set(key, value);
            int index = Array.IndexOf(Keys, key);
            corrected.Add(index >= 0 ? DisplayName(index) : key);
        }
        /// <summary>
        /// A colour that already passes is returned unchanged with true. Otherwise, for black and
        /// then white, it steps t from 0.001 to 1 and keeps the first passing blend in each
        /// direction, choosing the one nearer the desired colour. Ties favour black because the
        /// comparison is strict. It returns false only when even pure black and pure white both
        /// fail against some background.
        /// </summary>
        private static bool Find(Color desired, Color[] backgrounds, double minimum, out Color result)
        {
            if (backgrounds.All(delegate(Color bg){ return Contrast(desired,bg) >= minimum; })) { result = desired; return true; }
            Color best = desired; double bestDistance = double.MaxValue; bool found = false;
            foreach (var extreme in new[] { Color.Black, Color.White })
            for (int step = 1; step <= 1000; step++)
            {
                Color candidate = Blend(desired, extreme, step / 1000.0);
                if (!backgrounds.All(delegate(Color bg){ return Contrast(candidate,bg) >= minimum; })) continue;
                double distance = Dist(desired,candidate);
                if (distance < bestDistance) { best = candidate; bestDistance = distance; found = true; }
                break; // For this direction, the first passing blend is the closest to the user's color.
            }
            // With no passing blend, the result falls back to black or white, whichever has the
            // better worst-case contrast.
            if (!found) best = Worst(Color.Black,backgrounds) >= Worst(Color.White,backgrounds) ? Color.Black : Color.White;
            result = best; return found;
        }
        private static double Worst(Color f, Color[] bs) { return bs.Min(delegate(Color b){ return Contrast(f,b); }); }
        /// <summary>
        /// Relative luminance uses the sRGB channel weights. Channel linearizes each 0..1
        /// component, dividing by 12.92 at or below 0.03928 and applying the 2.4 power curve above
        /// it.
        /// </summary>
        private static double Lum(Color c) { return .2126*Channel(c.R/255.0)+.7152*Channel(c.G/255.0)+.0722*Channel(c.B/255.0); }
        private static double Channel(double v) { return v<=.03928?v/12.92:Math.Pow((v+.055)/1.055,2.4); }
        /// <summary>
        /// Squared RGB distance with no square root, which is enough for comparing candidates.
        /// </summary>
        private static double Dist(Color a, Color b) { return Math.Pow(a.R-b.R,2)+Math.Pow(a.G-b.G,2)+Math.Pow(a.B-b.B,2); }
        /// <summary>
        /// Each channel is rounded, and the result is fully opaque.
        /// </summary>
        private static Color Blend(Color a, Color b, double t) { return Color.FromArgb((int)Math.Round(a.R+(b.R-a.R)*t),(int)Math.Round(a.G+(b.G-a.G)*t),(int)Math.Round(a.B+(b.B-a.B)*t)); }
        /// <summary>
        /// Accepts surrounding whitespace, a leading '#' and exactly six hex digits, so "#39a59e"
        /// parses but "#FFF" is rejected.
        /// </summary>
        private static bool TryParse(string raw, out Color color) { color=Color.Black; string s=(raw??"").Trim().TrimStart('#'); int v; if(s.Length!=6||!int.TryParse(s,System.Globalization.NumberStyles.HexNumber,null,out v))return false; color=Color.FromArgb((v>>16)&255,(v>>8)&255,v&255); return true; }
    }
    internal static class Theme
    {
        /// <summary>
        /// Mutable shared palette. Controls copy its colours when they are created, so replacing it
        /// affects only controls made afterwards.
        /// </summary>
        public static ThemePalette Current = ThemePalette.Defaults();
        public static Color Background { get { return Current.Background; } }
        public static Color Header { get { return Current.Header; } }
        public static Color Panel { get { return Current.Panel; } }
        public static Color Secondary { get { return Current.SecondarySurface; } }
        public static Color Text { get { return Current.Text; } }
        public static Color Muted { get { return Current.Muted; } }
        public static Color Accent { get { return Current.Accent; } }
        public static Color Error { get { return Current.Error; } }
        public static Button Button(string text, int width, bool primary)
        {
            // Primary buttons use the accent background with ButtonText, the pair that
            // EnsureAccessible checks. Secondary buttons use Secondary with Text.
            var b = new Button { Text = text, Width = width, Height = 34, FlatStyle = FlatStyle.Flat,
                BackColor = primary ? Accent : Secondary, ForeColor = primary ? Current.ButtonText : Text,
                Font = new Font("Segoe UI Semibold", 9), Cursor = Cursors.Hand, UseVisualStyleBackColor = false };
            b.FlatAppearance.BorderSize = primary ? 0 : 1;
            b.FlatAppearance.BorderColor = Muted;
            return b;
        }
        public static TextBox TextBox(bool readOnly)
        {
            return new TextBox { ReadOnly = readOnly, BackColor = Secondary, ForeColor = Text, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Segoe UI", 9.5f) };
        }
        /// <summary>
        /// Sets only the form's own colours, font, position and icon.
        /// </summary>
        public static void Apply(Form form)
        {
            form.BackColor = Background; form.ForeColor = Text; form.Font = new Font("Segoe UI", 9);
            form.StartPosition = FormStartPosition.CenterScreen; form.Icon = SystemIcons.Application;
        }
    }
}
