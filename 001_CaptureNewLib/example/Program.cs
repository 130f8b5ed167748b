/*
 * Checks for exactly one argument, an image path, then hosts that image in a MaskGroupBoxEx. Each
 * finished selection is written into a text line above the box. The window calls Clear on the box
 * when it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CaptureNewLib;

namespace CaptureExample {
    /// <summary>
    /// Example host of MaskGroupBoxEx: CaptureExample.exe image-file
    /// Drag on the image to select a region, right click to clear it.
    /// </summary>
    static class Program {
        [STAThread]
        static void Main(string[] args) {
            if (args.Length != 1) {
                Console.Error.WriteLine("usage: CaptureExample.exe image-file");
                return;
            }
            TextBlock report = new TextBlock() { Text = "Drag on the image to select a region" };
            MaskGroupBoxEx box = new MaskGroupBoxEx(args[0], MaskGroupBoxEx.TOPANDLEFTALIGNMENT) { Header = args[0] };
            box.CaputreFinishEventHandler += (sender, e) => report.Text = "Selected: " + e.CaputredRect;

            DockPanel panel = new DockPanel();
            // LastChildFill is true by default, so the box, added last, fills the space left below
            // the docked text.
            DockPanel.SetDock(report, Dock.Top);
            panel.Children.Add(report);
            panel.Children.Add(box);

            Window window = new Window() { Title = "CaptureNewLib example", Width = 800, Height = 600, Content = panel };
            window.Closed += (sender, e) => box.Clear();
            new Application().Run(window);
        }
    }
}
