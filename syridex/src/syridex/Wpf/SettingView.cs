/*
 * Personal settings window built in code and kept as a single instance. ShowInstance builds it on
 * the first call and afterwards only shows and activates it; closing the window clears the stored
 * delegate. Each check box is tied by reflection to a bool property of the shared UserConfigModel.
 * Saving writes every box back, sets the exit type, persists the config and applies TopMost to the
 * main form.
 */
using BaseData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace syridex.Wpf
{
    /// <summary>
    /// 个人设置窗口（UserConfigModel 里的开关）：保存后主窗体按置顶设置，只开一个
    /// </summary>
    public static class SettingView
    {
        /// <summary>
        /// 显示已打开的窗口（不以 WPF 类型存：没有 WPF 的运行时也能载入本类，打开其它窗体不受影响）
        /// </summary>
        private static Action show;

        /// <summary>
        /// Each key must name a bool property of UserConfigModel, and the value is the label shown.
        /// The window lists the boxes in this order.
        /// </summary>
        private static readonly Dictionary<string, string> switches = new Dictionary<string, string>
        {
            { "TopMost", "主窗口总在最前" }, { "Twinkle", "新消息时托盘图标闪烁" }, { "Voice", "新消息声音提醒" },
            { "Shake", "接收窗口抖动" }, { "FloatIcon", "显示悬浮球" }, { "CutImgLine", "截图时显示辅助线" }
        };

        public static void ShowInstance()
        {
            if (show == null)
            {
                show = Create();
            }
            show();
        }

        private static Action Create()
        {
            var window = new Window { Title = "个人设置", SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            var config = GlobalUser.userConfig;
            // Each box's Tag keeps the PropertyInfo for its key, so load and save use the same
            // mapping.
            var boxes = switches.Select(x => new CheckBox { Content = x.Value, Tag = typeof(UserConfigModel).GetProperty(x.Key), Margin = new Thickness(0, 0, 0, 8) }).ToList();
            // Reads from the live GlobalUser.userConfig object. A key that names no property, or a
            // property that is not bool, makes this line throw.
            boxes.ForEach(x => x.IsChecked = (bool)((PropertyInfo)x.Tag).GetValue(config, null));
            var exit = new CheckBox { Content = "关闭主窗口时退出程序", IsChecked = config.Exittype == ExitType.FangShiYi };
            var save = new Button { Content = "保存", IsDefault = true, Margin = new Thickness(0, 8, 0, 0) };
            save.Click += (s, e) =>
            {
                // Writes into the same config object the window read, so SaveConfig then persists
                // exactly these values.
                boxes.ForEach(x => ((PropertyInfo)x.Tag).SetValue(config, x.IsChecked == true, null));
                config.Exittype = exit.IsChecked == true ? ExitType.FangShiYi : ExitType.Normal;
                UserConfig.SaveConfig();
                // TopMost is the one setting applied at once. The other settings are only saved
                // here.
                SingleForm.MainFrom.TopMost = config.TopMost;
                window.Close();
            };
            var panel = new StackPanel { Margin = new Thickness(16) };
            boxes.ForEach(x => panel.Children.Add(x));
            panel.Children.Add(exit);
            panel.Children.Add(save);
            window.Content = panel;
            // Clearing show means the next ShowInstance builds a new window holding the config's
            // current values.
            window.Closed += (s, e) => show = null;
            return () =>
            {
                window.Show();
                window.Activate();
            };
        }
    }
}
