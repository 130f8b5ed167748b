/*
 * Walks up the visual tree from child, never testing child itself, and returns the nearest
 * ancestor of type T, or null after passing the root.
 */
using System.Windows;
using System.Windows.Media;

namespace EvmeRen.WPFUtil
{
    public static class VisualTreeUtil
    {
        /// <summary>
        /// 가장 가까운 T 타입의 부모를 찾는다. 없으면 null
        /// </summary>
        public static T FindParent<T>(this DependencyObject child)
            where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }
    }
}
