/*
 * Drives the login screen. It loads the cached accounts and prefills the first one, checks the
 * input, and calls ApiProxy.Login. On success it saves the account and raises SuccessLoginAction
 * with teacher or scan-account data. beginWaitServerResponse and endWaitServerResponse bracket
 * each server round trip: they disable the inputs and toggle the wait cursor through
 * MouseWaitAction, which the view supplies. The screen also runs a manual update check and an
 * admin settings dialog that rebuilds the ApiConfig URLs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using EvmeRen.MVVM;
using FenreNex.Resource.Controls;
using FenreNex.API;
using System.Windows;
using FenreNex.Main;
using System.Windows.Input;
using EvmeRen.Util;
using EvmeRen.WPFUtil;
using FenreNex.Version;

namespace FenreNex.User
{
    public class LoginViewModel : ViewModelBase
    {
        private const string TAG = "LoginWindow";
        private bool isUserControlEnable;   //是否允许在用户控件上操作，即用户名下拉框、密码框、登录按钮。作用：为了在等待服务器响应时，禁止操作相关控件
        public bool IsUserControlEnable
        {
            get { return isUserControlEnable; }
            set { isUserControlEnable = value; RaisePropertyChanged("IsUserControlEnable"); }
        }

        #region Instance Properities
        /// <summary>
        /// True between beginWaitServerResponse and endWaitServerResponse.
        /// </summary>
        private bool _isAsynRequest;
        public bool isAsynRequest
        {
            get { return _isAsynRequest; }
            set { _isAsynRequest = value; RaisePropertyChanged("isAsynRequest"); }
        }

        private string _userID;
        public string userID
        {
            get { return _userID; }
            set
            {
                if (_userID != value)
                {
                    // A new account ID clears the password so an old password is not sent for a
                    // different account. The cleared password raises "password", and the view
                    // copies it into its PasswordBox.
                    _userID = value; password = string.Empty; RaisePropertyChanged("userID");
                }
            }
        }

        private string _password;
        public string password
        {
            get { return _password; }
            set { _password = value; RaisePropertyChanged("password"); }
        }

        private bool _isRememberPwd;
        public bool isRememberPwd
        {
            get { return _isRememberPwd; }
            set { _isRememberPwd = value; RaisePropertyChanged("isRememberPwd"); }
        }

        private string _productVersion;
        public string productVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; RaisePropertyChanged("productVersion"); }
        }

        private string _productName;
        public string productName
        {
            get { return _productName; }
            set { _productName = value; RaisePropertyChanged("productName"); }
        }

        private string _productLabel;
        public string productLabel
        {
            get { return _productLabel; }
            set { _productLabel = value; RaisePropertyChanged("productLabel"); }
        }


        /// <summary>
        /// Invoked straight from loginResult, without going through the dispatcher.
        /// </summary>
        public Action<LoginEventArgs> SuccessLoginAction { get; set; }

        /// <summary>
        /// 只读用户名属性
        /// </summary>
        public UserAccount userAccount { get; set; }

        /// <summary>
        /// 账户缓存
        /// </summary>
        public ObservableCollection<UserAccount> cacheAccounts { get; set; }


        /// <summary>
        /// 登陆命令
        /// </summary>
        public RelayCommand<object> loginCommand { get; set; }

        /// <summary>
        /// 选择界面OptionBox的命令
        /// </summary>
        public RelayCommand<object> selectionChangedCommand { get; set; }

        /// <summary>
        /// 在对话框界面显示设置界面的命令
        /// </summary>
        public RelayCommand<object> adminSettingCommand { get; set; }

        public Action<bool> MouseWaitAction { get; set; }

        public Action<KeyEventArgs> KeyDownPreviewAction { get; set; }

        public RelayCommand<object> updateCommand { get; set; }
        #endregion
        #region 构造器
        /// <summary>
        /// The commands and the product labels are set up before readFirstAccout, because it runs
        /// selectionChangedFunc to prefill the fields. The inputs are enabled last.
        /// </summary>
        public LoginViewModel()
        {
            cacheAccounts = UserAccountManager.GetUserAccounts().ConvertToObservableCollection();
            loginCommand = new RelayCommand<object>(login);
            updateCommand = new RelayCommand<object>(updateVersion);
            selectionChangedCommand = new RelayCommand<object>(selectionChangedFunc);
            adminSettingCommand = new RelayCommand<object>(showSettingWindow);
            KeyDownPreviewAction = keyDownPreviewFunc;
            initControlData();
            readFirstAccout();
            IsUserControlEnable = true;
        }
        #endregion

        private void readFirstAccout()
        {
            // With no cached accounts, nothing is prefilled and the fields stay empty.
            if (this.cacheAccounts.Count > 0)
            {
                userAccount = cacheAccounts.ElementAt(0);
                selectionChangedFunc(null);
            }
        }

        private void showSettingWindow(object obj)
        {
            var win = new AdminSettingWindow();
            win.Owner = Application.Current.MainWindow;
            var vm = win.ViewModel;
            // When the settings change, the URLs are rebuilt first, and then initControlData
            // refreshes the debug label so it shows the new HOME_URL.
            vm.ChangeTitleAction = () => { ApiConfig.ResetApiConfig(); initControlData(); };
            win.ShowDialog();
        }

        private void updateVersion(object obj)
        {
            // Passes 0 here, where the loading screen passes its 2000 ms minimum show time.
            var updateVersion = new UpdateVersion(TAG, 0);
            updateVersion.UpdateCompleteEvent += (o ,e) =>
            {
                if(!string.IsNullOrEmpty(e.message))
                    MessageBoxX.Info(e.message);
                //最终要调用endWaitServerResponse
                endWaitServerResponse();
            };
            // Either path ends the wait: directly when CheckClientVersion returns false, or
            // through UpdateCompleteEvent, which also shows any non-empty message.
            beginWaitServerResponse();
            //这一步如果返回false,说明没有新版本
            if(!updateVersion.CheckClientVersion(false))
                endWaitServerResponse();
        }

        /// <summary>
        /// Enter logs in only while the inputs are enabled. This keeps a second request from
        /// starting while one is pending. The key is marked handled so nothing else acts on it.
        /// </summary>
        private void keyDownPreviewFunc(KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                if (IsUserControlEnable)
                {
                    login(null);
                    e.Handled = true;
                }
            }
        }

        private void selectionChangedFunc(object obj)
        {
            if (userAccount != null)
            {
                // userID must be set before password, because the userID setter clears the
                // password.
                userID = userAccount.userID;
                password = userAccount.password;
                // Picking a cached account turns "remember password" on.
                isRememberPwd = true;
            }
        }

        /// <summary>
        /// 初始化控件数据
        /// </summary>
        private void initControlData()
        {
            productName = App.ProductName;
            // For example, version 1.2.3 in a beta build gives "V1.2.3Beta版".
            productVersion = string.Format("V{0}", App.ProductVersion);
            if (App.Config.isBeta)
                productVersion += "Beta版";

            if (App.Config.debug)
                productLabel = string.Format(" [测试 - {0}]", ApiConfig.HOME_URL);
            else
                productLabel = string.Empty;
        }

        /// <summary>
        /// 开始与服务器通讯时进行的操作
        /// </summary>
        private void beginWaitServerResponse()
        {
            // Disabling the inputs also blocks Enter-key logins through keyDownPreviewFunc.
            isAsynRequest = true;
            IsUserControlEnable = false;
            if (MouseWaitAction != null)
                MouseWaitAction(true);
        }

        /// <summary>
        /// 与服务器通讯结束时要进行的操作
        /// </summary>
        private void endWaitServerResponse()
        {
            isAsynRequest = false;
            if (MouseWaitAction != null)
                MouseWaitAction(false);
            IsUserControlEnable = true;
        }

        /// <summary>
        /// 登录
        /// </summary>
        private void login(object obj)
        {
            string hint;
            // Only a blank account stops the login. An empty password still goes to the server.
            if (!checkInputs(userID, password, out hint))
            {
                MessageBoxX.Warning(hint);
                return;
            }

            //访问服务器开始
            beginWaitServerResponse();
            // Replaces the selected account. The password is kept only when "remember" is on;
            // otherwise it is null, so UserAccountManager does not store it.
            this.userAccount = new UserAccount()
            {
                userID = _userID,
                password = _isRememberPwd ? password : null,
            };
            //这句话的作用：当密码为空是，变成字符串形式的空字符串
            password = password == null ? string.Empty : password;
            // The server reply arrives in loginResult.
            ApiProxy.Login(userID, password, loginResult);
        }

        //登录结果返回
        private void loginResult(ApiResultEventArgs e)
        {

            // Any result that is not an AccountInfoBase counts as a failure, and the message comes
            // from e.ErrorInfo.
            AccountInfoBase accountInfoBase = e.Result as AccountInfoBase;
            if (accountInfoBase == null)   //登录失败
            {
                // Re-enables the inputs and clears the wait state on the UI thread before the
                // warning is shown.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsUserControlEnable = true;
                    endWaitServerResponse();
                });
                string hint = string.Format("{0},用户登录失败", e.ErrorInfo.errorMsg);
                MessageBoxX.Warning(hint);
            }
            else
            {
                TeacherInfo teacherInfo = null;
                ScanAccountInfo scanAccount = null;
                if (accountInfoBase.IsTeacherAccount)
                {
                    // The raw JSON is deserialized again as the full TeacherInfo. The teacher's
                    // name becomes the saved userName.
                    teacherInfo = JsonUtil.Deserialize<TeacherInfo>(e.Json);
                    userAccount.userName = teacherInfo.name;
                    UserAccountManager.Update(userAccount);
                    // Matching is by userID, and a new account goes to the front of the list. The
                    // insert is dispatched because the collection is bound to the UI.
                    if (!cacheAccounts.ToList().Exists(t => t.userID == userAccount.userID))
                        Application.Current.Dispatcher.Invoke(() => cacheAccounts.Insert(0, userAccount));
                    SuccessLoginAction?.Invoke(new LoginEventArgs() { TeacherInfo = teacherInfo });
                }
                else if (accountInfoBase.IsScanAccount)
                {
                    scanAccount = JsonUtil.Deserialize<ScanAccountInfo>(e.Json);
                    // A scan account is saved under its numeric id, is saved only in debug, and is
                    // never added to the cache list.
                    userAccount.userName = scanAccount.id.ToString();
                    if (App.Config.debug)
                        UserAccountManager.Update(userAccount);
                    SuccessLoginAction?.Invoke(new LoginEventArgs() { ScanAccountInfo = scanAccount, AccountNumber = _userID });
                }
            }
        }

        /// <summary>
        /// 登录输入信息的检查
        /// </summary>
        /// <param name="username"></param>
        /// <param name="psw"></param>
        /// <returns></returns>
        private bool checkInputs(string username, string psw, out string hint)
        {
            if (string.IsNullOrWhiteSpace(username))
            {
                // The hint tells apart "both fields empty" from "only the account empty".
                hint = string.IsNullOrWhiteSpace(psw) ? "请输入帐号和密码" : "请输入帐号";
                return false;
            }
            else
            {
                hint = null;
                return true;
            }
        }
        #region 所有公共方法

        /// <summary>
        /// 更新用户的登陆数据，如果是"记住密码"模式就保留密码否则就清除密码
        /// </summary>
        internal void UpdateLoginDatas()
        {
            // Restores the saved password when "remember" is on, and clears it otherwise. The wait
            // state is then ended on the UI thread.
            password = _isRememberPwd ? userAccount.password : string.Empty;
            Application.Current.Dispatcher.Invoke(endWaitServerResponse);
        }

        /// <summary>
        /// 清空所有账户信息
        /// </summary>
        internal void RemoveAccountInfos()
        {
            // Empties only the in-memory list; UserAccountManager is not called here.
            cacheAccounts.Clear();
        }
        #endregion
    }
}
