/*
 * Shows the main window. Its MainViewModel gets showUserControl as a callback to bring any control
 * to the front of the grid, starting with the login control. Once loaded, the window registers
 * itself as the application's main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FenreNex.Resource.Controls;
using static FenreNex.Resource.Controls.WindowHelper;

namespace FenreNex.Main
{
    /// <summary>
    /// MainNewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainNewWindow : WindowBase
    {
        public MainNewWindow()
        {
            InitializeComponent();
            MainViewModel viewModel = new MainViewModel();
            viewModel.TopOfControlAction = showUserControl;
            DataContext = viewModel;
            showUserControl(viewModel.loginControl);
            Loaded += (o, e) =>
            {
                setMainInfoInApp();
                InitializeWindowResizer((int)Height, (int)Width);
            };
        }

        private void setMainInfoInApp()
        {
            Application.Current.MainWindow = this;
        }

        private void showUserControl(UIElement control)
        {
            // Removing first moves an already shown control to the end of Children, so it draws on
            // top.
            if (grid.Children.Contains(control)) grid.Children.Remove(control);
            grid.Children.Add(control);
        }

        private void WindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt and Alt-combination (Key.System) presses are marked handled so nothing else
            // processes them.
            if (e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.System)
                e.Handled = true;
        }
    }
}
