// Stand-in for the SwissEphNet package (not served by the NuGet registry here). It holds only the
// members AstrologyEngine calls and computes them for real at low precision, well inside a degree
// over 1900-2100: the planets from published Keplerian elements with their century rates (valid
// 1800-2050, extrapolated beyond), the Moon from the main periodic terms of a lunar theory, the
// mean lunar node from its polynomial, and Placidus houses. Nutation, aberration, light time and
// the difference between UT and TT are left out. Asteroids come only from ephemeris files, and
// none ship, so they fail as they would without their file.
using System;

namespace SwissEphNet
{
    public class SwissEph
    {
        const int SE_MOON = 1, SE_MEAN_NODE = 10;
        const double Deg = Math.PI / 180.0;

        string? _ephePath;

        // ── Keplerian elements, J2000 ecliptic and equinox: a (AU), e, I, L, long. of perihelion,
        //    long. of node (degrees), then their rates per Julian century ─────────────────────
        static readonly double[][] Elements =
        {
            new[] {  1.00000261, 0.01671123, -0.00001531, 100.46457166, 102.93768193,   0.0,
                     0.00000562,-0.00004392, -0.01294668, 35999.37244981, 0.32327364, 0.0 },         // Earth-Moon barycentre
            new[] {  0.38709927, 0.20563593,  7.00497902, 252.25032350,  77.45779628,  48.33076593,
                     0.00000037, 0.00001906, -0.00594749, 149472.67411175, 0.16047689,-0.12534081 }, // Mercury
            new[] {  0.72333566, 0.00677672,  3.39467605, 181.97909950, 131.60246718,  76.67984255,
                     0.00000390,-0.00004107, -0.00078890, 58517.81538729, 0.00268329, -0.27769418 }, // Venus
            new[] {  1.52371034, 0.09339410,  1.84969142,  -4.55343205, -23.94362959,  49.55953891,
                     0.00001847, 0.00007882, -0.00813131, 19140.30268499, 0.44441088, -0.29257343 }, // Mars
            new[] {  5.20288700, 0.04838624,  1.30439695,  34.39644051,  14.72847983, 100.47390909,
                    -0.00011607,-0.00013253, -0.00183714,  3034.74612775, 0.21252668,  0.20469106 }, // Jupiter
            new[] {  9.53667594, 0.05386179,  2.48599187,  49.95424423,  92.59887831, 113.66242448,
                    -0.00125060,-0.00050991,  0.00193609,  1222.49362201,-0.41897216, -0.28867794 }, // Saturn
            new[] { 19.18916464, 0.04725744,  0.77263783, 313.23810451, 170.95427630,  74.01692503,
                    -0.00196176,-0.00004397, -0.00242939,   428.48202785, 0.40805281,  0.04240589 }, // Uranus
            new[] { 30.06992276, 0.00859048,  1.77004347, -55.12002969,  44.96476227, 131.78422574,
                     0.00026291, 0.00005105,  0.00035372,   218.45945325,-0.32241464, -0.00508664 }, // Neptune
            new[] { 39.48211675, 0.24882730, 17.14001206, 238.92903833, 224.06891629, 110.30393684,
                    -0.00031596, 0.00005170,  0.00004818,   145.20780515,-0.04062942, -0.01183482 }, // Pluto
        };

        // ── Moon: multiples of D, M, M', F, then longitude (1e-6°) and distance (m) terms ────
        static readonly int[,] MoonLonDist =
        {
            { 0, 0, 1, 0, 6288774,-20905355 }, { 2, 0,-1, 0, 1274027, -3699111 },
            { 2, 0, 0, 0,  658314, -2955968 }, { 0, 0, 2, 0,  213618,  -569925 },
            { 0, 1, 0, 0, -185116,    48888 }, { 0, 0, 0, 2, -114332,    -3149 },
            { 2, 0,-2, 0,   58793,   246158 }, { 2,-1,-1, 0,   57066,  -152138 },
            { 2, 0, 1, 0,   53322,  -170733 }, { 2,-1, 0, 0,   45758,  -204586 },
            { 0, 1,-1, 0,  -40923,  -129620 }, { 1, 0, 0, 0,  -34720,   108743 },
            { 0, 1, 1, 0,  -30383,   104755 }, { 2, 0, 0,-2,   15327,    10321 },
            { 0, 0, 1, 2,  -12528,        0 }, { 0, 0, 1,-2,   10980,    79661 },
            { 4, 0,-1, 0,   10675,   -34782 }, { 0, 0, 3, 0,   10034,   -23210 },
            { 4, 0,-2, 0,    8548,   -21636 },
        };
        // ── Moon: multiples of D, M, M', F, then latitude (1e-6°) terms ──────────────────────
        static readonly int[,] MoonLat =
        {
            { 0, 0, 0, 1, 5128122 }, { 0, 0, 1, 1, 280602 }, { 0, 0, 1,-1, 277693 },
            { 2, 0, 0,-1,  173237 }, { 2, 0,-1, 1,  55413 }, { 2, 0,-1,-1,  46271 },
            { 2, 0, 0, 1,   32573 }, { 0, 0, 2, 1,  17198 },
        };

