/*
 * Builds fixed-size WinForms menus and routes clicks on leaf items to one event. MenuEx adds
 * first-level items to a ContextMenuStrip or MenuStrip and second-level items to a
 * ToolStripMenuItem's dropdown, then recomputes the container's height or width from its items
 * after every add. Second-level items tagged with a MenuItemModel get special handling: user
 * entries become ToolStripMenuItemUser, and plugin entries paint their own label and load their
 * icon on a background task that hands the image back to the UI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BaseData;
using BaseUI;
using System.IO;
using BaseControl;
using BaseData.Model;
using System.Threading.Tasks;
using syridex.BallForm.Themes;

namespace syridex.BallForm.Themes
{
    public class ContextMenuHelper
    {
        public ContextMenuHelper()
        {
        }
        /// <summary>
        /// Holds no menu state besides its event, since each method works on the strip or item
        /// passed in. One instance can therefore fill several menus, and all their leaf clicks
        /// arrive through the single DropDownItemClickEvent.
        /// </summary>
        public class MenuEx
        {
            /// <summary>
            /// Raised with the clicked ToolStripMenuItem as sender, so handlers read its Tag or
            /// Text to tell which entry was chosen; items that own a dropdown never raise it.
            /// </summary>
            public event EventHandler<EventArgs> DropDownItemClickEvent;
            #region 添加菜单子项
            /// <summary>
            /// 增加第一级菜单
            /// </summary>
            /// <param name="contextMenuStrip"></param>
            /// <param name="menu"></param>
            /// <param name="icon"></param>
            /// <param name="IsToolStripSeparator"></param>
            /// <param name="tag"></param>
            /// <returns></returns>
            public object AddMenu(ContextMenuStrip contextMenuStrip, string menu, Bitmap icon = null, bool IsToolStripSeparator = false, Object tag = null)
            {
                // Both branches return the created item typed as object, so callers cast it to
                // ToolStripSeparator or ToolStripMenuItem as needed.
                if (IsToolStripSeparator)
                {
                    ToolStripSeparator itemseparator = new ToolStripSeparator
                    {
                        BackColor = System.Drawing.Color.White,
                        AutoSize = false,
                        Width = 170,
                        Height = 15
                    };
                    contextMenuStrip.Items.Add(itemseparator);
                    // The strip height is rebuilt from all its items plus 4 after each add; with
                    // two 30-pixel items and one 15-pixel separator it becomes 30 + 30 + 15 + 4 =
                    // 79.
                    contextMenuStrip.Height = AutoCalculaMenuHeight(contextMenuStrip, 4);
                    return itemseparator;
                }
                else
                {
                    ToolStripMenuItem toolitem = new ToolStripMenuItem
                    {
                        AutoSize = false,
                        Width = 170,
                        Height = 30,
                        Text = menu,
                        Image = icon,
                        ImageScaling = ToolStripItemImageScaling.None,
                        Tag = tag
                    };
                    toolitem.Click += MenuItem_Click;
                    // TabStop and AutoSize are turned off on the child dropdown up front; the
                    // second-level AddMenu then sizes that dropdown by hand as children are added.
                    toolitem.DropDown.TabStop = false;
                    toolitem.DropDown.AutoSize = false;
                    contextMenuStrip.Items.Add(toolitem);
                    contextMenuStrip.Height = AutoCalculaMenuHeight(contextMenuStrip, 4);
                    return toolitem;
                }
            }
            /// <summary>
            /// 增加第二级菜单
            /// </summary>
            /// <param name="toolStripMenuItem"></param>
            /// <param name="menu"></param>
            /// <param name="icon"></param>
            /// <param name="IsToolStripSeparator"></param>
            /// <param name="tag"></param>
            /// <returns></returns>
            public object AddMenu(ToolStripMenuItem toolStripMenuItem, string menu, Bitmap icon = null, bool IsToolStripSeparator = false, Object tag = null)
            {
                if (IsToolStripSeparator)
                {
                    var itemseparator = new ToolStripSeparator
                    {
                        BackColor = System.Drawing.Color.White,
                        AutoSize = false,
                        Width = 200,
                        Height = 15
                    };
                    toolStripMenuItem.DropDown.Items.Add(itemseparator);
                    toolStripMenuItem.DropDown.AutoSize = false;
                    toolStripMenuItem.DropDown.Width = 200;
                    toolStripMenuItem.DropDown.Height = AutoCalculaMenuHeight(toolStripMenuItem, 4);
                    return itemseparator;
                }
                else
                {
                    ToolStripMenuItem toolitem = null;
                    // The tag decides the kind of item: a MenuItemModel of type User or Plugin
                    // gets custom handling, and anything else, null included, becomes a plain
                    // captioned item.
                    if (tag is MenuItemModel && (tag as MenuItemModel).menuType == MenuType.User)
                    {
                        // User entries are created without Text; a model whose UserType is 2 gets
                        // a 50-pixel row, and every other user entry gets 30.
                        toolitem = new ToolStripMenuItemUser
                        {
                            AutoSize = false,
                            Width = 200,
                            Image = icon,
                            ImageScaling = ToolStripItemImageScaling.None,
                            Tag = tag
                        };
                        if ((tag as MenuItemModel).UserType == 2)
                        {
                            toolitem.Height = 50;
                        }
                        else
                        {
                            toolitem.Height = 30;
                        }                        
                    }
                    else if (tag is MenuItemModel && (tag as MenuItemModel).menuType == MenuType.Plugin)
                    {
                        // Plugin entries also get no Text, because MenuItem_Paint draws the
                        // model's Name. The icon passed in is shown until PluginMenuIconReplace
                        // swaps in the downloaded one.
                        toolitem = new ToolStripMenuItem
                        {
                            AutoSize = false,
                            Width = 200,
                            Height = 30,
                            Image = icon,
                            ImageScaling = ToolStripItemImageScaling.None,
                            Tag = tag
                        };
                        toolitem.Paint += MenuItem_Paint;
                        PluginMenuIconReplace(toolitem);
                    }
                    else
                    {
                        toolitem = new ToolStripMenuItem
                        {
                            AutoSize = false,
                            Width = 200,
                            Height = 30,
                            Text = menu,
                            Image = icon,
                            ImageScaling = ToolStripItemImageScaling.None,
                            Tag = tag
                        };
                    }

                    toolitem.Click += MenuItem_Click;
                    toolStripMenuItem.DropDown.Items.Add(toolitem);
                    toolStripMenuItem.DropDown.AutoSize = false;
                    // The dropdown is capped at 200 pixels wide and 80% of the primary screen's
                    // working height, e.g. 832 for a 1040-pixel working area. Its height is then
                    // set to the sum of its children plus 4.
                    toolStripMenuItem.DropDown.Width = 190;
                    toolStripMenuItem.DropDown.MaximumSize = new System.Drawing.Size(200, (int)(Screen.PrimaryScreen.WorkingArea.Height * 0.8));
                    toolStripMenuItem.DropDown.Height = AutoCalculaMenuHeight(toolStripMenuItem, 4);
                    return toolitem;
                }
            }


            /// <summary>
            /// 提取工具账户图标
            /// </summary>
            /// <param name="toolitem"></param>
            private void PluginMenuIconReplace(ToolStripMenuItem toolitem)
            {
                // The model is read from Tag on the calling thread; only the download and decoding
                // run inside the task.
                var menuModel = toolitem.Tag as MenuItemModel;
                Task.Factory.StartNew(()=>
                {
                    // Any exception from downloading, decoding or invoking is swallowed, and the
                    // item keeps the icon it was created with.
                    try
                    {
                        Stream st = null;
                        // A SoftType of 2 selects a different source address. The other address
                        // gets a fresh GUID query value, so no two requests use the same URL.
                        if (menuModel.SoftType==2)
                        {
                            //本地扩展工具
                            st = WebAPI.GetClient(30000,true).DownloadData($"http://api50.toolhub.example/api/v1/LocalToolPosPic/{menuModel.ID}_16x16.jpg");
                        }
                        else
                        {
                            st = WebAPI.GetClient(30000, true).DownloadData($"http://pic.toolhub.example/c29mdC9sb2dv_{menuModel.ID}_16x16.jpg?r="+Guid.NewGuid().ToString());
                        }
                        
                        // The stream must outlive an image read from it, so the image is copied first.
                        Image img;
                        using (Image read = Image.FromStream(st)) img = new Bitmap(read);
                        st.Dispose();

                        // Controls must be changed on the thread that created them, so the image
                        // is applied through Invoke on the main form, and the item is then
                        // invalidated so it repaints.
                        SingleForm.MainFrom.Invoke(new Action(() =>
                        {
                            toolitem.Image = img;
                            toolitem.Invalidate();
                        }));
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            /// <summary>
            /// Runs on every repaint of a plugin item: it refreshes the tooltip from the model's
            /// Name and draws that Name to the right of the icon.
            /// </summary>
            private void MenuItem_Paint(object sender, PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                ToolStripMenuItem toolStripMenuItem = sender as ToolStripMenuItem;
                toolStripMenuItem.AutoToolTip = true;
                MenuItemModel model = toolStripMenuItem.Tag as MenuItemModel;
                toolStripMenuItem.ToolTipText = model.Name;
                // The text box starts 40 pixels in and 2 pixels down and spans the content width
                // minus 39, e.g. 157 pixels for a 196-pixel content area. NoWrap with word
                // trimming keeps long names on one line.
                RectangleF rect2 = new RectangleF(40, 2, toolStripMenuItem.ContentRectangle.Width - 39, toolStripMenuItem.ContentRectangle.Height);
                StringFormat sf = new StringFormat((StringFormatFlags.NoWrap));
                sf.LineAlignment = StringAlignment.Center;
                sf.Trimming = StringTrimming.Word;
                g.DrawString(model.Name, toolStripMenuItem.Font, Brushes.Black, rect2, sf);
                sf.Dispose();
            }

            /// <summary>
            /// 增加第一级菜单
            /// </summary>
            /// <param name="menuStrip"></param>
            /// <param name="menu"></param>
            /// <param name="icon"></param>
            /// <param name="IsToolStripSeparator"></param>
            /// <param name="tag"></param>
            /// <returns></returns>
            public object AddMenuStrip(MenuStrip menuStrip, string menu, Bitmap icon = null, bool IsToolStripSeparator = false, Object tag = null)
            {
                if (IsToolStripSeparator)
                {
                    ToolStripSeparator itemseparator = new ToolStripSeparator
                    {
                        BackColor = System.Drawing.Color.White,
                        AutoSize = true,
                    };
                    menuStrip.Items.Add(itemseparator);
                    menuStrip.Height = AutoCalculaMenuHeight(menuStrip, 4);
                    return itemseparator;
                }
                else
                {
                    // Menu bar items size themselves to their text, unlike the fixed-size items
                    // built by AddMenu.
                    ToolStripMenuItem toolitem = new ToolStripMenuItem
                    {
                        AutoSize = true,
                        Text = menu,
                        Tag = tag
                    };
                    toolitem.DropDown.TabStop = false;
                    toolitem.Click += MenuItem_Click;
                    menuStrip.Items.Add(toolitem);
                    // The bar width becomes the sum of its item widths plus 1 for each item, so
                    // items 60 and 45 pixels wide give 61 + 46 = 107.
                    menuStrip.Width = AutoCalculaMenuWidth(menuStrip);
                    return toolitem;
                }
            }

            /// <summary>
            /// 增加最后一级菜单的子菜单
            /// </summary>
            /// <param name="contextMenuStrip"></param>
            /// <param name="menu"></param>
            /// <param name="icon"></param>
            /// <param name="IsToolStripSeparator"></param>
            public void AddChildMenu(ContextMenuStrip contextMenuStrip, string menu, Bitmap icon = null, bool IsToolStripSeparator = false, Object tag = null)
            {
                // The strip must not be empty and must end with a ToolStripMenuItem, because a
                // trailing separator makes this cast throw. The child always lands under whichever
                // item was added last.
                AddMenu((ToolStripMenuItem)contextMenuStrip.Items[contextMenuStrip.Items.Count - 1], menu, icon, IsToolStripSeparator, tag);
            }

            /// <summary>
            /// 根据菜单名获取菜单(目前仅支持第一级菜单)
            /// </summary>
            /// <param name="contextMenuStrip"></param>
            /// <param name="menuText"></param>
            /// <returns></returns>
            public ToolStripMenuItem GetToolStripMenuItem(ContextMenuStrip contextMenuStrip, string menuText, Object tag)
            {
                // Starts as a new detached item, so a miss returns that empty item rather than
                // null and callers cannot detect a miss with a null check.
                ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem();
                foreach (var currItem in contextMenuStrip.Items)
                {
                    if (currItem is ToolStripMenuItem)
                    {
                        ToolStripMenuItem item = currItem as ToolStripMenuItem;
                        // Only top-level items are searched, and separators and other non-menu
                        // items are skipped. The text match is exact and case-sensitive, and the
                        // first match wins.
                        if (item.Text == menuText)
                        {
                            toolStripMenuItem = item;
                            break;
                        }
                    }
                }
                return toolStripMenuItem;
            }


            private void MenuItem_Click(Object sender, EventArgs e)
            {
                if (sender is ToolStripMenuItem)
                {
                    var tooitm = sender as ToolStripMenuItem;
                    // Items with children only open their dropdown. Leaves notify subscribers and
                    // pass the original sender and arguments through unchanged.
                    if (!tooitm.HasDropDownItems)
                    {
                        DropDownItemClickEvent?.Invoke(sender,e);
                    }
                }
            }
            #endregion

            #region 菜单宽高自动计算
            /// <summary>
            /// 菜单高度自动计算
            /// </summary>
            /// <param name="menu"></param>
            /// <param name="offset"></param>
            /// <returns></returns>
            public int AutoCalculaMenuHeight(Object menu, int offset = 0)
            {
                // Every entry in Items or DropDownItems is a ToolStripItem, so each adds its
                // Height once. A menu of any other type adds nothing, and the result is just the
                // offset.
                int menuheight = 0;
                if (menu is ContextMenuStrip)
                {
                    foreach (Object item in ((ContextMenuStrip)menu).Items)
                    {
                        if (item is UserInfoMenu)
                        {
                            menuheight += ((UserInfoMenu)item).Height;
                        }
                        else if (item is System.Windows.Forms.ToolStripItem)
                        {
                            menuheight += ((System.Windows.Forms.ToolStripItem)item).Height;
                        }
                        else if (item is System.Windows.Forms.ToolStripSeparator)
                        {
                            menuheight += ((System.Windows.Forms.ToolStripSeparator)item).Height;
                        }
                        else if (item is ToolStripMenuItemUser)
                        {
                            menuheight += ((ToolStripMenuItemUser)item).Height;
                        }
                    }
                }
                else if (menu is ToolStripMenuItem)
                {
                    foreach (Object item in ((ToolStripMenuItem)menu).DropDownItems)
                    {
                        if (item is UserInfoMenu)
                        {
                            menuheight += ((UserInfoMenu)item).Height;
                        }
                        else if (item is System.Windows.Forms.ToolStripItem)
                        {
                            menuheight += ((System.Windows.Forms.ToolStripItem)item).Height;
                        }
                        else if (item is System.Windows.Forms.ToolStripSeparator)
                        {
                            menuheight += ((System.Windows.Forms.ToolStripSeparator)item).Height;
                        }
                        else if (item is ToolStripMenuItemUser)
                        {
                            menuheight += ((ToolStripMenuItemUser)item).Height;
                        }
                    }
                }
                // Example: a dropdown holding a 50-pixel user row, a 15-pixel separator and two
                // 30-pixel items, called with offset 4, gives 50 + 15 + 30 + 30 + 4 = 129.
                return menuheight + offset;
            }

            /// <summary>
            /// 菜单宽度自动计算
            /// </summary>
            /// <param name="menu"></param>
            /// <param name="offset"></param>
            /// <returns></returns>
            public int AutoCalculaMenuWidth(Object menu, int offset = 0)
            {
                // For a MenuStrip each item adds its Width plus 1, and for a ToolStripMenuItem
                // each child adds its plain Width. Any other menu type returns only the offset.
                int menuwidth = 0;
                if (menu is MenuStrip)
                {
                    foreach (Object item in ((MenuStrip)menu).Items)
                    {
                        if (item is System.Windows.Forms.ToolStripItem)
                        {
                            menuwidth += ((System.Windows.Forms.ToolStripItem)item).Width + 1;
                        }
                        else if (item is System.Windows.Forms.ToolStripSeparator)
                        {
                            menuwidth += ((System.Windows.Forms.ToolStripSeparator)item).Width + 1;
                        }
                    }
                }
                else if (menu is ToolStripMenuItem)
                {
                    foreach (Object item in ((ToolStripMenuItem)menu).DropDownItems)
                    {
                        if (item is UserInfoMenu)
                        {
                            menuwidth += ((UserInfoMenu)item).Width;
                        }
                        else if (item is System.Windows.Forms.ToolStripItem)
                        {
                            menuwidth += ((System.Windows.Forms.ToolStripItem)item).Width;
                        }
                        else if (item is System.Windows.Forms.ToolStripSeparator)
                        {
                            menuwidth += ((System.Windows.Forms.ToolStripSeparator)item).Width;
                        }
                        else if (item is ToolStripMenuItemUser)
                        {
                            menuwidth += ((ToolStripMenuItemUser)item).Width;
                        }

                    }
                }
                return menuwidth + offset;
            }
            #endregion
        }

    }
}
