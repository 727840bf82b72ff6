/*
 * Attached properties that make a PasswordBox's text bindable. When IsMonitoring is true, every
 * edit copies the typed text and its length into the attached Password and PasswordLength
 * properties. A value written to Password from a binding is pushed back into the box. The equality
 * check on that return path stops the two directions from feeding each other. A binding on
 * Password needs Mode=TwoWay to send typed text to the view model, because the metadata does not
 * set two-way by default.
 */
using System.Windows;
using System.Windows.Controls;

namespace syridex.Wpf.AttachedProperty
{
    /// <summary>
    /// Only static members are used, and the state lives in the attached properties of each
    /// PasswordBox.
    /// </summary>
    public class PasswordBoxHelper
    {
        //将PasswordBox通过PasswordHelper封装，以达到绑定MVVM中的ViewModel的目的

        // Attached Property Password
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password",
            typeof(string), typeof(PasswordBoxHelper),
            new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        //// Attached Property IsMonitoring
        public static readonly DependencyProperty IsMonitoringProperty =
            DependencyProperty.RegisterAttached("IsMonitoring",
            typeof(bool), typeof(PasswordBoxHelper), new UIPropertyMetadata(false, OnIsMonitoringChanged));

        /// <summary>
        /// 是否监视密码修改
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool GetIsMonitoring(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMonitoringProperty);
        }
        public static void SetIsMonitoring(DependencyObject obj, bool value)
        {
            obj.SetValue(IsMonitoringProperty, value);
        }

        //// Attached Property PasswordLength
        public static readonly DependencyProperty PasswordLengthProperty = DependencyProperty.RegisterAttached("PasswordLength", typeof(int), typeof(PasswordBoxHelper), new UIPropertyMetadata(0));

        /// <summary>
        /// 密码框密码长度
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int GetPasswordLength(DependencyObject obj)
        {
            return (int)obj.GetValue(PasswordLengthProperty);
        }
        public static void SetPasswordLength(DependencyObject obj, int value)
        {
            obj.SetValue(PasswordLengthProperty, value);
        }

        /// <summary>
        /// 处理IsMonitoring属性更改
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnIsMonitoringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox pwdBox = d as PasswordBox;

            // IsMonitoring on any other element type is ignored.
            if (pwdBox == null)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                // WPF runs this callback only when the value actually changes. Setting true twice
                // therefore adds one handler, not two.
                pwdBox.PasswordChanged += new RoutedEventHandler(PasswordChanged);
            }
            else
            {
                // A new delegate for the same static method compares equal, so this removes the
                // handler added earlier.
                pwdBox.PasswordChanged -= new RoutedEventHandler(PasswordChanged);
            }
        }

        /// <summary>
        /// 密码框内容更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox pwdBox = sender as PasswordBox;

            if (pwdBox == null)
            {
                return;
            }

            // PasswordLength is updated before Password, so any handler reacting to Password
            // already sees the new length.
            SetPasswordLength(pwdBox, pwdBox.Password.Length);
            //通过SetPassword设置依赖属性Password的值为密码框实际密码的值，以达到更新绑定至该依赖属性的ViewModel中的目的
            SetPassword(pwdBox, pwdBox.Password);
        }

        #region 实现PasswordBox绑定到MVVM中的ViewModel的功能

        /// <summary>
        /// 将绑定到依赖属性Password的值同步到PasswordBox控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox pwdBox = sender as PasswordBox;
            string pass = (string)e.NewValue;

            if (pwdBox != null)
            {
                // When the change came from PasswordChanged, the box already holds this text, so
                // it is left untouched. This avoids another PasswordChanged event.
                if (pwdBox.Password != pass)
                {
                    // Setting the box raises PasswordChanged, which writes back the same value. An
                    // unchanged value does not run this callback again.
                    pwdBox.Password = pass;
                }
            }
        }
        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }
        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }
        #endregion
    }
}
