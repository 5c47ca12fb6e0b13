using System.Windows;

namespace AstrologyScreensaver
{
    public partial class App : Application
    {
    }
}
