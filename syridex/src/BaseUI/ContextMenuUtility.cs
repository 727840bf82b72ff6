/*
 * Builds the account context menu and menu strip items, opens tools and plugins from them, and
 * tracks the plugin processes it starts. LoadMenu fetches tool groups and recent logins on a
 * worker task, then builds the items on the main form's thread through AssembleMenu. Clicks go
 * through MenuEx_DropDownItemClickEvent to MenuItemClickMethod, which switches on each item's
 * MenuItemModel tag. Plugins are opened locally or downloaded via OpenOrDownload, with an older
 * client's store as a fallback. Started plugin processes are kept in the static dicTools map keyed
 * by soft key. Run, RemoveExceptionPlugin and CloseRunningPlugin all lock that map.
 */
using BaseData;
using BaseData.Model;
using BaseUI.Forms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace BaseUI
{
    /// <summary>
    /// Instances that build a menu also subscribe to global user, plugin-refresh and switch-user
    /// events. The static members manage plugin processes and plugin lookup without needing an
    /// instance.
    /// </summary>
    public class ContextMenuUtility
    {
        /// <summary>
        /// Created by the first LoadMenu call and reused afterwards; each reload only clears its
        /// items.
        /// </summary>
        public ContextMenuStrip contextMenu;
        /// <summary>
        /// Used as a target type in AssembleMenu, where MenuStrip parents get their items through
        /// AddMenuStrip.
        /// </summary>
        public MenuStrip menuStrip;

        /// <summary>
        /// Replaced with a new control on every LoadMenu, so UpdateUserInfo always writes to the
        /// latest one.
        /// </summary>
        public BaseControl.UserInfoMenu menuItemUserInfo;

        /// <summary>
        /// Recent logins read by LoadMenu on the worker task, then trimmed on the UI thread;
        /// SwitchUser reads it to record the chosen account before restarting.
        /// </summary>
        private List<LoginUserModel> loginList;
        /// <summary>
        /// Cached by GetPluginImg on first use to resolve embedded resource names.
        /// </summary>
        private Assembly assembly;
        /// <summary>
        /// Maps a plugin soft key to the process started for it. Entries are added by Run and
        /// removed by RemoveExceptionPlugin, including from process exit events on other threads,
        /// so every access here locks the dictionary.
        /// </summary>
        public static Dictionary<string, Process> dicTools = new Dictionary<string, Process>();
        //菜单宽度
        public int MenuItemWidth = 170;
        /// <summary>
        /// Creates the menu items and raises DropDownItemClickEvent, which LoadMenu routes to
        /// MenuItemClickMethod.
        /// </summary>
        private syridex.BallForm.Themes.ContextMenuHelper.MenuEx menuEx = new syridex.BallForm.Themes.ContextMenuHelper.MenuEx();

        /// <summary>
        /// With IsLoadToolsMenu true, nothing is built and no events are subscribed, so contextMenu
        /// stays null and the instance only serves as a holder.
        /// </summary>
        public ContextMenuUtility(bool IsLoadToolsMenu = false)
        {
            if (!IsLoadToolsMenu)
            {
                // Read once here. LoadMenu only fetches server tool groups when this is 0.
                this.SoftType = SysConfig.GetSysConfig().SoftType;
                LoadMenu();
                // These handlers are added on each construction and never removed here, so every
                // menu-building instance reacts to the global events.
                GlobalDelegate.Instance.UpdateUserInfoEvent += new GlobalDelegate.UpdateUserInfoEventHanlder(UpdateUserInfo);
                GlobalDelegate.Instance.RefreshPluginEvent += new GlobalDelegate.RefreshPluginEventHandler(RefreshPluginEvent);
                // Switching from the global event passes user 0 and an empty mdt. SwitchUser then
                // shows the confirmation and, when recording, falls back to a fresh LoginUserModel
                // if no saved login matches.
                GlobalDelegate.Instance.SwitchUserEvent += () => SwitchUser(0, "");
            }
        }

        /// <summary>
        /// Set only by the constructor; it stays 0 when the menu is not loaded.
        /// </summary>
        public int SoftType { get; private set; }
        /// <summary>
        /// 2020.1.16，刷新插件
        /// </summary>
        private void RefreshPluginEvent()
        {
            // Closed before rebuilding so an open menu does not show items that LoadMenu is about
            // to clear and replace.
            this.contextMenu.Close();
            LoadMenu();
        }
        /// <summary>
        /// 2020.1.16，更新用户信息
        /// </summary>
        private void UpdateUserInfo()
        {
            // Null until the first LoadMenu has run its UI part, which happens asynchronously
            // after the constructor returns.
            if (menuItemUserInfo != null)
            {
                this.menuItemUserInfo.UserName = GlobalUser.UserInfo.ViewName;
                this.menuItemUserInfo.Resume = GlobalUser.UserInfo.Signature;
            }
        }

        /// <summary>
        /// Returns right away. Data is fetched on a worker task, and the items are added later on
        /// the main form's thread, so contextMenu is empty until that Invoke runs.
        /// </summary>
        public void LoadMenu()
        {
            // The menu and its Closing handler are created only once. Later calls keep the same
            // strip so references to it stay valid.
            if (contextMenu == null)
            {
                // Fixed width 10 less than MenuItemWidth (160 with the default 170). AutoSize is
                // off, so the width does not follow item text.
                contextMenu = new ContextMenuStrip()
                {
                    AutoSize = false,
                    Width = this.MenuItemWidth - 10,
                    RenderMode = ToolStripRenderMode.Professional,
                    Renderer = new ToolStripMenuItemColors(),
                    BackColor = Color.White,
                    TabStop = false,
                    Font = new Font(new FontFamily("Microsoft Yahei"), 14, FontStyle.Regular, GraphicsUnit.Pixel, (byte)134)
                };
                // Removing before adding keeps exactly one Closing subscription.
                contextMenu.Closing -= ContextMenu_Closing;
                contextMenu.Closing += ContextMenu_Closing;
            }
            else
            {
                // Clearing happens on the calling thread before the worker starts, so the menu
                // stays empty until the rebuilt items arrive.
                contextMenu.Items.Clear();
            }
            //获取所有菜单
            Task.Factory.StartNew(() =>
            {
                // Stays null unless SoftType is 0 and the API returns data. The fixed account
                // items are then appended to a new list instead.
                List<MenuItemModel> toollist = null;

                if (SoftType == 0)
                {
                    // Each returned group's children get the common tools icon. The groups
                    // themselves keep whatever icon the API supplied.
                    toollist = BaseData.ApiHelper.ToolGroupListWithTools();
                    if (toollist != null)
                    {
                        toollist.ForEach((group) =>
                        {
                            if (group.Child != null)
                            {
                                group.Child.ForEach((child) =>
                                {
                                    child.Icon = syridex.Properties.Resources.CommonTools;
                                });
                            }
                        });
                    }
                }

                // At most 6 recent logins, fetched off the UI thread along with the tool groups.
                loginList = LoginUser.GetLoggUserListLimit(6);

                // The UI work is marshalled to the main form, because menu items must be created
                // and added on the thread that owns the controls.
                SingleForm.MainFrom.Invoke((MethodInvoker)(() =>
                {

                    #region 配置用户区
                    // A fresh user-info control replaces any earlier one. It is filled from the
                    // current user's display name and signature.
                    this.menuItemUserInfo = new BaseControl.UserInfoMenu()
                    {
                        AutoSize = false,
                        Width = this.MenuItemWidth,
                        Height = 60,
                        UserName = GlobalUser.UserInfo.ViewName,
                        Enabled = true,
                        Resume = GlobalUser.UserInfo.Signature
                    };

                    this.menuItemUserInfo.ItemClick -= MenuItemUserInfo_ItemClick;
                    this.menuItemUserInfo.ItemClick += MenuItemUserInfo_ItemClick;

                    ToolStripSeparator tssSeparator = new ToolStripSeparator()
                    {
                        BackColor = Color.White,
                        AutoSize = false,
                        Width = 150,
                        Height = 1
                    };

                    // The user area always comes first: the info control, then the separator,
                    // before any tool or account items.
                    contextMenu.Items.AddRange(new ToolStripItem[] { this.menuItemUserInfo, tssSeparator });
                    #endregion

                    // Caps the recent list at 5 so the submenu shows at most 6 users, the current
                    // one included. If the current user is among 6 results, that entry is removed,
                    // leaving 5. Otherwise the last of 6 is dropped. Fewer than 6 without the
                    // current user stay as they are.
                    if (loginList.Exists(x => x.UserID == GlobalUser.logUserModel.UserID))
                    {
                        loginList.Remove(loginList.Find(x => x.UserID == GlobalUser.logUserModel.UserID));
                    }
                    else if (loginList.Count == 6)
                    {
                        loginList.RemoveAt(5);
                    }
                    // Submenu order is the current user with a checked icon, the recent users, a
                    // separator line, then the entry for other accounts.
                    List<MenuItemModel> switchmenu = new List<MenuItemModel>();
                    switchmenu.Add(new MenuItemModel()
                    {
                        Name = GlobalUser.UserInfo.RealName,
                        Icon = this.GetPluginImg("userChecked.png", ".BallForm.Images.PluginImg."),
                        menuType = MenuType.SwitchUser,
                        UserId = GlobalUser.UserInfo.UserID,
                        Mdt = GlobalUser.UserInfo.Mdt,
                        UserType = GlobalUser.UserInfo.UserType,
                        CompName = GlobalUser.UserInfo.CompName
                    });
                    foreach (LoginUserModel us in loginList)
                    {
                        switchmenu.Add(new MenuItemModel()
                        {
                            Name = us.RealName,
                            Icon = this.GetPluginImg("switchuser.png", ".BallForm.Images.PluginImg."),
                            menuType = MenuType.SwitchUser,
                            UserId = us.UserID,
                            Mdt = us.Mdt,
                            UserType = us.UserType,
                            CompName = us.CompName
                        });
                    }
                    // A Line item becomes a separator, because AssembleMenu passes menuType ==
                    // Line to AddMenu.
                    switchmenu.Add(new MenuItemModel()
                    {
                        menuType = MenuType.Line
                    });
                    // OtherSwitch carries no UserId or Mdt. MenuItemClickMethod still passes its
                    // values to SwitchUser without the current-user check.
                    switchmenu.Add(new MenuItemModel()
                    {
                        Name = "其他账号",
                        menuType = MenuType.OtherSwitch,
                        Icon = this.GetPluginImg("switchuser.png", ".BallForm.Images.PluginImg.")
                    });
                    // The fixed entries go after any tool groups, in this order: change password,
                    // switch account with its submenu, quit.
                    List<MenuItemModel> menu = toollist ?? new List<MenuItemModel>();

                    menu.Add(new MenuItemModel()
                    {
                        menuType = MenuType.UPDWD,
                        Name = "修改密码"
                    });

                    // The parent also has type SwitchUser, so a click on the parent itself goes
                    // through the same current-user comparison as the submenu entries.
                    menu.Add(new MenuItemModel()
                    {
                        menuType = MenuType.SwitchUser,
                        Name = "切换账号",
                        Child = switchmenu
                    });
                    menu.Add(new MenuItemModel()
                    {
                        menuType = MenuType.Quit,
                        Name = "退出账号"
                    });

                    // Builds the whole tree recursively into the context menu.
                    AssembleMenu(contextMenu, menu);

                    // menuEx lives as long as this instance, so the handler is removed before it
                    // is added again. This keeps one subscription across reloads.
                    this.menuEx.DropDownItemClickEvent -= MenuEx_DropDownItemClickEvent;
                    this.menuEx.DropDownItemClickEvent += MenuEx_DropDownItemClickEvent;
                }));
            });
        }
        /// <summary>
        /// 组装菜单
        /// </summary>
        /// <param name="menuModelList"></param>
        private void AssembleMenu(dynamic contextMenu, List<MenuItemModel> menuModelList)
        {
            // Works from the parent's runtime type: items for ToolStripMenuItem and
            // ContextMenuStrip parents go through AddMenu, MenuStrip parents through AddMenuStrip.
            // Null models are skipped.
            foreach (MenuItemModel item in menuModelList)
            {
                if (item != null)
                {
                    dynamic childItem = null;

                    // contextMenu is dynamic, so the matching AddMenu or AddMenuStrip overload is
                    // chosen at run time from the actual parent type.
                    if (contextMenu is ToolStripMenuItem)
                    {
                        childItem = menuEx.AddMenu(contextMenu, item.Name, item.Icon, item.menuType == MenuType.Line, item);
                    }
                    else if (contextMenu is ContextMenuStrip)
                    {
                        childItem = menuEx.AddMenu(contextMenu, item.Name, item.Icon, item.menuType == MenuType.Line, item);
                    }
                    else if (contextMenu is MenuStrip)
                    {
                        // For a parent of any other type, childItem stays null.
                        childItem = menuEx.AddMenuStrip(contextMenu, item.Name, item.Icon, item.menuType == MenuType.Line, item);
                    }


                    // Recurses with the item just created as the new parent, so nesting depth
                    // follows the Child lists. For example, the switch-account entry gets its user
                    // submenu this way.
                    if (item.Child != null && item.Child.Count > 0)
                    {
                        AssembleMenu(childItem, item.Child);
                    }
                }
            }
        }
        /// <summary>
        /// 2019.12.17，打开个人中心
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemUserInfo_ItemClick(object sender, EventArgs e)
        {
            (SingleForm.MainFrom as Main).OpenMyInfo();
        }

        #region 菜单点击


        /// <summary>
        /// 2017.6.6，菜单关闭事件，非程序点击关闭时重置菜单显示状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenu_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            // Any close the application did not click, such as an item click or a click outside
            // the menu, marks the menu as no longer shown.
            if (e.CloseReason != ToolStripDropDownCloseReason.AppClicked)
            {
                IsCheck = false;
            }
        }
        /// <summary>
        /// 2017.6.6，菜单下拉项点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuEx_DropDownItemClickEvent(object sender, EventArgs e)
        {
            MenuItemClickMethod(sender, e);
        }

        /// <summary>
        /// 2017.6.6，菜单项点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemClickMethod(object sender, EventArgs e)
        {
            // Only ToolStripMenuItems tagged with a MenuItemModel are handled, and the tag's
            // menuType picks the action. Anything else is ignored.
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item != null && item.Tag is MenuItemModel)
            {
                MenuItemModel menu = item.Tag as MenuItemModel;
                // Several cases cast MainFrom to Main or BaseNanUI, so they expect the main form
                // to be of that type.
                switch (menu.menuType)
                {
                    case MenuType.Plugin: OpenPlugin(menu); break;
                    case MenuType.Quit:
                        GlobalDelegate.Instance.ExitSys(true);
                        break;
                    case MenuType.Line: break;
                    case MenuType.Part:
                        (SingleForm.MainFrom as Main).OpenMainType("Part"); break;
                    case MenuType.H24Question:
                        (SingleForm.MainFrom as Main).OpenMainType("QuestionFrame"); break;
                    case MenuType.DownLog:
                        (SingleForm.MainFrom as Main).OpenMainType("DownLog"); break;
                    case MenuType.SwitchUser:
                    case MenuType.OtherSwitch:
                        // Other-account entries always go to SwitchUser. A listed user goes there
                        // only if it is not the current user, so clicking the checked current
                        // entry does nothing.
                        if (menu.menuType == MenuType.OtherSwitch)
                        {
                            SwitchUser(menu.UserId, menu.Mdt);
                        }
                        else if (menu.UserId != GlobalUser.UserInfo.UserID)
                        {
                            SwitchUser(menu.UserId, menu.Mdt);
                        }
                        break;
                    case MenuType.UPDWD:
                        // Runs the named function with an empty quoted string as its argument,
                        // then shows the main form.
                        BaseControl.BaseFuncHandler.ExecuteFunc("ChangePassword", "\"\"");
                        SingleForm.ShowMainFrm();
                        break;
                    case MenuType.StandardParts:
                        (SingleForm.MainFrom as Main).OpenMainType("StandardParts"); break;
                    // Opens the global settings by calling a script function in the main form's
                    // browser UI.
                    case MenuType.UIPLib:
                        (SingleForm.MainFrom as BaseControl.BaseNanUI).ExecuteJavascript("onOpenGlobalSet()");
                        break;
                    case MenuType.UniqueLib:
                        (SingleForm.MainFrom as Main).OpenMainType("UniqueLib"); break;
                    case MenuType.ToolCenter:
                        (SingleForm.MainFrom as Main).OpenMainType("ToolMallDefault"); break;
                    case MenuType.StandardFilesV9:
                        (SingleForm.MainFrom as Main).OpenMainType("Resources"); break;
                    default:
                        break;
                }
            }
        }
        #endregion
        /// <summary>
        /// 打开插件或本地工具
        /// </summary>
        /// <param name="menuModel"></param>
        private void OpenPlugin(MenuItemModel menuModel)
        {
            // SoftType 2 marks a local executable. Any other value is opened through
            // OpenOrDownload with the model's key and version.
            if (menuModel.SoftType == 2)//本地工具
            {
                // LocalPath may hold "exe|arguments". Only the first two parts are used. For
                // example, "C:\t\a.exe|-x" starts C:\t\a.exe with "-x".
                if (menuModel.LocalPath.Contains('|'))
                {
                    // The existence check applies to the executable part only, and a missing file
                    // shows a message instead of starting anything.
                    string exePath = menuModel.LocalPath.Split('|')[0];
                    string args = menuModel.LocalPath.Split('|')[1];
                    if (File.Exists(exePath))
                    {
                        AppUtility.OpenExe(exePath, args);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("该工具已被移动或删除", "本地工具", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    }
                }
                else
                {
                    if (File.Exists(menuModel.LocalPath))
                    {
                        AppUtility.OpenExe(menuModel.LocalPath, "");
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("该工具已被移动或删除", "本地工具", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    }
                }
            }
            else
            {
                OpenOrDownload(menuModel.SoftKey, menuModel.Version);
            }
        }

        /// <summary>
        /// 2017.12.4，检查本地库并且打开工具
        /// </summary>
        /// <param name="SoftKey"></param>
        public static void OpenOrDownload(string SoftKey, string Version)
        {
            // Runs on a worker task. Each outcome is marshalled to the main form with Invoke: the
            // download event for a newer remote version or a missing local copy, the open event
            // for a local match. A version string that Version cannot parse throws inside the task
            // and ends it before any event is raised.
            Task.Factory.StartNew(() =>
            {
                SysPluginModel pluginModel = new SysPluginModel();

                // The remote version wins only if it is strictly greater, compared component by
                // component. For example, remote "1.10.0" beats local "1.9.0", while equal
                // versions go on to the local lookup.
                SysPluginModel newPluginModel = ApiHelper.GetPluginInfo(SoftKey);
                //如果远程的版本大于当前本地库中的版本
                if (new Version(newPluginModel.Version) > new Version(Version))
                {
                    SingleForm.MainFrom.Invoke((MethodInvoker)(() =>
                    {
                        GlobalDelegate.Instance.DownloadPlugin(newPluginModel);
                    }));
                    return;
                }
                // An empty or null local plugin list sends the request straight to download.
                string list = PluginHandler.GetLocalExistPlugins();
                if (string.IsNullOrEmpty(list))
                {
                    SingleForm.MainFrom.Invoke((MethodInvoker)(() =>
                    {
                        GlobalDelegate.Instance.DownloadPlugin(newPluginModel);
                    }));
                    return;
                }

                // A local entry matches only if both softKey and softVer are equal, as ordinal
                // string comparisons, to the requested key and version. The first match is opened,
                // and the loop stops there.
                ArrayList plugins = JsonObj.ParseArray(list);
                bool pluginExists = false;
                foreach (var pluginObj in plugins)
                {
                    var plugin = pluginObj as Dictionary<string, object>;
                    if (MdConvert.ToString(plugin["softKey"], "").Equals(SoftKey)
                    && MdConvert.ToString(plugin["softVer"], "").Equals(Version))
                    {
                        pluginExists = true;

                        // The model that is opened carries the remote BaseFile, the local entry's
                        // softPath and the key. No other fields are filled in.
                        pluginModel.BaseFile = newPluginModel.BaseFile;
                        pluginModel.SavePath = MdConvert.ToString(plugin["softPath"], "");
                        pluginModel.SoftKey = SoftKey;

                        SingleForm.MainFrom.Invoke((MethodInvoker)(() =>
                        {
                            GlobalDelegate.Instance.OpenPlugin(pluginModel);
                        }));
                        break;
                    }
                }

                if (!pluginExists)
                {
                    SingleForm.MainFrom.Invoke((MethodInvoker)(() =>
                    {
                        GlobalDelegate.Instance.DownloadPlugin(newPluginModel);
                    }));
                }
            });
        }

        /// <summary>
        /// 判断菜单是否已经显示
        /// </summary>
        public bool IsCheck { get; set; }

        public bool IsMove { get; set; }

        private Bitmap GetPluginImg(string fileName, string path = ".BallForm.Images.PluginImg.")
        {
            if (assembly == null)
            {
                assembly = Assembly.GetExecutingAssembly();
            }

            using (Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + path + fileName))
            {
                if (stream == null) return null;
                using (Image image = Image.FromStream(stream)) return new Bitmap(image);
            }
        }



        #region 将插件置顶
        [DllImport("user32.dll")]
        public static extern IntPtr SetForegroundWindow(IntPtr hwnd);
        /// <summary>
        /// 设置对应句柄的窗口显示属性
        /// </summary>
        /// <param name="hWnd">被操作的窗口句柄</param>
        /// <param name="cmdShow">要设置的显示属性值</param>
        /// <returns></returns>
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        /// <summary>
        /// 窗口显示命令
        /// </summary>
        private const int SW_SHOWNORMAL = 1;

        /// <summary>  
        /// 将插件置顶—— 
        /// </summary>  
        /// <param name="pro">被置顶的程序</param>
        /// <param name="IsNeedReOpen">无法置顶时，重新启动</param>
        public static void MakePluginTop(Process pro, ref bool IsNeedReOpen)
        {
            try
            {
                // Every failure path, whether a non-positive window handle, a ShowWindowAsync
                // result of false or an exception, sets IsNeedReOpen and kills and forgets the
                // process. This makes Run start a new one.
                IntPtr mWnd = pro.MainWindowHandle;
                // A process without a main window, such as one that is still starting, has a zero
                // handle and goes down the reopen path.
                if (MdConvert.ToInt32(mWnd, 0) > 0)
                {
                    // The window is restored to normal first, so a minimized plugin becomes
                    // visible before it is brought to the foreground.
                    if (ShowWindowAsync(mWnd, SW_SHOWNORMAL))//如果函数执行成功，返回值不为0。 
                    {
                        SetForegroundWindow(mWnd);//调用api函数，把窗口激活 
                    }
                    else
                    {
                        // RemoveExceptionPlugin swallows its own errors, so the reopen flag is set
                        // even if the kill fails.
                        IsNeedReOpen = true;
                        RemoveExceptionPlugin(pro, true);//若原先子线程未关闭，则关闭
                    }
                }
                else
                {
                    IsNeedReOpen = true;
                    RemoveExceptionPlugin(pro, true);//若原先子线程未关闭，则关闭
                }
            }
            catch (Exception)
            {
                IsNeedReOpen = true;
                RemoveExceptionPlugin(pro, true);//若原先子线程未关闭，则关闭
            }
        }
        /// <summary>
        /// 2017.12.31，从列表中移除出现异常的插件进程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="isNeedKill">是否需要杀死进程</param>
        private static void RemoveExceptionPlugin(Process sender, bool isNeedKill)
        {
            try
            {
                // Takes the same lock as Run and CloseRunningPlugin, because this also runs from
                // Exited events on other threads.
                lock (dicTools)
                {
                    // Finds the entry by process reference, not by key. Without a match, the
                    // dictionary is left unchanged.
                    foreach (var item in dicTools)
                    {
                        if (item.Value == sender)
                        {
                            // Removing while enumerating is allowed here only because the loop
                            // breaks right after. The removal happens before the kill, so the
                            // entry goes even if Kill throws.
                            dicTools.Remove(item.Key);
                            if (isNeedKill)
                            {
                                item.Value.Kill();
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// 启动插件
        /// </summary>
        /// <param name="fileName">exe完整路径</param>
        /// <param name="softKey">插件标识</param>
        /// <returns>是否启动</returns>
        public static bool Run(string fileName, string softKey)
        {
            try
            {
                // Returns true both when a running plugin is brought to the front and when a new
                // process is started. It returns false only if something in between throws.
                bool IsNeedReOpen = false;
                // An unknown key starts a new process directly. A known key is first tried with
                // MakePluginTop, which may remove the stale entry and request a restart.
                if (!dicTools.ContainsKey(softKey))
                {
                    IsNeedReOpen = true;
                }
                else
                {
                    // The lookup happens outside the lock, so an exit event removing the key at
                    // the same moment makes this throw, and Run returns false.
                    MakePluginTop(dicTools[softKey], ref IsNeedReOpen);
                }
                if (IsNeedReOpen)
                {
                    // Started with the file name only, without arguments. If no new process comes
                    // back, the following lines throw and Run returns false.
                    Process proce = Process.Start(fileName);
                    proce.EnableRaisingEvents = true; //若需要捕获进程的正常和非正常退出事件，必须设置为 true。 
                    proce.Exited += proc_Exited;//绑定进程关闭事件
                    // Add throws if the key is still present, for example when the old entry was
                    // not removed. The catch then returns false, with the new process already
                    // running.
                    lock (dicTools) dicTools.Add(softKey, proce);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 2017.12.7，关闭正在运行的插件
        /// </summary>
        public static void CloseRunningPlugin()
        {
            // Each Kill is wrapped on its own, so a process that has already exited does not stop
            // the others from being killed. Entries are not removed here; the exit events remove
            // them, so the kills go through a copy taken under the lock.
            KeyValuePair<string, Process>[] running;
            lock (dicTools) running = dicTools.ToArray();
            foreach (var item in running)
            {
                try
                {
                    item.Value.Kill();
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// 进程关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void proc_Exited(object sender, EventArgs e)
        {
            //剔除字典中的进程和引用
            RemoveExceptionPlugin(sender as Process, false);
        }
        #region 1.0插件

        /// <summary>
        /// 获取1.0版本的缓存插件地址
        /// </summary>
        /// <param name="softKey">插件标识，必传</param>
        /// <param name="fileName">输出插件文件所在文件夹名（带版本号）</param>
        /// <param name="version">插件版本号，非必传，若有传参的话，高于此版本则返回空</param>
        /// <returns></returns>
        public static SysPluginModel GetOldVerPlugin(string softKey, ref string fileName, string version = "")
        {
            // Returns null when the older client is not installed, no user store holds the plugin,
            // or anything throws. fileName is set only when a model is returned.
            SysPluginModel model = null;
            try
            {
                string sjb2017Path = "";
                // Supplies the path of the older client's platform database, which lists the users
                // whose stores are searched.
                if (!OldPluginHandler.IsInstallSjb2017(ref sjb2017Path))//是否已安装2017客户端
                    return null;
                string db_platformPath = sjb2017Path;
                //读取本地存储库地址以及相应的插件地址
                DataTable localUserDt = BaseData.SQLiteHelper.Query(string.Format("Data Source={0};Initial Catalog=sqlite;Integrated Security=True;" +
                "Max Pool Size=100;Password=YOUR_DB_PASSWORD", db_platformPath), "select * from md_loginduser").Tables[0];
                // Holds at most one version-to-path pair: the highest version found so far across
                // all user stores.
                Dictionary<string, string> localUserPath = new Dictionary<string, string>();
                if (localUserDt.Rows.Count > 0)
                {
                    for (int i = 0; i < localUserDt.Rows.Count; i++)
                    {
                        // An empty DataPath falls back to the Personal folder's mdata\<Mdt>\
                        // directory. In either case the store file is data.db inside it.
                        string dbPath = MdConvert.ToString(localUserDt.Rows[i]["DataPath"], "");
                        if (string.IsNullOrWhiteSpace(dbPath))
                        {
                            // The Mdt value is put into the path as read, so a row without Mdt
                            // yields mdata\\ as the folder.
                            dbPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\mdata\\" + MdConvert.ToString(localUserDt.Rows[i]["Mdt"], "") + "\\";
                        }
                        dbPath = System.IO.Path.Combine(dbPath, "data.db");
                        if (File.Exists(dbPath))
                        {
                            // The soft key is compared against GUID with its single quotes
                            // doubled, so a key containing ' stays inside the string literal.
                            DataTable pluginInfoDt = BaseData.SQLiteHelper.Query(string.Format("Data Source={0};Initial Catalog=sqlite;Integrated Security=True;" +
                "Max Pool Size=100;Password=YOUR_DB_PASSWORD", dbPath), "select * from md_plugin where GUID='" + (softKey ?? "").Replace("'", "''") + "'").Tables[0];
                            if (pluginInfoDt.Rows.Count > 0)
                            {
                                DataTable userconfigDt = BaseData.SQLiteHelper.Query(string.Format("Data Source={0};Initial Catalog=sqlite;Integrated Security=True;" +
                "Max Pool Size=100;Password=YOUR_DB_PASSWORD", dbPath), "select * from md_userconfig").Tables[0];
                                string pluginPath = "";
                                // The first md_userconfig row's pluginpath is used if it is
                                // non-blank. Otherwise the plugin folder is "Plugin" next to the
                                // platform database.
                                if (userconfigDt.Rows.Count > 0 && !string.IsNullOrWhiteSpace(MdConvert.ToString(userconfigDt.Rows[0]["pluginpath"], "")))
                                {
                                    pluginPath = MdConvert.ToString(userconfigDt.Rows[0]["pluginpath"], "");
                                }
                                else
                                {
                                    pluginPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(db_platformPath), "Plugin");
                                }
                                if (softKey.Length == 4)
                                {
                                    pluginPath = System.IO.Path.Combine(pluginPath, softKey, MdConvert.ToString(pluginInfoDt.Rows[0]["Version"], ""), "pgrun.exe");
                                }
                                else
                                {
                                    pluginPath = System.IO.Path.Combine(pluginPath, softKey, MdConvert.ToString(pluginInfoDt.Rows[0]["Version"], ""), System.IO.Path.GetFileName(MdConvert.ToString(pluginInfoDt.Rows[0]["PluginPath"], "")));
                                }
                                if (File.Exists(pluginPath))
                                {
                                    // Only files that exist are counted. A strictly higher version
                                    // replaces the kept one. For example, stores with 1.0.2 and
                                    // then 1.1.0 end with 1.1.0, while an equal version keeps the
                                    // first path found.
                                    if (localUserPath.Count > 0)
                                    {
                                        // A stored version string that Version cannot parse throws
                                        // here, and the whole method then returns null.
                                        if (new Version(MdConvert.ToString(pluginInfoDt.Rows[0]["Version"], "")) > new Version(localUserPath.First().Key))
                                        {
                                            localUserPath.Clear();
                                            localUserPath.Add(MdConvert.ToString(pluginInfoDt.Rows[0]["Version"], ""), pluginPath);
                                        }
                                    }
                                    else
                                    {
                                        localUserPath.Add(MdConvert.ToString(pluginInfoDt.Rows[0]["Version"], ""), pluginPath);
                                    }

                                }
                            }
                        }
                    }
                    // Without a version argument, the best local copy is returned. With one, it is
                    // returned only if the local version is strictly higher. For example, "1.0"
                    // against local 1.1.0 returns it, while "1.1.0" returns null.
                    if (localUserPath.Count > 0)
                    {
                        if (string.IsNullOrWhiteSpace(version))
                        {
                            model = new SysPluginModel() { SoftKey = softKey, Version = localUserPath.First().Key, BaseFile = System.IO.Path.GetFileName(localUserPath.First().Value), IsOld = true };
                            fileName = localUserPath.First().Value;
                        }
                        else if (!string.IsNullOrWhiteSpace(version))
                        {
                            if (new Version(version) < new Version(localUserPath.First().Key))
                            {
                                model = new SysPluginModel() { SoftKey = softKey, Version = localUserPath.First().Key, BaseFile = System.IO.Path.GetFileName(localUserPath.First().Value), IsOld = true };
                                fileName = localUserPath.First().Value;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            // model is assigned only after the search has finished, so an exception anywhere
            // before that leaves it null.
            return model;
        }
        #endregion

        /// <summary>
        /// 2018.1.5，检查本地存储库
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static bool LocalPluginExists(string softKey, ref SysPluginModel model)
        {
            bool pluginExists = false;
            // The current store is checked first. Its record counts only if the file exists under
            // SavePluginBasePath + SavePath + softKey\Version\BaseFile.
            var plugin = Plugin.QueryPlugin(softKey);
            if (plugin != null)
            {
                if (File.Exists(PluginOperatorMethod.SavePluginBasePath + plugin.SavePath + softKey + "\\" + plugin.Version + "\\" + plugin.BaseFile))
                {
                    model = plugin;
                    pluginExists = true;
                }
                else
                {
                    // A record whose file is gone is deleted, so the next lookup does not find it
                    // again.
                    Plugin.DeletePlugin(plugin.SoftKey);
                }
            }
            if (!pluginExists)
            {
                string oldpath = "";
                // If the current store has no usable copy, the older client's store is searched.
                // model is overwritten with that result, including null, when neither store has
                // the plugin.
                var m = GetOldVerPlugin(softKey, ref oldpath);//查找本地1.0版本协同库
                model = m;
                if (m != null)
                {
                    pluginExists = true;
                }
            }
            return pluginExists;
        }

        /// <summary>
        /// 2019.12.17，切换用户
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="mdt"></param>
        /// <param name="isRecordDb">是否记录本地</param>
        public void SwitchUser(int userId, string mdt, bool isRecordDb = true)
        {
            // Anything but OK on the confirmation dialog leaves the session untouched. Its title
            // reads as switching when recording and as logging out otherwise.
            if (MsgQuestion.ShowQuestion("是否退出当前账号?", isRecordDb ? "切换账号" : "退出账号", "取消", "确定", true) != DialogResult.OK) return;

            if (isRecordDb)
            {
                // A user with no saved login gets a minimal model with only UserID and Mdt set. It
                // becomes the global login model before the restart.
                LoginUserModel model = BaseData.LoginUser.GetLoggUser(userId);
                if (model == null)
                    model = new LoginUserModel() { UserID = userId, Mdt = mdt };

                // Set before loginList is checked. If LoadMenu has not yet filled loginList, only
                // this assignment takes effect, and the application neither restarts nor exits.
                GlobalUser.logUserModel = model;
                if (loginList != null)
                {
                    // The saved entry is refreshed only for users in the recent list. Its
                    // remember-password flag is taken from the stored login model.
                    LoginUserModel user = loginList.FirstOrDefault(x => x.UserID == userId);
                    if (user != null)
                        LoginUser.AddLogUser(user, mdt, model != null && model.RememberPassword);
                    //如果是切换账号，将自动登录设置为false存储
                    SysConfigModel config = BaseData.SysConfig.GetSysConfig();
                    // Auto-login is turned off and saved before the new process starts, so it
                    // reads the updated config and shows the login screen.
                    config.AutoLogin = false;
                    BaseData.SysConfig.SaveSysConfig(config);

                    // A new instance of this executable starts before the current one exits
                    // through the global exit event.
                    Process.Start(Application.ExecutablePath);
                    GlobalDelegate.Instance.ExitSys(true);
                }
            }
            else
            {
                // The logout path skips all local records and only restarts and exits.
                Process.Start(Application.ExecutablePath);
                GlobalDelegate.Instance.ExitSys(true);
            }
        }

        /// <summary>
        /// 2017.12.24，插件库打开插件类型
        /// </summary>
        public enum PluginOperaType
        {
            /// <summary>
            /// The values are explicit, so integers stored or passed around keep mapping to the
            /// same members even if the members are reordered.
            /// </summary>
            Detail = 0,
            Upadate = 1,
            OpenPlugin = 2
        }
    }
}
