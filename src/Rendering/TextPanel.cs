/*
 * Rebuilds a WPF StackPanel as a text summary of one ChartData: date, Moon, planet list,
 * Ascendant, up to eighteen aspects, retrograde bodies and an element count. Build clears the
 * panel first, so each call replaces the previous chart rather than appending to it. Every data
 * row is a two-column Grid built by AddRow or AddAspectRow from TextBlocks made by MakeText.
 * Colours are fixed per role, with retrograde bodies and each aspect type getting their own.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using AstrologyScreensaver.Engine;

namespace AstrologyScreensaver.Rendering;

public static class TextPanel
{
    /// <summary>
    /// Both arrays follow ZodiacSign order and are indexed by (int)Sign.
    /// </summary>
    static readonly string[] SignNames =
    {
        "Aries","Taurus","Gemini","Cancer","Leo","Virgo",
        "Libra","Scorpio","Sagittarius","Capricorn","Aquarius","Pisces"
    };
    static readonly string[] SignGlyphs = { "♈","♉","♊","♋","♌","♍","♎","♏","♐","♑","♒","♓" };

    static readonly Color Gold   = Color.FromRgb(212,175, 55);
    static readonly Color Silver = Color.FromRgb(200,195,220);
    static readonly Color Dim    = Color.FromRgb(120,110,160);
    static readonly Color Retro  = Color.FromRgb(255,120, 80);

    public static void Build(StackPanel panel, ChartData chart)
    {
        panel.Children.Clear();
        panel.Background = new SolidColorBrush(Color.FromRgb(10, 8, 22));

        AddSpacer(panel, 12);
        AddHeader(panel, "✦  Current Sky  ✦");
        // The chart moment is converted to local time for display only.
        AddSub(panel, chart.Moment.ToLocalTime().ToString("dddd, MMMM d yyyy  HH:mm"));
        AddSeparator(panel);

        // ── Moon phase ───────────────────────────────────────────────────
        AddSectionTitle(panel, "Moon");
        // Planets is indexed by PlanetId because the engine adds bodies in SwePlanets order;
        // reordering that array breaks this index.
        var moon = chart.Planets[(int)PlanetId.Moon];
        AddRow(panel, $"{chart.MoonPhase}  {chart.MoonIllumination:0}%",
                      $"{SignGlyphs[(int)moon.Sign]} {SignNames[(int)moon.Sign]}  {moon.DegStr}",
               Gold, Silver);
        AddSeparator(panel);

        // ── Planet positions ─────────────────────────────────────────────
        AddSectionTitle(panel, "Planets");
        // Planets are listed in the order the engine added them.
        foreach (var p in chart.Planets)
        {
            string pName = PlanetPosition.PlanetNames[p.Planet];
            string pSym  = PlanetPosition.PlanetSymbols[p.Planet];
            string sign  = SignGlyphs[(int)p.Sign] + " " + SignNames[(int)p.Sign];
            string retro = p.IsRetrograde ? " ℞" : "";
            // Only non-retrograde speeds get an explicit "+", since negative speeds already carry
            // their minus sign; a zero speed therefore shows as "+0.000°/d".
            string spd   = $"  {(p.IsRetrograde?"" : "+")}{p.Speed:0.000}°/d";
            AddPlanetRow(panel, pSym + " " + pName + retro, sign + "  " + p.DegStr + spd, p.IsRetrograde);
        }
        AddSeparator(panel);

        // ── Angles ───────────────────────────────────────────────────────
        AddSectionTitle(panel, "Angles");
        AddRow(panel, "ASC  " + SignGlyphs[(int)chart.AscSign] + " " + SignNames[(int)chart.AscSign], chart.AscDegStr, Gold, Silver);
        AddSeparator(panel);

        // ── Aspects ──────────────────────────────────────────────────────
        AddSectionTitle(panel, "Active Aspects");
        int count = 0;
        foreach (var asp in chart.Aspects)
        {
            // The pre-increment stops the loop at the nineteenth entry, so at most 18 rows appear.
            // Because aspects arrive sorted by orb, these are the tightest ones.
            if (++count > 18) break;
            string s1    = PlanetPosition.PlanetSymbols[asp.Planet1];
            string s2    = PlanetPosition.PlanetSymbols[asp.Planet2];
            string n1    = PlanetPosition.PlanetNames[asp.Planet1];
            string n2    = PlanetPosition.PlanetNames[asp.Planet2];
            // → marks an applying aspect and ← a separating one.
            string aSym  = asp.IsApplying ? "→" : "←";
            string orbS  = $"{asp.Orb:0.0}°";
            var col      = GetAspectColor(asp.Type);
            AddAspectRow(panel, $"{s1} {asp.Symbol} {s2}", $"{n1} {asp.Symbol} {asp.Name} {n2}  {aSym} {orbS}", col);
        }
        AddSeparator(panel);

        // ── Retrograde ───────────────────────────────────────────────────
        AddSectionTitle(panel, "Retrograde");
        bool anyRetro = false;
        foreach (var p in chart.Planets)
        {
            if (!p.IsRetrograde) continue;
            anyRetro = true;
            // Only negative speeds reach this line, so the format string's negative section is the
            // one applied.
            AddRow(panel, PlanetPosition.PlanetSymbols[p.Planet] + " " + PlanetPosition.PlanetNames[p.Planet] + " ℞",
                   $"{p.Speed:+0.000;-0.000;0.000}°/d", Retro, Dim);
        }
        // The placeholder line appears only when no body has a negative speed.
        if (!anyRetro) AddSub(panel, "No retrograde planets");
        AddSeparator(panel);

        // ── Element/modality ─────────────────────────────────────────────
        AddSectionTitle(panel, "Element Balance");
        AddElementBalance(panel, chart);
        AddSpacer(panel, 10);
    }

    // ── Low-level builders ────────────────────────────────────────────────

    private static void AddHeader(StackPanel p, string text)
    {
        p.Children.Add(new TextBlock
        {
            Text = text, FontSize = 19, FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Gold),
            Margin = new Thickness(12,0,0,2),
            FontFamily = new FontFamily("Segoe UI Symbol, Arial Unicode MS"),
            TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Stretch
        });
    }

    private static void AddSectionTitle(StackPanel p, string text)
    {
        p.Children.Add(new TextBlock
        {
            Text = text.ToUpper(), FontSize = 11,
            Foreground = new SolidColorBrush(Color.FromRgb(140, 120, 180)),
            Margin = new Thickness(12, 6, 0, 2),
            FontFamily = new FontFamily("Segoe UI, Arial")
        });
    }

    private static void AddSub(StackPanel p, string text)
    {
        p.Children.Add(new TextBlock
        {
            Text = text, FontSize = 11, Foreground = new SolidColorBrush(Dim),
            Margin = new Thickness(12,0,0,2), FontFamily = new FontFamily("Segoe UI, Arial"),
            TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Stretch
        });
    }

    private static void AddSeparator(StackPanel p)
    {
        p.Children.Add(new Border
        {
            Height = 1, Margin = new Thickness(10,5,10,5),
            Background = new SolidColorBrush(Color.FromRgb(40, 32, 60))
        });
    }

    private static void AddSpacer(StackPanel p, double h)
    {
        p.Children.Add(new Border { Height = h });
    }

    private static void AddRow(StackPanel p, string left, string right, Color leftColor, Color rightColor)
    {
        var grid = new Grid { Margin = new Thickness(10, 1, 10, 1) };
        // Two equal star columns split the width evenly, with the right-hand text aligned to the
        // right edge.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var l = MakeText(left,  leftColor, 13);
        var r = MakeText(right, rightColor, 13);
        r.TextAlignment = TextAlignment.Right;

        Grid.SetColumn(l, 0); Grid.SetColumn(r, 1);
        grid.Children.Add(l); grid.Children.Add(r);
        p.Children.Add(grid);
    }

    private static void AddPlanetRow(StackPanel p, string left, string right, bool retro)
    {
        // Retrograde rows switch both columns to warm colours instead of silver and dim.
        AddRow(p, left, right, retro ? Retro : Silver, retro ? Color.FromRgb(180,90,60) : Dim);
    }

    private static void AddAspectRow(StackPanel p, string glyphs, string fullText, Color col)
    {
        var grid = new Grid { Margin = new Thickness(10, 1, 10, 1) };
        // The glyph column is a fixed 52 units wide so the symbols line up, and the description
        // wraps in the remaining space.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(52) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var g = MakeText(glyphs, col, 14);
        var t = MakeText(fullText, Dim, 11);
        t.TextWrapping = TextWrapping.Wrap;

        Grid.SetColumn(g, 0); Grid.SetColumn(t, 1);
        grid.Children.Add(g); grid.Children.Add(t);
        p.Children.Add(grid);
    }

    /// <summary>
    /// The comma-separated font list gives WPF fallback families for the astrological glyphs.
    /// </summary>
    private static TextBlock MakeText(string text, Color color, double size) => new TextBlock
    {
        Text = text, FontSize = size, Foreground = new SolidColorBrush(color),
        FontFamily = new FontFamily("Segoe UI Symbol, Arial Unicode MS"),
        VerticalAlignment = VerticalAlignment.Center
    };

    /// <summary>
    /// Silver is returned only for a value outside the six named aspect types.
    /// </summary>
    private static Color GetAspectColor(AspectType t) => t switch
    {
        AspectType.Conjunction  => Color.FromRgb(220,210, 80),
        AspectType.Sextile      => Color.FromRgb( 80,200,160),
        AspectType.Square       => Color.FromRgb(210, 80, 80),
        AspectType.Trine        => Color.FromRgb( 80,180, 80),
        AspectType.Opposition   => Color.FromRgb(200, 80,160),
        AspectType.Quincunx     => Color.FromRgb(160,130, 80),
        _ => Silver
    };

    private static void AddElementBalance(StackPanel panel, ChartData chart)
    {
        int[] counts = new int[4]; // Fire, Earth, Air, Water
        // Sign index modulo 4 follows the fire, earth, air, water cycle: Aries 0 is Fire, Taurus 1
        // is Earth, and Leo 4 is Fire again. Every entry in Planets is counted, including the
        // North Node and Chiron, so the four totals add up to the number of bodies.
        foreach (var pl in chart.Planets)
            counts[(int)pl.Sign % 4]++;
        string[] labels = { "🔥 Fire", "🌍 Earth", "💨 Air", "💧 Water" };
        Color[]  cols   = { Color.FromRgb(220,100,60), Color.FromRgb(100,180,80),
                            Color.FromRgb(100,160,220), Color.FromRgb( 80,120,220) };
        // The plural "s" is dropped only for a count of exactly one, so a count of zero reads "0
        // planets".
        for (int i = 0; i < 4; i++)
            AddRow(panel, labels[i], $"{counts[i]} planet{(counts[i]!=1?"s":"")}", cols[i], Dim);
    }
}
