/*
 * Turns a UTC moment and observer coordinates into a chart snapshot: ecliptic positions for twelve
 * bodies, Placidus house cusps with Ascendant and Midheaven, aspects between every pair of bodies,
 * and the Moon's phase. ComputeChart drives the whole path, creating and closing its own SwissEph
 * instance per call, so no ephemeris state carries over between calls. The data classes hold raw
 * numbers and derive sign, degree and display strings on demand. Positions are added in SwePlanets
 * order, which matches the PlanetId declaration order, so callers may index Planets by
 * (int)PlanetId.
 */
using System;
using System.Collections.Generic;
using SwissEphNet;

namespace AstrologyScreensaver.Engine
{
    // ─────────────────────────────────────────────────────────────────────────
    //  Our own enums
    // ─────────────────────────────────────────────────────────────────────────
    public enum PlanetId
    {
        Sun, Moon, Mercury, Venus, Mars, Jupiter,
        Saturn, Uranus, Neptune, Pluto, NorthNode, Chiron
    }

    public enum AspectType
    {
        Conjunction, Sextile, Square, Trine, Opposition, Quincunx
    }

    public enum ZodiacSign
    {
        /// <summary>
        /// The order follows the zodiac from 0° longitude, so longitude divided by 30 casts
        /// directly to a sign, and the index modulo 4 cycles through fire, earth, air and water.
        /// </summary>
        Aries, Taurus, Gemini, Cancer, Leo, Virgo,
        Libra, Scorpio, Sagittarius, Capricorn, Aquarius, Pisces
    }

    // ─────────────────────────────────────────────────────────────────────────
    //  Plain data models
    // ─────────────────────────────────────────────────────────────────────────
    public class PlanetPosition
    {
        public PlanetId Planet     { get; set; }
        public double   Longitude  { get; set; }
        public double   Latitude   { get; set; }
        public double   Distance   { get; set; }
        public double   Speed      { get; set; }
        /// <summary>
        /// Speed is the daily change in longitude, so a negative value means apparent backward
        /// motion.
        /// </summary>
        public bool     IsRetrograde => Speed < 0;
        /// <summary>
        /// Example: longitude 95.5 gives (int)(95.5/30) = 3, Cancer, with 5.5° in sign shown as "5°
        /// 30'". ArcMin truncates rather than rounds, so 5.999° displays as 5° 59'.
        /// </summary>
        public ZodiacSign Sign     => (ZodiacSign)((int)(Longitude / 30) % 12);
        public double DegreeInSign => Longitude % 30.0;
        public int    DegWhole     => (int)DegreeInSign;
        public int    ArcMin       => (int)((DegreeInSign - DegWhole) * 60.0);
        public string DegStr       => $"{DegWhole}° {ArcMin:00}'";

        public static readonly Dictionary<PlanetId,string> PlanetSymbols = new()
        {
            {PlanetId.Sun,"☉"},{PlanetId.Moon,"☽"},{PlanetId.Mercury,"☿"},
            {PlanetId.Venus,"♀"},{PlanetId.Mars,"♂"},{PlanetId.Jupiter,"♃"},
            {PlanetId.Saturn,"♄"},{PlanetId.Uranus,"♅"},{PlanetId.Neptune,"♆"},
            {PlanetId.Pluto,"♇"},{PlanetId.NorthNode,"☊"},{PlanetId.Chiron,"⚷"}
        };
        public static readonly Dictionary<PlanetId,string> PlanetNames = new()
        {
            {PlanetId.Sun,"Sun"},{PlanetId.Moon,"Moon"},{PlanetId.Mercury,"Mercury"},
            {PlanetId.Venus,"Venus"},{PlanetId.Mars,"Mars"},{PlanetId.Jupiter,"Jupiter"},
            {PlanetId.Saturn,"Saturn"},{PlanetId.Uranus,"Uranus"},{PlanetId.Neptune,"Neptune"},
            {PlanetId.Pluto,"Pluto"},{PlanetId.NorthNode,"North Node"},{PlanetId.Chiron,"Chiron"}
        };

        public string Symbol => PlanetSymbols[Planet];
    }

