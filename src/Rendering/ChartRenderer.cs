using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using AstrologyScreensaver.Engine;

namespace AstrologyScreensaver.Rendering;

/// <summary>
/// Renders a classic western natal chart (zodiac wheel + 12 houses + glyph
/// planets + aspect lines) into a WPF Canvas. All geometry is computed in
/// code — no external charting library required.
/// </summary>
public static class ChartRenderer
{
    // ---------------- Palette (lavender night sky / gold accents) ----------------
    // Cool dark-violet rim.
    private static readonly Color RimColor   = Color.FromRgb(0x28, 0x23, 0x46);
    private static readonly Color GoldColor  = Color.FromRgb(0xD4, 0xAF, 0x37);  // axes / ASC / cusp ticks
    private static readonly Color SilverColor= Color.FromRgb(0xC0, 0xC0, 0xD2);
    private static readonly Color DimColor   = Color.FromRgb(0x50, 0x46, 0x78);

    private static readonly Color[] SignElementColor = new Color[12];
    private static readonly Color FireColor  = Color.FromRgb(0xDC, 0x50, 0x3C);
    private static readonly Color EarthColor = Color.FromRgb(0x50, 0xB4, 0x50);
    private static readonly Color AirColor   = Color.FromRgb(0x50, 0xA0, 0xDC);
    private static readonly Color WaterColor = Color.FromRgb(0x3C, 0x78, 0xDC);

    private static readonly Color[] AspectColors = {
        Color.FromRgb(0xDC, 0xD2, 0x50),  // conjunction – yellow
        Color.FromRgb(0x50, 0xC8, 0xA0),  // sextile – cyan
        Color.FromRgb(0xD2, 0x50, 0x50),  // square – red
        Color.FromRgb(0x50, 0xB4, 0x50),  // trine – green
        Color.FromRgb(0xC8, 0x50, 0xA0),  // opposition – magenta
        Color.FromRgb(0xA0, 0x82, 0x50),  // quincunx – dim brown
    };

    private static readonly string[] ZodiacGlyphs = {
        "♈", "♉", "♊", "♋", "♌", "♍", "♎", "♏", "♐", "♑", "♒", "♓"
    };

    static ChartRenderer()
    {
        Color[] elemColors = { FireColor, EarthColor, AirColor, WaterColor };
        // Signs cycle fire, earth, air, water, so Aries is fire, Taurus earth, and so on round to
        // Pisces as water.
        for (int i = 0; i < 12; i++) SignElementColor[i] = elemColors[i % 4];
    }

    // -------------------------------------------------------------------------
    // Helpers: ecliptic longitude → canvas angle (which is screen-coords, with
    // 0° meaning 3 o'clock pointing right, going clockwise visually).
    //
    // We want the Ascendant on the left (canvas angle 180°), MC at the top
    // (canvas angle -90°). Ecliptic longitude increases counter-clockwise in
    // the standard chart, so:  canvasAngle = 180 - (eclipticLon - Asc).
    // -------------------------------------------------------------------------
    private static double EclToCanvas(double eclLon, double asc)
    {
        double a = 180.0 - (eclLon - asc);
        // C# % keeps the sign of the dividend, so 360 is added and the result reduced again. For
        // example, eclLon 200 with asc 10 gives 180 - 190 = -10, which becomes 350. With eclLon
        // equal to asc the result is 180, the left side. With asc + 90 it is 90, the bottom,
        // because canvas Y grows downward.
        return ((a % 360.0) + 360.0) % 360.0;
    }

    private static (double x, double y) Polar(double cx, double cy, double r, double canvasDeg)
    {
        double rad = canvasDeg * Math.PI / 180.0;
        return (cx + r * Math.Cos(rad), cy + r * Math.Sin(rad));
    }

    private static double Norm360(double d) => ((d % 360.0) + 360.0) % 360.0;

