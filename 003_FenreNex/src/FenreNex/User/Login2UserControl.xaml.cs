/*
 * Code-behind for the login view. It creates the LoginViewModel and sets it as the DataContext. It
 * keeps the PasswordBox and the view model's password in step in both directions. Once loaded, it
 * wires the title-bar buttons and drag area to the parent window and focuses the first empty
 * input.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvmeRen.Util;
using EvmeRen.WPFUtil;
using FenreNex.Resource.Controls;

namespace FenreNex.User
{
    /// <summary>
    /// Login2UserControl.xaml 的交互逻辑
    /// </summary>
    public partial class Login2UserControl : UserControl
    {
        public LoginViewModel ViewModel { get; set; }

        public Login2UserControl()
        {
            InitializeComponent();

            ViewModel = new LoginViewModel();
            this.DataContext = ViewModel;

            // Goes through the dispatcher so the view model can switch the wait cursor from any
            // thread.
            ViewModel.MouseWaitAction = t =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this.Cursor = t ? Cursors.Wait : Cursors.Arrow;
                });
            };
            // PasswordBox.Password cannot be bound, so it follows the view model's password here
            // and Password_PasswordChanged copies typing back.
            ViewModel.PropertyChanged += (o, e) =>
            {
                // Comparing first avoids writing the same text back into the box, which would
                // raise PasswordChanged again and move the caret. Null is treated as an empty
                // string on both sides.
                if (e.PropertyName == "password" && pwdtb.Password != (ViewModel.password ?? string.Empty))
                    pwdtb.Password = ViewModel.password ?? string.Empty;
            };
            pwdtb.Password = ViewModel.password ?? string.Empty;
            // A selection change runs the view model command, which copies the chosen cached
            // account's ID and password into the view model.
            comboBox.SelectionChanged += (o, e) => ViewModel.selectionChangedCommand.Execute(null);
            this.Loaded += LoginUserControl_Loaded;
        }

        /// <summary>
        /// Runs on Loaded, when the control sits inside its window, so the parent lookup and focus
        /// calls can succeed.
        /// </summary>
        private void LoginUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            systemSetting();

            setActiveControl();
        }

        private void systemSetting()
        {
            var window = this.FindParent<WindowBase>();
            btnMin.Click += (o, ex) => window.MinimizedHandle(o, ex);
            btnMax.Click += (o, ex) => window.MaximizedHandle(o, ex);
            btnClose.Click += (o, ex) => window.CloseHandle(o, ex);
            topGrid.MouseLeftButtonDown += (o, ex) => window.MouseClickHandle(o, ex);
        }

        /// <summary>
        /// Focus goes to the account box if it is empty, then to the password box if that is empty,
        /// and otherwise to the login button, ready for Enter.
        /// </summary>
        private void setActiveControl()
        {
            if (string.IsNullOrEmpty(comboBox.Text))
                comboBox.Focus();
            else if (string.IsNullOrEmpty(pwdtb.Password))
                pwdtb.Focus();
            else
                btn.Focus();
        }

        /// <summary>
        /// PasswordChanged的时候确保光标（selectonStart）保持之前的位置（不要跳到密码的首位）
        /// </summary>
        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox psbox = (PasswordBox)sender;
            // Writing only on a real change stops a loop with the PropertyChanged handler set up
            // in the constructor.
            if (ViewModel.password != psbox.Password)
                ViewModel.password = psbox.Password;
            // Places the caret after the last character so that typing carries on at the end.
            SetPasswordBoxSelection(psbox, psbox.Password.Length + 1, psbox.Password.Length + 1);
        }

        //用反射重新把光标定位到文本框的最尾部，不知道为什么passwordbox没有光标定位方式，只能用这种方法了
        private void SetPasswordBoxSelection(PasswordBox passwordBox, int start, int length)
        {
            var select = passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic);
            //调用Select方法重新定位光标  
            select.Invoke(passwordBox, new object[] { start, length });
        }
    }
}
