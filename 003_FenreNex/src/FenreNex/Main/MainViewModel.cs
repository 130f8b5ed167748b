using System;
using System.Windows;
using EvmeRen.MVVM;
using FenreNex.Exam;
using FenreNex.User;

namespace FenreNex.Main
{
    /// <summary>
    /// Decides what the main window shows: the login first, then a teacher's exam list.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        public Login2UserControl loginControl { get; }

        /// <summary>
        /// Puts a view on top of the main window.
        /// </summary>
        public Action<UIElement> TopOfControlAction { get; set; }

        private Exam2UserControl examControl;

        public MainViewModel()
        {
            loginControl = new Login2UserControl();
            loginControl.ViewModel.SuccessLoginAction = successLogin;
        }

        /// <summary>
        /// Raised off the UI thread by the login reply, so the views change on the dispatcher.
        /// </summary>
        private void successLogin(LoginEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (e.TeacherInfo != null)
                {
                    if (examControl == null)
                        examControl = new Exam2UserControl(e.TeacherInfo);
                    else
                        examControl.ViewModel.UpdateExamDatas(e.TeacherInfo);
                    TopOfControlAction?.Invoke(examControl);
                }
                loginControl.ViewModel.UpdateLoginDatas();
            });
        }
    }
}