    // =========================================================================
    // PUBLIC ENTRY POINT
    // =========================================================================
    public static void Draw(Canvas canvas, ChartData chart)
    {
        canvas.Children.Clear();
        // Before layout ActualWidth is 0, and all radii would collapse. The canvas is cleared
        // first, so an early return still leaves no stale chart.
        if (canvas.ActualWidth < 10) return;

        double w  = canvas.ActualWidth;
        double h  = canvas.ActualHeight;
        // The wheel is 95% of the shorter side, so it fits any aspect ratio.
        double d  = Math.Min(w, h) * 0.95;
        double cx = w / 2;
        double cy = h / 2;
        double R  = d / 2;

        // Outer rim sits just at the canvas edge with a hair of padding; this
        // lets the zodiac band read as a standalone decorative halo instead
        // of being squeezed against the rim.
        double rRim         = R * 0.98;   // outer rim
        // These radii are fractions of R and must decrease inward in this order, or bands overlap
        // in the wrong order.
        double rZodiac      = R * 0.87;   // outer edge of zodiac band
        double rZodiacInner = R * 0.76;   // inner edge of zodiac band
        double rTick        = R * 0.73;   // outer end of house cusp ticks
        double rHouse       = R * 0.70;   // house band
        double rGlyphRing   = R * 0.58;   // planet glyph ring
        double rAspect      = R * 0.44;   // aspect circle
        double rEmblem      = R * 0.22;   // centre emblem

        // ---------- Backgrounds ----------
        // Top band tile — sits behind the zodiac glyphs.
        DrawRing(canvas, cx, cy, rRim,         Color.FromRgb(0x0E, 0x0B, 0x1E), RimColor, 1.0);
        // Children are stacked in the order they are added. Each smaller ring is drawn after the
        // larger one so it covers the larger one's centre, and that is how the bands are formed.
        DrawRing(canvas, cx, cy, rZodiacInner, Color.FromRgb(0x0E, 0x0B, 0x1E), RimColor, 0.5);
        // House band — slightly darker so cusps stand out.
        DrawRing(canvas, cx, cy, rHouse,       Color.FromRgb(0x0A, 0x08, 0x16), RimColor, 0.5);
        // Inner backdrop for the aspect lines.
        DrawRing(canvas, cx, cy, rAspect,      Color.FromRgb(0x0A, 0x08, 0x16), DimColor, 0.3);

        // ---------- Zodiac wheel (12 wedges + glyphs) ----------
        DrawZodiacWheel(canvas, cx, cy, rZodiac, rZodiacInner, chart.Ascendant);

        // ---------- Houses (lines + cusps + numbers) ----------
        DrawHouses(canvas, cx, cy, rHouse, rTick, chart);

        // ---------- Aspect lines (innermost circle) ----------
        DrawAspects(canvas, cx, cy, rAspect, chart);

        // ---------- Planets ----------
        DrawPlanets(canvas, cx, cy, rGlyphRing, rZodiacInner, chart);

        // ---------- Center decorative disc ----------
        DrawCenterEmblem(canvas, cx, cy, rEmblem);

        // ---------- Asc/Dsc acronyms in the rim ----------
        DrawAscDscLabels(canvas, cx, cy, rRim + 10, chart.Ascendant);
    }

    // =========================================================================
    // PIECES
    // =========================================================================

    // ---------- Zodiac wheel ----------
    private static void DrawZodiacWheel(Canvas canvas, double cx, double cy,
        double rOuter, double rInner, double asc)
    {
        for (int i = 0; i < 12; i++)
        {
            double signStart = i * 30.0;
            double signEnd   = signStart + 30.0;
            double cStart    = EclToCanvas(signStart, asc);
            double cEnd      = EclToCanvas(signEnd, asc);

            // Reverse order so the wedges look right when read clockwise on
            // screen.
            // Sign-element colour tints both the band fill and the underlying
            // number/glyph color so they stay matched.
            Color bandFill = SignElementColor[i];
            // Alpha 0x37 keeps the wedge a faint tint, while the glyph uses the full colour.
            Color bandTint = Color.FromArgb(0x37, bandFill.R, bandFill.G, bandFill.B);
            // cEnd is passed as the start on purpose. A higher longitude gives a smaller canvas
            // angle, so the sign's end lies clockwise-before its start. With asc 0 and Aries,
            // cStart is 180 and cEnd is 150, and the clockwise sweep from 150 to 180 is the 30°
            // wedge.
            DrawArcBand(canvas, cx, cy, rOuter, rInner, cEnd, cStart,
                new SolidColorBrush(bandTint), new SolidColorBrush(RimColor), 0.7);

            // Sign glyph at band centre.
            double midDeg = EclToCanvas(signStart + 15, asc);
            double glyphR = (rOuter + rInner) / 2;
            var (gx, gy) = Polar(cx, cy, glyphR, midDeg);
            DrawText(canvas, ZodiacGlyphs[i], gx, gy, 15, new SolidColorBrush(bandFill), center: true);
        }
    }