    public class AspectData
    {
        public PlanetId   Planet1    { get; set; }
        public PlanetId   Planet2    { get; set; }
        public AspectType Type       { get; set; }
        /// <summary>
        /// Orb is the absolute distance in degrees from the exact aspect angle.
        /// </summary>
        public double     Orb        { get; set; }
        public bool       IsApplying { get; set; }

        public static readonly Dictionary<AspectType,string> AspectSymbols = new()
        {
            {AspectType.Conjunction,"☌"},{AspectType.Sextile,"⚹"},
            {AspectType.Square,"□"},{AspectType.Trine,"△"},
            {AspectType.Opposition,"☍"},{AspectType.Quincunx,"⚻"}
        };
        public static readonly Dictionary<AspectType,string> AspectNames = new()
        {
            {AspectType.Conjunction,"Conjunction"},{AspectType.Sextile,"Sextile"},
            {AspectType.Square,"Square"},{AspectType.Trine,"Trine"},
            {AspectType.Opposition,"Opposition"},{AspectType.Quincunx,"Quincunx"}
        };
        /// <summary>
        /// With these angles and DefaultOrbs, accepted separations fall in 0–10, 54–66, 82–98,
        /// 112–128, 147–153 and 170–180 degrees. The bands never overlap, so a pair of bodies gets
        /// at most one aspect.
        /// </summary>
        public static readonly Dictionary<AspectType,double> AspectAngles = new()
        {
            {AspectType.Conjunction,0},{AspectType.Sextile,60},
            {AspectType.Square,90},{AspectType.Trine,120},
            {AspectType.Opposition,180},{AspectType.Quincunx,150}
        };
        public static readonly Dictionary<AspectType,double> DefaultOrbs = new()
        {
            {AspectType.Conjunction,10},{AspectType.Sextile,6},
            {AspectType.Square,8},{AspectType.Trine,8},
            {AspectType.Opposition,10},{AspectType.Quincunx,3}
        };

        public string Symbol => AspectSymbols[Type];
        public string Name   => AspectNames[Type];
    }

    public class HouseCusp
    {
        public int Number { get; set; }
        public double Longitude { get; set; }
        public ZodiacSign Sign    => (ZodiacSign)((int)(Longitude / 30) % 12);
        public double DegreeInSign => Longitude % 30.0;
        public int    DegWhole    => (int)DegreeInSign;
        public int    ArcMin      => (int)((DegreeInSign - DegWhole) * 60.0);
        public string DegStr      => $"{DegWhole}° {ArcMin:00}'";
    }

    public class ChartData
    {
        public DateTime            Moment         { get; set; }
        public double              Ascendant      { get; set; }
        public double              Midheaven      { get; set; }
        public List<PlanetPosition> Planets       { get; set; } = new();
        public List<HouseCusp>     Houses         { get; set; } = new();
        public List<AspectData>    Aspects        { get; set; } = new();
        public string              MoonPhase      { get; set; } = "";
        public double              MoonPhaseAngle { get; set; }
        public double              MoonIllumination { get; set; }
        public string              EngineInfo     { get; set; } = "";

        static string ToSignDegStr(double lon)
        {
            // d % 1 takes the fractional degree, so a longitude of 123.75 yields 3° 45'.
            double d = lon % 30.0;
            return $"{(int)d}° {(int)((d % 1) * 60.0):00}'";
        }
        public string AscDegStr => ToSignDegStr(Ascendant);
        public string McDegStr  => ToSignDegStr(Midheaven);
        public ZodiacSign AscSign => (ZodiacSign)((int)(Ascendant / 30) % 12);
        public ZodiacSign McSign  => (ZodiacSign)((int)(Midheaven / 30) % 12);
    }

    // ─────────────────────────────────────────────────────────────────────────
    //  Astrology Engine  (SwissEphNet implementation)
    // ─────────────────────────────────────────────────────────────────────────
    public static class AstrologyEngine
    {
        // Swiss Ephemeris constants
        const int SE_SUN=0, SE_MOON=1, SE_MERCURY=2, SE_VENUS=3, SE_MARS=4,
                  SE_JUPITER=5, SE_SATURN=6, SE_URANUS=7, SE_NEPTUNE=8, SE_PLUTO=9,
                  SE_MEAN_NODE=10, SE_CHIRON=15;
        const int SEFLG_SWIEPH=2, SEFLG_MOSEPH=4, SEFLG_SPEED=256;