        static double Norm(double d) => ((d % 360.0) + 360.0) % 360.0;
        static double Centuries(double jd) => (jd - 2451545.0) / 36525.0;

        public void swe_set_ephe_path(string? path) => _ephePath = path;

        // Nothing is held open between calls.
        public void swe_close() { }

        // Julian day of a calendar date; gregflag 1 is the Gregorian calendar, 0 the Julian.
        public double swe_julday(int year, int month, int day, double hour, int gregflag)
        {
            if (month <= 2) { year--; month += 12; }
            int b = 0;
            if (gregflag == 1) { int a = (int)Math.Floor(year / 100.0); b = 2 - a + (int)Math.Floor(a / 4.0); }
            return Math.Floor(365.25 * (year + 4716)) + Math.Floor(30.6001 * (month + 1))
                 + day + b - 1524.5 + hour / 24.0;
        }

        // Geocentric tropical longitude and latitude of date (degrees) and distance (AU) in
        // xx[0..2]; with SEFLG_SPEED (256) the daily speed in longitude in xx[3].
        public int swe_calc_ut(double tjd_ut, int ipl, int iflag, double[] xx, ref string serr)
        {
            if (ipl < 0 || ipl > SE_MEAN_NODE)
            {
                serr = $"ephemeris file seas_18.se1 for body {ipl} not found in '{_ephePath ?? "."}'";
                return -1;
            }
            var pos = Position(tjd_ut, ipl);
            xx[0] = pos.lon; xx[1] = pos.lat; xx[2] = pos.dist;
            if ((iflag & 256) != 0)
            {
                double d = Position(tjd_ut + 0.5, ipl).lon - Position(tjd_ut - 0.5, ipl).lon;
                xx[3] = Norm(d + 180.0) - 180.0;
            }
            return iflag;
        }

        static (double lon, double lat, double dist) Position(double jd, int ipl)
        {
            double t = Centuries(jd);
            if (ipl == SE_MOON) return Moon(t);
            if (ipl == SE_MEAN_NODE)
                return (Norm(125.0445479 - 1934.1362891 * t + 0.0020754 * t * t), 0.0, 0.0025696);

            // Sun (0) is the Earth seen from the Sun turned round; planets 2..9 are rows 1..8.
            var earth = Heliocentric(Elements[0], t);
            var body  = ipl == 0 ? (x: 0.0, y: 0.0, z: 0.0) : Heliocentric(Elements[ipl - 1], t);
            double x = body.x - earth.x, y = body.y - earth.y, z = body.z - earth.z;
            double r = Math.Sqrt(x * x + y * y + z * z);
            // Precession in longitude carries the J2000 equinox to the equinox of date.
            double lon = Math.Atan2(y, x) / Deg + 1.396971 * t + 0.0003086 * t * t;
            return (Norm(lon), Math.Asin(z / r) / Deg, r);
        }

        static (double x, double y, double z) Heliocentric(double[] el, double t)
        {
            double a = el[0] + el[6] * t, e = el[1] + el[7] * t, inc = (el[2] + el[8] * t) * Deg;
            double l = el[3] + el[9] * t, peri = el[4] + el[10] * t, node = el[5] + el[11] * t;
            double m = Norm(l - peri) * Deg, w = (peri - node) * Deg, o = node * Deg;

            // Kepler's equation by Newton's method.
            double ecc = m + e * Math.Sin(m);
            for (int i = 0; i < 20; i++)
            {
                double step = (ecc - e * Math.Sin(ecc) - m) / (1 - e * Math.Cos(ecc));
                ecc -= step;
                if (Math.Abs(step) < 1e-12) break;
            }
            double xp = a * (Math.Cos(ecc) - e), yp = a * Math.Sqrt(1 - e * e) * Math.Sin(ecc);

            double cw = Math.Cos(w), sw = Math.Sin(w), co = Math.Cos(o), so = Math.Sin(o);
            double ci = Math.Cos(inc), si = Math.Sin(inc);
            return ((cw * co - sw * so * ci) * xp + (-sw * co - cw * so * ci) * yp,
                    (cw * so + sw * co * ci) * xp + (-sw * so + cw * co * ci) * yp,
                    sw * si * xp + cw * si * yp);
        }