    // ---------- Houses ----------
    private static void DrawHouses(Canvas canvas, double cx, double cy,
        double rHouse, double rTick, ChartData chart)
    {
        double asc = chart.Ascendant;

        for (int i = 0; i < 12; i++)
        {
            var cusp = chart.Houses[i];
            // The modulo makes house 12's next cusp house 1. This assumes exactly 12 entries in
            // Houses.
            var next = chart.Houses[(i + 1) % 12];
            double cs = EclToCanvas(cusp.Longitude, asc);
            bool isAngular = (cusp.Number == 1 || cusp.Number == 4
                           || cusp.Number == 7 || cusp.Number == 10);

            // Cusp tick — a short radial line across the gap between the
            // house band and the zodiac band.
            var col = new SolidColorBrush(isAngular ? GoldColor : DimColor);
            double th = isAngular ? 1.5 : 0.6;
            var p0 = Polar(cx, cy, rHouse, cs);
            var p1 = Polar(cx, cy, rTick, cs);
            DrawLine(canvas, p0, p1, col, th);

            // House number — drawn in lavender.
            double span = Norm360(next.Longitude - cusp.Longitude);
            double midDeg = EclToCanvas(cusp.Longitude + span / 2, asc);
            // House numbers sit at 81% of the house radius, inside the cusp ticks.
            double numR = rHouse * 0.81;
            var (mx, my) = Polar(cx, cy, numR, midDeg);
            DrawBoldText(canvas, cusp.Number.ToString(), mx, my, 12,
                new SolidColorBrush(Color.FromRgb(0xA0, 0x50, 0xDC)), center: true);
        }
    }

    // ---------- Aspects ----------
    private static void DrawAspects(Canvas canvas, double cx, double cy,
        double r, ChartData chart)
    {
        double asc = chart.Ascendant;
        foreach (var asp in chart.Aspects)
        {
            // Planets is indexed by the enum's integer value, so the list order must match the
            // planet enum.
            var p1 = chart.Planets[(int)asp.Planet1];
            var p2 = chart.Planets[(int)asp.Planet2];
            var (x1, y1) = Polar(cx, cy, r, EclToCanvas(p1.Longitude, asc));
            var (x2, y2) = Polar(cx, cy, r, EclToCanvas(p2.Longitude, asc));

            // This index ties the array order to AspectType's values. The six entries must stay in
            // the enum's order.
            Color col = AspectColors[(int)asp.Type];
            // Tighter orbs draw bolder.
            double opacity = Math.Max(0.12, 1.0 - asp.Orb / 10.0);
            var strokeColor = Color.FromArgb((byte)(opacity * 210), col.R, col.G, col.B);
            // Only square, opposition and conjunction are solid. Every other aspect type is
            // dashed.
            bool dashed = asp.Type != AspectType.Square
                       && asp.Type != AspectType.Opposition
                       && asp.Type != AspectType.Conjunction;

            canvas.Children.Add(new Line
            {
                X1 = x1, Y1 = y1, X2 = x2, Y2 = y2,
                Stroke = new SolidColorBrush(strokeColor),
                StrokeThickness = asp.Orb < 1.5 ? 2.2 : 1.4,
                StrokeDashArray = dashed ? new DoubleCollection { 4, 2 } : null,
            });
        }
    }

