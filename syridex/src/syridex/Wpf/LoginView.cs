/*
 * Builds a login dialog in code. The account box lists recent accounts, and a password box is
 * bound to Password through an attached helper. Login sends the typed account and Password to the
 * API. On success it stores the user globally, records it among recent logins and ends the dialog
 * with true; on failure it shows the exception text and stays open. A saved proxy address, and any
 * proxy chosen later in the proxy dialog, is applied to the web API before logging in.
 */
using BaseData;
using syridex.Wpf.AttachedProperty;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace syridex.Wpf
{
    /// <summary>
    /// 登录：帐号可选最近登录过的；登录成功后设好当前用户，记入最近登录，DialogResult 为 true
    /// </summary>
    public class LoginView : Window
    {
        /// <summary>
        /// Editable, so an account that is not in the recent list can be typed.
        /// </summary>
        private readonly ComboBox account = new ComboBox { IsEditable = true };
        private readonly CheckBox remember = new CheckBox { Content = "记住密码", Margin = new Thickness(0, 8, 0, 0) };
        private readonly TextBlock error = new TextBlock { Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap };

        /// <summary>
        /// 密码框经 PasswordBoxHelper 绑定到这里
        /// </summary>
        public string Password { get; set; }

        public LoginView()
        {
            Title = AppUtility.GetSoftName() + "登录";
            Width = 320;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // At most six entries. The first one prefills the account text and the remember box;
            // an empty list leaves both empty or unchecked.
            var recent = LoginUser.GetLoggUserListLimit(6);
            account.ItemsSource = recent.Select(x => x.Mdt);
            account.Text = recent.FirstOrDefault()?.Mdt;
            remember.IsChecked = recent.FirstOrDefault()?.RememberPassword;
            var password = new PasswordBox();
            // PasswordBox.Password is not a dependency property and cannot be bound directly. The
            // attached PasswordProperty, with monitoring on, carries the typed text to this
            // window's Password.
            PasswordBoxHelper.SetIsMonitoring(password, true);
            password.SetBinding(PasswordBoxHelper.PasswordProperty, new Binding("Password") { Source = this, Mode = BindingMode.TwoWay });
            // IsDefault lets Enter start the login.
            var login = new Button { Content = "登录", IsDefault = true, Margin = new Thickness(0, 8, 0, 0) };
            login.Click += (s, e) => Login();
            var proxy = new Button { Content = "代理设置", Margin = new Thickness(0, 8, 0, 0) };
            proxy.Click += (s, e) =>
            {
                var frm = new BaseUI.ProxySet();
                // When the proxy dialog signals a change, the new proxy is applied before the next
                // login attempt.
                frm.RefreshLogin += (o, a) => SetProxy();
                frm.ShowDialog();
            };
            var panel = new StackPanel { Margin = new Thickness(16) };
            foreach (var item in new UIElement[] { new Label { Content = "帐号" }, account, new Label { Content = "密码" }, password, remember, error, login, proxy })
            {
                panel.Children.Add(item);
            }
            Content = panel;
            // Only an address containing a colon is applied, because SetProxy splits host and port
            // on it.
            if (SysConfig.GetSysConfig().ProxyAddress.Contains(":"))
            {
                SetProxy();
            }
        }

        private void Login()
        {
            try
            {
                var user = ApiHelper.Login(account.Text, Password);
                GlobalUser.UserInfo = user;
                // Keeps only the fields used by the recent-login list.
                GlobalUser.logUserModel = new LoginUserModel { UserID = user.UserID, Mdt = user.Mdt, RealName = user.RealName, UserType = user.UserType, CompName = user.CompName };
                // The remember flag decides whether the password is kept with this entry.
                LoginUser.AddLogUser(GlobalUser.logUserModel, user.Mdt, remember.IsChecked == true);
                // Setting DialogResult closes the window opened with ShowDialog and makes that
                // call return true.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // Network and credential failures alike end up here. The message is shown, and
                // DialogResult stays unset, so the window stays open for another try.
                error.Text = ex.Message;
            }
        }

        /// <summary>
        /// 登录经代理设置里的代理
        /// </summary>
        private static void SetProxy()
        {
            var config = SysConfig.GetSysConfig();
            var address = config.ProxyAddress.Split(':');
            WebAPI.InitialWebAPI(new ProxyClass { ProxyType = config.Proxytype, ProxyHost = address[0], ProxyPort = MdConvert.ToInt32(address[1], 0) });
        }
    }
}
