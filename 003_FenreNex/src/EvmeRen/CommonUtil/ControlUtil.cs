using System.Windows.Controls;

namespace EvmeRen.CommonUtil
{
    public static class ControlUtil
    {
        public static void AddChildDockFill(Panel parent, Control child)
        {
            parent.Children.Add(child);
        }

        //parent 에서 control 을 뺀다 - parent 가 Panel 인 경우만
        public static void RemoveFromParent(Control control)
        {
            // Parent may be null or a non-Panel element; either way the control stays where it is.
            var parent = control.Parent;
            if (parent is Panel panel)
            {
                panel.Children.Remove(control);
            }
        }
    }
}