    // ---------- Planets: anchor dot, glyph and readout ----------
    // Layout per planet:
    //   1. Tiny gold dot at the planet's true position — anchor / origin.
    //   2. Faint connector line from the dot to the glyph.
    //   3. Glyph (with subtle glow) on the glyph ring, nudged apart from
    //      its neighbours when crowded.
    //   4. Retro mark and degree readout beside the glyph.
    private static void DrawPlanets(Canvas canvas, double cx, double cy,
        double rGlyph, double rRing, ChartData chart)
    {
        double asc = chart.Ascendant;

        var placed = new List<(double glyphDeg, double trueDeg, PlanetPosition p)>();
        foreach (var p in chart.Planets)
        {
            double cdeg = EclToCanvas(p.Longitude, asc);
            placed.Add((cdeg, cdeg, p));
        }
        // The list is sorted by the true canvas angle so that planets close in the sky are next to
        // each other for the pairwise nudging below.
        placed.Sort((a, b) => a.trueDeg.CompareTo(b.trueDeg));

        // Collision nudging — glyphs closer than minSepDeg are pushed apart.
        const double minSepDeg   = 14.0;
        const double nudgeAmount = 3.5;
        // Five passes cap the work. A tight cluster may still overlap after them.
        for (int pass = 0; pass < 5; pass++)
        {
            for (int i = 1; i <= placed.Count; i++)
            {
                // The list is sorted, so this difference is normally small and positive. After
                // nudging, the previous glyph can end up past the current one; for example 100 and
                // 98 give Norm360(-2) = 358, which the next line turns back into 2. The last step
                // wraps round to compare the last glyph with the first, across 0/360.
                int k = i % placed.Count;
                double delta = Norm360(placed[k].glyphDeg - placed[i - 1].glyphDeg);
                if (delta > 300) delta = 360 - delta;
                if (delta < minSepDeg)
                {
                    var prev = placed[i - 1];
                    var cur  = placed[k];
                    // Each hit moves the pair 7° further apart. Over five passes one pair can move
                    // at most 35°. Only glyphDeg is changed; trueDeg keeps the true angle for the
                    // anchor dot. Nudged angles can drift below 0 or above 360, which Polar
                    // accepts because cos and sin are periodic.
                    placed[i - 1] = (prev.glyphDeg - nudgeAmount, prev.trueDeg, prev.p);
                    placed[k]     = (cur.glyphDeg  + nudgeAmount, cur.trueDeg,  cur.p);
                }
            }
        }

        // Anchor dots live just inside the ring's edge — close enough
        // that the trail to the glyph reads as a measured little leader.
        const double dotInset    = 5;

        foreach (var (glyphDeg, trueDeg, p) in placed)
        {
            // The dot uses the true angle while the glyph uses the nudged one. The connector line
            // shows which glyph belongs to which position.
            var (px, py) = Polar(cx, cy, rRing - dotInset, trueDeg);
            var (gx, gy) = Polar(cx, cy, rGlyph,           glyphDeg);

            // ---- (1) tiny gold dot on the ring ----
            DrawFilledCircle(canvas, px, py, 2.5, new SolidColorBrush(GoldColor));

            // ---- (2) faint connector line dot → glyph ----
            DrawLine(canvas, (px, py), (gx, gy),
                new SolidColorBrush(Color.FromArgb(70, 200, 175, 80)), 0.5);

            // ---- (3) Planet glyph (with subtle glow) ----
            bool retro = p.IsRetrograde;
            Color glyphColor = retro
                ? Color.FromRgb(0xFF, 0x6E, 0x46)        // warm coral for retro pop
                : SilverColor;
            Color shadow = retro
                ? Color.FromArgb(120, 0xFF, 0x50, 0x28)  // subtle warm halo
                : Color.FromArgb(100, 0x8C, 0xA0, 0xFF); // cool silver-blue halo
            DrawGlowText(canvas, p.Symbol, gx, gy, 19, glyphColor, shadow);

            // ---- (4) ℞ retro indicator (up-right of glyph) ----
            if (retro)
            {
                // This is not centred, so the point is the top-left corner offset up and right of
                // the glyph centre.
                DrawText(canvas, "℞", gx + 9, gy - 9, 9,
                    new SolidColorBrush(Color.FromRgb(0xFF, 0x6E, 0x46)), center: false);
            }

            // ---- (5) Bold degree + arcminute readout below the glyph ----
            DrawBoldText(canvas,
                $"{p.DegWhole}°{p.ArcMin:00}'",
                gx, gy + 16, 10,
                new SolidColorBrush(Color.FromRgb(0x82, 0x78, 0xAA)), center: true);
        }
    }

