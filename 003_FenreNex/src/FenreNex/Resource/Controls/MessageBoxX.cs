/*
 * Shows modal OK-only message boxes titled with the product name, run through the UI dispatcher so
 * that callers on any thread can use them.
 */
using System.Windows;

namespace FenreNex.Resource.Controls
{
    /// <summary>
    /// Modal message boxes; they may be called off the UI thread and show on it.
    /// </summary>
    public static class MessageBoxX
    {
        public static void Warning(string message, Window owner = null)
        {
            show(message, MessageBoxImage.Warning, owner);
        }

        public static void Info(string message)
        {
            show(message, MessageBoxImage.Information, null);
        }

        private static void show(string message, MessageBoxImage image, Window owner)
        {
            // Invoke is synchronous, so the calling thread waits until the user closes the box.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Info always comes here without an owner, so only Warning can tie a box to a
                // window.
                if (owner == null)
                    MessageBox.Show(message, App.ProductName, MessageBoxButton.OK, image);
                else
                    MessageBox.Show(owner, message, App.ProductName, MessageBoxButton.OK, image);
            });
        }
    }
}
