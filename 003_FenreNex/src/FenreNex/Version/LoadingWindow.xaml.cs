/*
 * Splash window shown at startup. On Loaded it runs the view model's version check on a background
 * thread through Observable.Start. When the check completes, close hides the splash, opens
 * MainNewWindow and then closes itself.
 */
namespace FenreNex.Version
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
        using EvmeRen.Util;
        using FenreNex.Resource.Controls;
        using FenreNex.Main;
        using System.Reactive.Linq;

    public partial class LoadingWindow : Window
    {
        public LoadingViewModel vm;

        private void close()
        {
            // Hidden first so the splash vanishes at once while the main window is built.
            this.Visibility = Visibility.Hidden;
            MainNewWindow mainNewWindow = new MainNewWindow();
            mainNewWindow.Show();
            this.Close();
        }

        public LoadingWindow()
        {
            this.InitializeComponent();
            vm = new LoadingViewModel(close);
            this.DataContext = vm;

            this.Loaded += (s, e) =>
            {
                Observable.Start(() => vm.ElementLoaded());
            };
        }
    }
}
