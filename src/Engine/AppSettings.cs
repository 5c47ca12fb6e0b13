/*
 * Reads an observer latitude and longitude from a plain key=value text file next to the
 * executable. Anything absent or unreadable keeps the built-in coordinates.
 */
using System;
using System.IO;
using System.Globalization;

namespace AstrologyScreensaver.Engine
{
    public class AppSettings
    {
        public double Latitude  { get; set; } = 40.7128;
        public double Longitude { get; set; } = -74.0060;

        public static AppSettings Load()
        {
            var s = new AppSettings();
            // Any exception while reading discards the values already parsed and returns a fresh
            // default instance.
            try
            {
                string exeDir = AppDomain.CurrentDomain.BaseDirectory;
                string path = Path.Combine(exeDir, "Settings", "settings.txt");
                // The Settings subfolder is tried first and the executable folder second; with
                // neither file present Load returns the defaults unchanged.
                if (!File.Exists(path)) path = Path.Combine(exeDir, "settings.txt");
                if (!File.Exists(path)) return s;

                foreach (var raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    int eq = line.IndexOf('=');
                    if (eq < 0) continue;
                    string key = line.Substring(0, eq).Trim().ToLowerInvariant();
                    string val = line.Substring(eq + 1).Trim();
                    // Trailing comments are cut, so "latitude = 51.5 # home" yields "51.5". Keys
                    // match case-insensitively, and a later line for the same key overrides an
                    // earlier one.
                    int hash = val.IndexOf('#');
                    if (hash >= 0) val = val.Substring(0, hash).Trim();

                    // Invariant culture makes "51.5" parse the same under every locale; a value
                    // that fails to parse leaves the current coordinate in place.
                    if (key == "latitude"  && double.TryParse(val, NumberStyles.Float,
                            CultureInfo.InvariantCulture, out double lat)) s.Latitude  = lat;
                    if (key == "longitude" && double.TryParse(val, NumberStyles.Float,
                            CultureInfo.InvariantCulture, out double lon)) s.Longitude = lon;
                }
            }
            catch { return new AppSettings(); }
            return s;
        }
    }
}
