/*
 * Runs a screensaver window that draws a random starfield, computes an astrology chart for the
 * current UTC time at a configured location, and renders it through ChartRenderer and TextPanel.
 * On load it maximizes, draws the stars, computes the first chart and then starts two timers: one
 * recomputes the chart every 60 seconds and one updates the clock label every second. The _chart
 * field is set by RefreshChart and read by DrawChart and BuildTextPanel, which do nothing while it
 * is null. Ctrl+F toggles fullscreen and R recomputes the chart; any other key, a mouse click or a
 * mouse move of more than 5 units closes the application.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using AstrologyScreensaver.Engine;
using AstrologyScreensaver.Rendering;

namespace AstrologyScreensaver
{
    public partial class MainWindow : Window
    {
        // ---- State ----
        private ChartData? _chart;
        private readonly DispatcherTimer _updateTimer = new();      // re-computes ephemeris every 60 s
        private readonly DispatcherTimer _clockTimer  = new();      // updates the clock label every second
        private readonly Random _rng = new();

        // Fullscreen / kiosk mode flag
        private bool _fullscreen = true;

        // Mouse-movement detection for screensaver exit
        private Point _lastMousePos;
        private bool  _hasMousePos;

        /// <summary>
        /// Loaded once when the window is constructed; RefreshChart reads its Latitude and
        /// Longitude on every recompute.
        /// </summary>
        private readonly AppSettings _settings = AppSettings.Load();

        public MainWindow()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
            DrawStars();
            // The first chart is computed here, before the timers start, so it shows immediately
            // instead of after the first 60-second tick.
            RefreshChart();

            _updateTimer.Interval = TimeSpan.FromSeconds(60);
            _updateTimer.Tick += (_, _) => RefreshChart();
            _updateTimer.Start();

            _clockTimer.Interval = TimeSpan.FromSeconds(1);
            _clockTimer.Tick += (_, _) => ClockLabel.Text = DateTime.Now.ToString("HH:mm:ss  zz");
            _clockTimer.Start();

            // The label is set once here so it is not blank until the first tick; the format gives
            // 24-hour time plus the hour offset, e.g. "14:05:09  +02".
            ClockLabel.Text = DateTime.Now.ToString("HH:mm:ss  zz");
        }

        // ---- Chart computation ----

        private void RefreshChart()
        {
            // The time passed is always UTC, whatever the local zone shown on the clock.
            _chart = AstrologyEngine.ComputeChart(DateTime.UtcNow,
                _settings.Latitude, _settings.Longitude);
            DrawChart();
            BuildTextPanel();
        }

        private void DrawChart()
        {
            if (_chart is null) return;
            ChartRenderer.Draw(ChartCanvas, _chart);
        }

        private void BuildTextPanel()
        {
            if (_chart is null) return;
            TextPanel.Build(InfoPanel, _chart);
        }

        // ---- Star background ----

        private void DrawStars()
        {
            StarCanvas.Children.Clear();
            // Stars are spread over the primary screen size rather than the window size, so they
            // are drawn once and a resize does not reposition them.
            var w = SystemParameters.PrimaryScreenWidth;
            var h = SystemParameters.PrimaryScreenHeight;

            for (int i = 0; i < 280; i++)
            {
                double x = _rng.NextDouble() * w;
                double y = _rng.NextDouble() * h;
                // The radius falls in [0.3, 1.7), giving diameters of 0.6 to about 3.4;
                // subtracting r below centres each ellipse on (x, y).
                double r = _rng.NextDouble() * 1.4 + 0.3;
                // The upper bound of Next is exclusive, so alpha runs from 60 to 199.
                byte alpha = (byte)_rng.Next(60, 200);

                var star = new Ellipse
                {
                    Width      = r * 2, Height = r * 2,
                    Fill       = new SolidColorBrush(Color.FromArgb(alpha, 220, 210, 255))
                };
                Canvas.SetLeft(star, x - r);
                Canvas.SetTop (star, y - r);
                StarCanvas.Children.Add(star);
            }

            // A handful of brighter "diamond" stars
            for (int i = 0; i < 18; i++)
            {
                double x = _rng.NextDouble() * w;
                double y = _rng.NextDouble() * h;
                var t = new TextBlock
                {
                    Text      = "✦",
                    FontSize  = _rng.Next(7, 14),
                    Foreground = new SolidColorBrush(Color.FromArgb((byte)_rng.Next(40, 100), 212, 175, 55)),
                    FontFamily = new FontFamily("Segoe UI Symbol")
                };
                // Unlike the ellipses, each glyph is placed by its top-left corner rather than
                // centred on the point.
                Canvas.SetLeft(t, x);
                Canvas.SetTop (t, y);
                StarCanvas.Children.Add(t);
            }
        }

        // ---- Input handling ----

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F toggles fullscreen
            if (e.Key == Key.F && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                ToggleFullscreen();
                return;
            }
            // R re-draws the chart (recompute)
            if (e.Key == Key.R)
            {
                RefreshChart();
                return;
            }
            // Ctrl on its own arrives first and waits for the F of Ctrl+F
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) return;
            // Any other key closes the screensaver
            Application.Current.Shutdown();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            var pos = e.GetPosition(this);
            // The first move event has no earlier position to compare with, so it only records
            // one.
            if (_hasMousePos)
            {
                // The distance is measured from the previous event, not the first: a move from
                // (100,100) to (104,103) keeps running, while one to (106,100) exits.
                if (Math.Abs(pos.X - _lastMousePos.X) > 5 ||
                    Math.Abs(pos.Y - _lastMousePos.Y) > 5)
                    Application.Current.Shutdown();
            }
            _lastMousePos = pos;
            _hasMousePos  = true;
        }

        /// <summary>
        /// A resize redraws from the stored chart without recomputing it.
        /// </summary>
        private void ChartCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
            => DrawChart();

        // ---- Fullscreen kiosk toggle ----

        private void ToggleFullscreen()
        {
            // The flag starts true, so the first Ctrl+F switches to the windowed state.
            _fullscreen = !_fullscreen;
            if (_fullscreen)
            {
                WindowState  = WindowState.Maximized;
                WindowStyle  = WindowStyle.None;
                Cursor       = Cursors.None;
            }
            else
            {
                WindowState  = WindowState.Normal;
                WindowStyle  = WindowStyle.SingleBorderWindow;
                Cursor       = Cursors.Arrow;
                // The windowed size is fixed at 1200 by 750 each time fullscreen is left.
                Width        = 1200;
                Height       = 750;
            }
        }
    }
}
