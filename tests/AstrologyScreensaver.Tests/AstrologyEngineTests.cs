using System;
using System.Linq;
using AstrologyScreensaver.Engine;
using Xunit;

namespace AstrologyScreensaver.Tests
{
    public class AstrologyEngineTests
    {
        static ChartData Chart(int y, int mo, int d, int h, int mi, double lat = 40.7128, double lon = -74.0060)
            => AstrologyEngine.ComputeChart(new DateTime(y, mo, d, h, mi, 0, DateTimeKind.Utc), lat, lon);

        static PlanetPosition Body(ChartData c, PlanetId id) => c.Planets.Single(p => p.Planet == id);

        static double Separation(double a, double b)
        {
            double s = Math.Abs(a - b) % 360.0;
            return s > 180.0 ? 360.0 - s : s;
        }

        // Published facts: the December solstice of 2024, the Jupiter-Saturn conjunction of 2020,
        // Mercury retrograde from 2025-03-15 to 2025-04-07.
        [Fact]
        public void ComputeChart_PlacesTheBodiesWhereTheAlmanacDoes()
        {
            var solstice = Chart(2024, 12, 21, 9, 20);
            Assert.Equal(12, solstice.Planets.Count);
            Assert.InRange(Separation(Body(solstice, PlanetId.Sun).Longitude, 270.0), 0.0, 0.05);

            var conj    = Chart(2020, 12, 21, 18, 20);
            var jupiter = Body(conj, PlanetId.Jupiter);
            var saturn  = Body(conj, PlanetId.Saturn);
            Assert.InRange(Separation(jupiter.Longitude, 300.5), 0.0, 0.3);
            Assert.InRange(Separation(saturn.Longitude,  300.5), 0.0, 0.3);
            Assert.Equal(ZodiacSign.Aquarius, saturn.Sign);
            Assert.Contains(conj.Aspects, a => a.Planet1 == PlanetId.Jupiter && a.Planet2 == PlanetId.Saturn
                                            && a.Type == AspectType.Conjunction && a.Orb < 0.2);

            Assert.False(Body(Chart(2025, 3, 10, 0, 0), PlanetId.Mercury).IsRetrograde);
            Assert.True (Body(Chart(2025, 3, 25, 0, 0), PlanetId.Mercury).IsRetrograde);
            Assert.False(Body(Chart(2025, 4, 12, 0, 0), PlanetId.Mercury).IsRetrograde);
        }

        // Greenwich sidereal time at 2000-01-01 0h UT is 6h 39m 52.27s, so local sidereal time is 0h
        // at longitude -99.9678°, where the Midheaven is 0° Aries.
        [Fact]
        public void ComputeChart_PutsTheMidheavenAtAriesAtSiderealTimeZero()
        {
            var c = Chart(2000, 1, 1, 0, 0, 40.7128, -99.9678);
            Assert.InRange(Separation(c.Midheaven, 0.0), 0.0, 0.01);
            Assert.Equal(c.Midheaven, c.Houses[9].Longitude);
            Assert.Equal(c.Ascendant, c.Houses[0].Longitude);
            Assert.Equal(Enumerable.Range(1, 12), c.Houses.Select(h => h.Number));
        }

        [Fact]
        public void Aspects_AreEveryPairWithinOrb_TightestFirst()
        {
            // Sun 270° and Mars 23° are a trine only when the separation is taken across 0°.
            var c = Chart(2020, 12, 21, 18, 20);
            for (int i = 0; i < c.Planets.Count; i++)
            for (int j = i + 1; j < c.Planets.Count; j++)
            foreach (var (type, angle) in AspectData.AspectAngles)
            {
                double orb = Math.Abs(Separation(c.Planets[i].Longitude, c.Planets[j].Longitude) - angle);
                var found = c.Aspects.Where(a => a.Planet1 == c.Planets[i].Planet
                                              && a.Planet2 == c.Planets[j].Planet && a.Type == type).ToList();
                if (orb <= AspectData.DefaultOrbs[type])
                    Assert.Equal(orb, Assert.Single(found).Orb, 9);
                else
                    Assert.Empty(found);
            }
            Assert.Contains(c.Aspects, a => a.Planet1 == PlanetId.Sun && a.Planet2 == PlanetId.Mars
                                         && a.Type == AspectType.Trine);
            Assert.Equal(c.Aspects.OrderBy(a => a.Orb).Select(a => a.Orb), c.Aspects.Select(a => a.Orb));
        }

        // Jupiter overtook Saturn at 2020-12-21 18:20 UTC and the Moon stood opposite the Sun at
        // 2025-01-13 22:27 UTC: half a day before, each aspect is applying; half a day after,
        // separating.
        [Fact]
        public void Aspects_ApplyUntilExact_ThenSeparate()
        {
            static bool Applying(ChartData c, PlanetId p1, PlanetId p2, AspectType type)
                => c.Aspects.Single(a => a.Planet1 == p1 && a.Planet2 == p2 && a.Type == type).IsApplying;

            Assert.True (Applying(Chart(2020, 12, 21,  6, 20), PlanetId.Jupiter, PlanetId.Saturn, AspectType.Conjunction));
            Assert.False(Applying(Chart(2020, 12, 22,  6, 20), PlanetId.Jupiter, PlanetId.Saturn, AspectType.Conjunction));
            Assert.True (Applying(Chart(2025,  1, 13, 10, 27), PlanetId.Sun,     PlanetId.Moon,   AspectType.Opposition));
            Assert.False(Applying(Chart(2025,  1, 14, 10, 27), PlanetId.Sun,     PlanetId.Moon,   AspectType.Opposition));
        }

        // Full Moon 2025-01-13 22:27 UTC, new Moon 2025-01-29 12:36 UTC. A day either side of full
        // the Moon is still in the Full Moon band but over 3° from opposition.
        [Fact]
        public void MoonPhase_FollowsElongation_AndFullMoonIsSharpened()
        {
            var full = Chart(2025, 1, 13, 22, 27);
            Assert.Equal("Full Moon 🌕", full.MoonPhase);
            Assert.InRange(full.MoonIllumination, 99.9, 100.0);

            var newMoon = Chart(2025, 1, 29, 12, 36);
            Assert.Equal("New Moon 🌑", newMoon.MoonPhase);
            Assert.InRange(newMoon.MoonIllumination, 0.0, 0.1);

            Assert.Equal("Waxing Gibbous 🌔", Chart(2025, 1, 12, 22, 27).MoonPhase);
            Assert.Equal("Waning Gibbous 🌖", Chart(2025, 1, 14, 22, 27).MoonPhase);
        }

        // No asteroid ephemeris file ships, so Chiron comes from the engine's linear model:
        // 29.1° at JD 2461191.5 (2026-05-31 0h UT), moving 2.59° a year.
        [Fact]
        public void Chiron_FallsBackToTheLinearModel()
        {
            var atReference = Body(Chart(2026, 5, 31, 0, 0), PlanetId.Chiron);
            Assert.Equal(29.1, atReference.Longitude, 6);
            Assert.Equal(8.5, atReference.Distance);
            Assert.False(atReference.IsRetrograde);

            var yearLater = AstrologyEngine.ComputeChart(new DateTime(2026, 5, 31, 0, 0, 0, DateTimeKind.Utc).AddDays(365.25));
            Assert.Equal(31.69, Body(yearLater, PlanetId.Chiron).Longitude, 6);
        }
    }
}