    // ---------- Center emblem ----------
    // Subtle radial glow (lavender) as a decorative centerpiece.
    private static void DrawCenterEmblem(Canvas canvas, double cx, double cy, double r)
    {
        // Soft glow disc.
        var glow = new RadialGradientBrush(
            Color.FromArgb(40, 0x78, 0x50, 0xC8),
            Color.FromArgb( 0, 0x00, 0x00, 0x00));
        // Passing r × 1.5 as the radius makes the glow 3r wide, spreading past rEmblem. The
        // gradient fades to fully transparent at its rim.
        DrawFilledEllipse(canvas, cx, cy, r * 1.5, glow);
    }

    // ---------- Asc / Dsc axis labels in the rim ----------
    // A pair of small gold acronyms sit just outside the zodiac band on the
    // horizontal Asc/Dsc axis so the chart's primary axis is unmistakable.
    private static void DrawAscDscLabels(Canvas canvas, double cx, double cy, double r, double asc)
    {
        // Asc is on the canvas-left; Dsc is on the canvas-right.
        DrawText(canvas, "ASC", cx - r - 32, cy - 8, 10,
            new SolidColorBrush(GoldColor), center: false);
        DrawText(canvas, "DSC", cx + r + 6,  cy - 8, 10,
            new SolidColorBrush(GoldColor), center: false);
    }

    // =========================================================================
    // PRIMITIVES
    // =========================================================================

    private static void DrawRing(Canvas canvas, double cx, double cy, double r,
        Color fill, Color stroke, double thick)
    {
        var ell = new Ellipse
        {
            Width  = r * 2,
            Height = r * 2,
            Fill   = new SolidColorBrush(fill),
            Stroke = new SolidColorBrush(stroke),
            StrokeThickness = thick
        };
        Canvas.SetLeft(ell, cx - r);
        Canvas.SetTop (ell, cy - r);
        canvas.Children.Add(ell);
    }

    private static void DrawFilledCircle(Canvas canvas, double cx, double cy, double r, Brush fill)
    {
        var ell = new Ellipse
        {
            Width  = r * 2,
            Height = r * 2,
            Fill   = fill
        };
        Canvas.SetLeft(ell, cx - r);
        Canvas.SetTop (ell, cy - r);
        canvas.Children.Add(ell);
    }

    private static void DrawFilledEllipse(Canvas canvas, double cx, double cy, double r, Brush fill)
    {
        // Used for the radial-gradient center emblem.
        var ell = new Ellipse
        {
            Width  = r * 2,
            Height = r * 2,
            Fill   = fill
        };
        Canvas.SetLeft(ell, cx - r);
        Canvas.SetTop (ell, cy - r);
        canvas.Children.Add(ell);
    }

    private static void DrawLine(Canvas canvas, (double x, double y) a, (double x, double y) b,
        Brush stroke, double thick)
    {
        canvas.Children.Add(new Line
        {
            X1 = a.x, Y1 = a.y, X2 = b.x, Y2 = b.y,
            Stroke = stroke, StrokeThickness = thick
        });
    }

    private static void DrawText(Canvas canvas, string text, double cx, double cy,
        double size, Brush fg, bool center)
    {
        var tb = new TextBlock
        {
            Text       = text,
            FontSize   = size,
            Foreground = fg,
            FontFamily = new FontFamily("Segoe UI Symbol, Arial Unicode MS, Symbola")
        };
        // Measure fills DesiredSize before layout so the text can be centred now. 300×300 is only
        // an upper bound for these short strings.
        tb.Measure(new Size(300, 300));
        Canvas.SetLeft(tb, center ? cx - tb.DesiredSize.Width / 2 : cx);
        Canvas.SetTop (tb, center ? cy - tb.DesiredSize.Height / 2 : cy);
        canvas.Children.Add(tb);
    }