        // Planet ids array the engine will compute, in display order
        static readonly int[] SwePlanets = { SE_SUN, SE_MOON, SE_MERCURY, SE_VENUS, SE_MARS,
                                              SE_JUPITER, SE_SATURN, SE_URANUS, SE_NEPTUNE,
                                              SE_PLUTO, SE_MEAN_NODE, SE_CHIRON };

        // ── Normalise to 0-360 ────────────────────────────────────────────
        static double Norm(double d) => ((d % 360.0) + 360.0) % 360.0;
        /// <summary>
        /// Norm wraps any angle into [0,360), so -10 becomes 350. NormPI then maps into (-180,180],
        /// so 350 becomes -10 and 180 stays 180.
        /// </summary>
        static double NormPI(double d) { d=Norm(d); return d>180? d-360: d; }

        // ── Main computation ──────────────────────────────────────────────
        public static ChartData ComputeChart(DateTime utcTime,
                                              double latitude  = 40.7128,
                                              double longitude = -74.0060)
        {
            // A fresh instance per call is closed before returning; passing null asks for the
            // library's default ephemeris path.
            var swe = new SwissEph();
            swe.swe_set_ephe_path(null);

            // The time of day is passed as fractional hours, so 13:30:00 becomes 13.5;
            // milliseconds are dropped.
            double jd = swe.swe_julday(utcTime.Year, utcTime.Month, utcTime.Day,
                                       utcTime.Hour + utcTime.Minute/60.0 + utcTime.Second/3600.0,
                                       1); // 1 = Gregorian

            var chart = new ChartData { Moment = utcTime, EngineInfo = $"JD {jd:F2} · {utcTime:HH:mm:ss} UTC" };

            // ── Planet positions ──────────────────────────────────────────
            var ids    = (PlanetId[])Enum.GetValues(typeof(PlanetId));
            // ids[i] pairs with SwePlanets[i] by position, relying on both listing the bodies in
            // the same order.
            for (int i = 0; i < SwePlanets.Length; i++)
            {
                var xx = new double[6];
                string serr = "";
                // Chiron alone is requested from the file-based Swiss Ephemeris; every other body
                // uses SEFLG_MOSEPH, the built-in Moshier ephemeris. Both add SEFLG_SPEED so that
                // xx[3] receives daily motion.
                int flag = SwePlanets[i] == SE_CHIRON
                         ? SEFLG_SWIEPH | SEFLG_SPEED
                         : SEFLG_MOSEPH | SEFLG_SPEED;

                int ret = swe.swe_calc_ut(jd, SwePlanets[i], flag, xx, ref serr);
                // Only a failed Chiron call gets a substitute: a linear drift of 2.590° per year
                // from 29.1° at a fixed reference Julian day, with zero latitude, a fixed distance
                // and a fixed small forward speed.
                if (ret < 0 && SwePlanets[i] == SE_CHIRON)
                {
                    // Chiron fallback: rough linear approximation
                    double years = (jd - 2461191.5) / 365.25;
                    double lon = Norm(29.1 + 2.590 * years);
                    xx[0] = lon; xx[1] = 0; xx[2] = 8.5; xx[3] = 0.019;
                }

                // Longitude is normalised into [0,360) so the sign and degree properties stay in
                // range.
                chart.Planets.Add(new PlanetPosition
                {
                    Planet     = ids[i],
                    Longitude  = Norm(xx[0]),
                    Latitude   = xx[1],
                    Distance   = xx[2],
                    Speed      = xx[3]
                });
            }

            // ── Houses & Angles ───────────────────────────────────────────
            var cusps = new double[13];
            var ascmc = new double[10];
            // 'P' selects Placidus houses. cusps[1..12] hold the twelve cusp longitudes and
            // cusps[0] is not read, while ascmc[0] and ascmc[1] give the Ascendant and Midheaven.
            swe.swe_houses(jd, latitude, longitude, 'P', cusps, ascmc);

            var houses = new List<HouseCusp>();
            for (int i = 1; i <= 12; i++)
                houses.Add(new HouseCusp { Number = i, Longitude = Norm(cusps[i]) });
            chart.Houses      = houses;
            chart.Ascendant   = Norm(ascmc[0]);
            chart.Midheaven   = Norm(ascmc[1]);

            // ── Aspects ───────────────────────────────────────────────────
            chart.Aspects = ComputeAspects(chart.Planets);

            // ── Moon phase ────────────────────────────────────────────────
            double sun  = chart.Planets[(int)PlanetId.Sun].Longitude;
            double moon = chart.Planets[(int)PlanetId.Moon].Longitude;
            // diff is the Moon's elongation east of the Sun: 0 at new and 180 at full.
            double diff = Norm(moon - sun);
            chart.MoonPhaseAngle   = diff;
            // Illumination is sin²(diff/2): 90° gives 0.5, shown as 50%, and 180° gives 100%.
            double illum           = Math.Pow(Math.Sin((diff / 2.0) * (Math.PI / 180.0)), 2);
            chart.MoonIllumination = illum * 100.0;
            // Eight 45° bands are centred on 0, 45, … 315. The New Moon band wraps across 0,
            // covering 337.5 up to 22.5.
            chart.MoonPhase        = diff < 22.5 || diff >= 337.5 ? "New Moon 🌑"
                                   : diff < 67.5  ? "Waxing Crescent 🌒"
                                   : diff < 112.5 ? "First Quarter 🌓"
                                   : diff < 157.5 ? "Waxing Gibbous 🌔"
                                   : diff < 202.5 ? "Full Moon 🌕"
                                   : diff < 247.5 ? "Waning Gibbous 🌖"
                                   : diff < 292.5 ? "Last Quarter 🌗"
                                   : "Waning Crescent 🌘";

            // Sharpen Full Moon reading
            double delta = Math.Abs(NormPI(diff - 180.0));
            // Full Moon is narrowed to within 3° of opposition. For example, diff 185 gives delta
            // 5 and becomes Waning Gibbous, while 178 gives delta 2 and stays Full Moon.
            if (delta > 3.0 && chart.MoonPhase == "Full Moon 🌕")
                chart.MoonPhase = diff < 180 ? "Waxing Gibbous 🌔" : "Waning Gibbous 🌖";

            swe.swe_close();
            return chart;
        }

