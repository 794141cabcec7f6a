// Stand-in for DevExpress's WPF core controls (DevExpress.Xpf.Core), which no registry serves here:
// only what SeaEnv uses, as the plain WPF controls that they derive from. It draws no DevExpress look.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]

namespace DevExpress.Xpf.Core
{
    public class DXWindow : Window
    {
    }

    public class SimpleButton : Button
    {
    }

    public static class ApplicationThemeHelper
    {
        /// <summary>
        /// Theming is rendering, which this stand-in does not rebuild: no theme is applied.
        /// </summary>
        public static void UpdateApplicationThemeName()
        {
        }
    }
}
