/*
 * Hosts the exam list view for one teacher. It creates an ExamViewModel and lets that view model
 * toggle the wait cursor. On Loaded, it wires the title-bar buttons to the parent WindowBase and
 * then asks the view model to load the test list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FenreNex.API;
using FenreNex.Resource.Controls;
using EvmeRen.WPFUtil;

namespace FenreNex.Exam
{
    /// <summary>
    /// Interaction logic for Exam2UserControl.xaml
    /// </summary>
    public partial class Exam2UserControl : UserControl
    {
        public ExamViewModel ViewModel { get; set; }

        public Exam2UserControl(TeacherInfo teacherInfo)
        {
            InitializeComponent();

            ViewModel = new ExamViewModel(teacherInfo);
            ViewModel.MouseWaitAction = t => this.Cursor = t ? Cursors.Wait : Cursors.Arrow;
            this.DataContext = ViewModel;
            Loaded += ExamListPage_Loaded;
        }

        private void ExamListPage_Loaded(object sender, RoutedEventArgs e)
        {
            systemSetting();
            // systemSetting runs before VMLoaded, so the window handlers are in place when the
            // first request starts.
            ViewModel.VMLoaded();
        }

        /// <summary>
        /// 窗口最大化、最小化、关闭按钮事件绑定
        /// </summary>
        private void systemSetting()
        {
            // The parent window is looked up on Loaded, when the control is part of the visual
            // tree.
            var window = VisualTreeUtil.FindParent<WindowBase>(this);
            btnMin.Click += (o,ex) => window.MinimizedHandle(o,ex);
            btnMax.Click += (o, ex) => window.MaximizedHandle(o, ex);
            btnClose.Click += (o, ex) => window.CloseHandle(o, ex);

            topGrid.MouseLeftButtonDown += (o, ex) =>
            {
                // Title-bar clicks are passed to the window only when the refresh button is not
                // focused and no request is running.
                if (!freshBtn.IsFocused&&!ViewModel.IsAsynRequest)
                    window.MouseClickHandle(o, ex);
            };
        }

        private void SearchBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            TextBox ctrl = sender as TextBox;
            if (e.Key == Key.Return)
                ctrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
    }
}
