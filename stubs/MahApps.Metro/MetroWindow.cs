// Stand-in for MahApps.Metro (not served by any registry here): only what SelectDeviceDialog uses,
// a plain WPF window under the library's type name and XAML namespace.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A window with the library's name; it draws as a standard WPF window.
    /// </summary>
    public class MetroWindow : Window
    {
    }
}