        // ── Aspect calculation ────────────────────────────────────────────
        static List<AspectData> ComputeAspects(List<PlanetPosition> planets)
        {
            var results = new List<AspectData>();

            // Each unordered pair is visited once with i < j, so twelve bodies give 66 pairs.
            for (int i = 0; i < planets.Count - 1; i++)
            for (int j = i + 1; j < planets.Count; j++)
            {
                // The signed separation runs from -180 to 180 and is positive when body j lies
                // ahead of body i; its absolute value is matched against the aspect angles.
                // Example: Sun at 10° and Moon at 100° give +90, a Square with orb 0.
                double signedSeparation = NormPI(planets[j].Longitude - planets[i].Longitude);
                double separation       = Math.Abs(signedSeparation);

                foreach (var (type, angle) in AspectData.AspectAngles)
                {
                    double orb    = Math.Abs(separation - angle);
                    double maxOrb = AspectData.DefaultOrbs[type];
                    if (orb <= maxOrb)
                    {
                        // IsApplying example: a separation of 95 tested against a square gives +5,
                        // with a signed separation of +95. A relative speed of -1 makes the
                        // product negative, so the separation is closing toward 90 and the aspect
                        // counts as applying.
                        results.Add(new AspectData
                        {
                            Planet1    = planets[i].Planet,
                            Planet2    = planets[j].Planet,
                            Type       = type,
                            Orb        = orb,
                            // Applying while the orb shrinks: the signs of (separation - aspect
                            // angle), of the signed separation and of the relative speed decide it.
                            IsApplying = (separation - angle) * signedSeparation
                                       * (planets[j].Speed - planets[i].Speed) < 0
                        });
                    }
                }
            }

            // Sorting by orb puts the tightest aspects first, which the text panel depends on when
            // it shows only the first eighteen.
            results.Sort((a, b) => a.Orb.CompareTo(b.Orb));
            return results;
        }
    }
}
