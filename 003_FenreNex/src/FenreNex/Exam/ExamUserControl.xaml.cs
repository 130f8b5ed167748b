/*
 * Exam page control that builds its view model from the given teacher information and binds it as
 * the data context.
 */
using FenreNex.API;
using System.Windows.Controls;
using System.Windows;

namespace FenreNex.Exam
{
    /// <summary>
    /// 考试页面控件
    /// </summary>
    public partial class ExamUserControl : UserControl
    {
        // 视图模型
        public ExamViewModel ViewModel { get; set; }

        /// <param name="teacherInfo">老师信息</param>
        public ExamUserControl(TeacherInfo teacherInfo)
        {
            InitializeComponent();

            ViewModel = new ExamViewModel(teacherInfo);
            // The XAML bindings resolve against this view model.
            this.DataContext = ViewModel;
        }
    }
}