        static (double lon, double lat, double dist) Moon(double t)
        {
            double lp = 218.3164477 + 481267.88123421 * t;
            double[] arg = { 297.8501921 + 445267.1114034 * t,    // D, mean elongation
                             357.5291092 +  35999.0502909 * t,    // M, Sun's mean anomaly
                             134.9633964 + 477198.8675055 * t,    // M', Moon's mean anomaly
                              93.2720950 + 483202.0175233 * t };  // F, argument of latitude
            double Angle(int[,] rows, int i)
            {
                double s = 0;
                for (int k = 0; k < 4; k++) s += rows[i, k] * arg[k];
                return Norm(s) * Deg;
            }

            double sl = 0, sr = 0, sb = 0;
            for (int i = 0; i < MoonLonDist.GetLength(0); i++)
            {
                double g = Angle(MoonLonDist, i);
                sl += MoonLonDist[i, 4] * Math.Sin(g);
                sr += MoonLonDist[i, 5] * Math.Cos(g);
            }
            for (int i = 0; i < MoonLat.GetLength(0); i++)
                sb += MoonLat[i, 4] * Math.Sin(Angle(MoonLat, i));

            return (Norm(lp + sl / 1e6), sb / 1e6, (385000.56 + sr / 1000.0) / 149597870.7);
        }

        // Placidus cusps in cusps[1..12], Ascendant in ascmc[0] and Midheaven in ascmc[1]; hsys
        // is taken as 'P'. Inside the polar circles, where Placidus has no solution, the
        // quadrants between the angles are trisected instead.
        public int swe_houses(double tjd_ut, double geolat, double geolon, char hsys, double[] cusps, double[] ascmc)
        {
            double t    = Centuries(tjd_ut);
            double eps  = (23.439291 - 0.0130042 * t) * Deg;
            double gmst = 280.46061837 + 360.98564736629 * (tjd_ut - 2451545.0) + 0.000387933 * t * t;
            double ramc = Norm(gmst + geolon) * Deg;
            double phi  = geolat * Deg;

            double mc  = Norm(Math.Atan2(Math.Sin(ramc), Math.Cos(ramc) * Math.Cos(eps)) / Deg);
            double asc = Norm(Math.Atan2(Math.Cos(ramc),
                             -(Math.Sin(ramc) * Math.Cos(eps) + Math.Tan(phi) * Math.Sin(eps))) / Deg);
            ascmc[0] = asc;
            ascmc[1] = mc;

            cusps[1]  = asc;
            cusps[10] = mc;
            bool polar = Math.Abs(geolat) >= 90.0 - eps / Deg;
            // Houses 11, 12, 2, 3: the fraction of the semi-arc from the meridian, and whether the
            // cusp lies below the horizon.
            foreach (var (house, frac, below) in new[] { (11, 1 / 3.0, false), (12, 2 / 3.0, false),
                                                         (2, 2 / 3.0, true), (3, 1 / 3.0, true) })
            {
                if (polar)
                {
                    double q = below ? 180.0 - Norm(asc - mc) : Norm(asc - mc);
                    cusps[house] = Norm((below ? asc : mc) + q * (below ? 1.0 - frac : frac));
                    continue;
                }
                // A point whose hour angle east of the upper (or lower) meridian is the given
                // fraction of its diurnal (or nocturnal) semi-arc, found by iteration.
                double ra = ramc + (below ? 180.0 - 90.0 * frac : 90.0 * frac) * Deg, lon = 0;
                for (int i = 0; i < 100; i++)
                {
                    lon = Math.Atan2(Math.Sin(ra), Math.Cos(ra) * Math.Cos(eps));
                    double dec = Math.Asin(Math.Sin(eps) * Math.Sin(lon));
                    double sa  = Math.Acos(-Math.Tan(phi) * Math.Tan(dec));
                    double next = below ? ramc + Math.PI - (Math.PI - sa) * frac : ramc + sa * frac;
                    if (Math.Abs(next - ra) < 1e-10) break;
                    ra = next;
                }
                cusps[house] = Norm(lon / Deg);
            }
            // Houses 4 to 9 face houses 10 to 3.
            for (int h = 4; h <= 9; h++) cusps[h] = Norm(cusps[(h + 5) % 12 + 1] + 180.0);
            return 0;
        }
    }
}
