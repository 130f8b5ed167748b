/*
 * Declares two WPF attached properties, a current scan state and a scan result, that any
 * DependencyObject can carry; each has static Get and Set methods that read or write the value
 * through GetValue and SetValue.
 */
using System.Windows;

namespace FenreNex.Scan
{
    public class ScanAttachProperty
    {
        /// <summary>
        /// An element that never had this set reads back ProcessState.None from the default
        /// metadata.
        /// </summary>
        public static readonly DependencyProperty CurrentScanStateProperty =
            DependencyProperty.RegisterAttached("CurrentScanState", typeof(ProcessState), typeof(ScanAttachProperty), new PropertyMetadata(ProcessState.None));

        public static ProcessState GetCurrentScanState(DependencyObject obj)
        {
            return (ProcessState)obj.GetValue(CurrentScanStateProperty);
        }

        public static void SetCurrentScanState(DependencyObject obj, ProcessState value)
        {
            obj.SetValue(CurrentScanStateProperty, value);
        }

        /// <summary>
        /// Follows the same pattern, defaulting to ScanResult.None.
        /// </summary>
        public static readonly DependencyProperty ScanResultProperty =
            DependencyProperty.RegisterAttached("ScanResult", typeof(ScanResult), typeof(ScanAttachProperty), new PropertyMetadata(ScanResult.None));

        public static ScanResult GetScanResult(DependencyObject obj)
        {
            return (ScanResult)obj.GetValue(ScanResultProperty);
        }

        public static void SetScanResult(DependencyObject obj, ScanResult value)
        {
            obj.SetValue(ScanResultProperty, value);
        }
    }
}