    private static void DrawBoldText(Canvas canvas, string text, double cx, double cy,
        double size, Brush fg, bool center)
    {
        var tb = new TextBlock
        {
            Text       = text,
            FontSize   = size,
            FontWeight = FontWeights.Bold,
            Foreground = fg,
            FontFamily = new FontFamily("Segoe UI Symbol, Arial Unicode MS, Symbola")
        };
        tb.Measure(new Size(300, 300));
        Canvas.SetLeft(tb, center ? cx - tb.DesiredSize.Width / 2 : cx);
        Canvas.SetTop (tb, center ? cy - tb.DesiredSize.Height / 2 : cy);
        canvas.Children.Add(tb);
    }

    private static void DrawGlowText(Canvas canvas, string text, double cx, double cy,
        double size, Color fg, Color glowColor)
    {
        var tb = new TextBlock
        {
            Text       = text,
            FontSize   = size,
            Foreground = new SolidColorBrush(fg),
            FontFamily = new FontFamily("Segoe UI Symbol, Arial Unicode MS, Symbola"),
            Effect     = new DropShadowEffect
            {
                Color       = glowColor,
                BlurRadius  = 10,
                ShadowDepth = 0,
                Opacity     = 0.9
            }
        };
        tb.Measure(new Size(300, 300));
        Canvas.SetLeft(tb, cx - tb.DesiredSize.Width / 2);
        Canvas.SetTop (tb, cy - tb.DesiredSize.Height / 2);
        canvas.Children.Add(tb);
    }

    /// <summary>
    /// Draws an annular sector (band of a circle) using a Path with two arcs.
    /// Angles are in canvas space (0° = right, clockwise on screen).
    /// </summary>
    private static void DrawArcBand(Canvas canvas,
        double cx, double cy,
        double rOuter, double rInner,
        double startDeg, double endDeg,
        Brush fill, Brush stroke, double strokeThick)
    {
        // Ensure startDeg < endDeg after normalisation
        double sweep = Norm360(endDeg - startDeg);
        // A zero sweep would put the arc's start and end on the same point, and the band would
        // vanish or be drawn oddly, so it is clamped to a sliver.
        if (sweep < 0.1) sweep = 0.1;

        // WPF needs the large-arc flag to choose between the two arcs that join the same points.
        // It is set only when the sweep is over 180°.
        bool largeArc = sweep > 180.0;

        double sRad = startDeg * Math.PI / 180.0;
        double eRad = (startDeg + sweep) * Math.PI / 180.0;

        // In WPF canvas, Y increases downward. Canvas angle θ maps to
        // x = cx + r*cos(θ), y = cy + r*sin(θ).
        var outerStart = new Point(cx + rOuter * Math.Cos(sRad), cy + rOuter * Math.Sin(sRad));
        var outerEnd   = new Point(cx + rOuter * Math.Cos(eRad), cy + rOuter * Math.Sin(eRad));
        var innerEnd   = new Point(cx + rInner * Math.Cos(eRad), cy + rInner * Math.Sin(eRad));
        var innerStart = new Point(cx + rInner * Math.Cos(sRad), cy + rInner * Math.Sin(sRad));

        // IsClosed adds the final radial edge from innerStart back to outerStart.
        var fig = new PathFigure { StartPoint = outerStart, IsClosed = true, IsFilled = true };
        // Outer arc: clockwise
        fig.Segments.Add(new ArcSegment(
            outerEnd, new Size(rOuter, rOuter),
            0, largeArc, SweepDirection.Clockwise, true));
        // Radial line down to inner arc end
        fig.Segments.Add(new LineSegment(innerEnd, true));
        // Inner arc: from eRad back to sRad, counter-clockwise
        fig.Segments.Add(new ArcSegment(
            innerStart, new Size(rInner, rInner),
            0, largeArc, SweepDirection.Counterclockwise, true));

        var geom = new PathGeometry();
        geom.Figures.Add(fig);
        canvas.Children.Add(new System.Windows.Shapes.Path
        {
            Data            = geom,
            Fill            = fill,
            Stroke          = stroke,
            StrokeThickness = strokeThick
        });
    }
}
