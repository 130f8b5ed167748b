/*
 * Shows the error list built from the error event data. Once loaded, it forwards its minimize,
 * maximize and header-drag input to the WindowBase that contains it.
 */
using System.Windows;
using System.Windows.Controls;
using EvmeRen.WPFUtil;
using FenreNex.Resource.Controls;

namespace FenreNex.Scan
{
    public partial class ProcessErrorsUserControl : UserControl
    {
        public ImgProcessErrorsViewModel ViewModel { get; set; }

        public ProcessErrorsUserControl(ErrorDataEventArgs e)
        {
            InitializeComponent();
            ViewModel = new ImgProcessErrorsViewModel(e);
            this.DataContext = ViewModel;
            this.Loaded += ErrorListPage_Loaded;
        }

        void ErrorListPage_Loaded(object sender, RoutedEventArgs e)
        {
            systemSetting();
        }

        #region private
        private void systemSetting()
        {
            // The parent lookup waits for Loaded, when the control has been placed in a window's
            // visual tree.
            WindowBase window = VisualTreeUtil.FindParent<WindowBase>(this);
            btnMin.Click += (o, ex) => window.MinimizedHandle.Invoke(o, ex);
            btnMax.Click += (o, ex) => window.MaximizedHandle.Invoke(o, ex);
            topGrid.MouseLeftButtonDown += (o, ex) => window.MouseClickHandle.Invoke(o, ex);
        }
        #endregion private
    }
}
