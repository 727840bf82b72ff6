/*
 * Presents a browser-hosted dialog for editing and testing the proxy setting held in the system
 * configuration. When the page finishes loading, the saved configuration is pushed into it as
 * JSON. The page then calls the registered JavaScript functions to save, test or open an
 * explanation window. Saving rewrites the proxy type and "host:port" address, raises RefreshLogin
 * and closes the form. Testing connects through the proxy on a worker thread and hands the result
 * to a page callback on the renderer's task runner.
 */
using BaseControl;
using BaseData;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace BaseUI
{
    public class ProxySet : BaseForm
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 修改代理
        /// </summary>
        public event EventHandler RefreshLogin;

        /// <summary>
        /// 代理设置设置
        /// </summary>
        public ProxySet() : base("http://lantalio.web/Web/proxyset.html")
        {
            InitializeComponent();
            // Subscribed in the constructor so that every finished page load pushes the current
            // settings into the page.
            Chromium.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            this.GlobalObject.AddFunction("saveProxy").Execute += (object sender, CfrV8HandlerExecuteEventArgs e) =>
            {
                try
                {
                    SysConfigModel sysConfigModel = SysConfig.GetSysConfig();
                    // Arguments[0] must parse as a ProxyType; if it does not, Enum.Parse throws
                    // and the exception message is returned to the page, and nothing is saved.
                    sysConfigModel.Proxytype=(ProxyType)Enum.Parse(typeof(ProxyType), e.Arguments[0].StringValue);
                    sysConfigModel.ProxyAddress = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1])) + ":" + MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[2]));
                    if (SysConfig.SaveSysConfig(sysConfigModel))
                    {
                        // Raised only after a successful save, so subscribers see the new
                        // settings; the form then closes.
                        RefreshLogin?.Invoke(this, EventArgs.Empty);
                        this.Close();
                    }
                    else {
                        // On a failed save the form stays open and this string becomes the
                        // JavaScript call's return value.
                        e.SetReturnValue(CfrV8Value.CreateString("保存代理失败，请重试！"));
                    }
                }
                catch (Exception exc)
                {
                    e.SetReturnValue(CfrV8Value.CreateString(exc.Message));
                }
            };

            this.GlobalObject.AddFunction("testProxy").Execute += TestProxy;

            this.GlobalObject.AddFunction("explain").Execute += Explain;
            // These sizes are set after InitializeComponent and so replace the ClientSize it
            // assigned.
            this.Width = 326;
            this.HideContextMenu = true;
            this.Height = 230; this.IsCanClose = false;
        }



        private void Explain(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            var frm= Forms.PropxySetDesc.CreateInstance("http://lantalio.web/Web/open-iframe.html");//传参可以为外链
            frm.IsCanClose = false;
            frm.Show();
        }

        private async void TestProxy(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Unlike saveProxy, testProxy reads type, host and port from indexes 1 to 3; the
            // callback is whichever argument is the first function.
            var proxyType= (ProxyType)Enum.Parse(typeof(ProxyType), e.Arguments[1].StringValue);
            string proxyAddress = e.Arguments[2].StringValue;
            int port =MdConvert.ToInt32( e.Arguments[3].StringValue);
            var v8ValueCallback = e.Arguments.FirstOrDefault(p => p.IsFunction);
            // The V8 context is captured before the await so the callback can later run inside it
            // on the context's task runner.
            var v8Context = CfrV8Context.GetCurrentContext();//获取当前线程的上下文

            bool checkResult=false;
            // The connection attempt runs off the calling thread; checkResult is read only after
            // this await completes.
            await Task.Factory.StartNew(() =>
            {
               checkResult = CheckProxy(proxyAddress,port,proxyType);//代理测试代码
            });
            
            //回传测试结果
            if (v8ValueCallback !=null)
            {
                // The remote call context is entered for creating and posting the task and exited
                // right after PostTask.
                var cfxRemoteCallContext = v8ValueCallback.CreateRemoteCallContext();//建立一个到线程v8ValueCallback.CreateRemoteCallContext()
                cfxRemoteCallContext.Enter();//开启

                var task = new CfrTask();
                task.Execute += (object o, CfrEventArgs taskArgs) =>
                {
                    v8Context.Enter();
                    CfrV8Value cfrV8Value;
                    // The callback gets a non-empty message on failure and an empty string on
                    // success, so the page can treat an empty argument as success.
                    if (!checkResult)
                    {
                        cfrV8Value = CfrV8Value.CreateString("代理测试失败！" );
                    }
                    else
                    {
                        cfrV8Value = CfrV8Value.CreateString("");
                    }
                    v8ValueCallback.ExecuteFunction(null, new CfrV8Value[] { cfrV8Value });
                    v8Context.Exit();
                    lock (task)
                    {
                        Monitor.PulseAll(task);//监视任务
                    }
                };

                var taskRunner = v8Context.TaskRunner;
                lock (task)
                {
                    taskRunner.PostTask(task);
                }
                cfxRemoteCallContext.Exit();
                GC.KeepAlive(task);



            }
            
        }

        /// <summary>
        /// 测试代理
        /// </summary>
        /// <param name="ProxyAddress"></param>
        /// <param name="ProxyPort"></param>
        /// <param name="proxyType"></param>
        /// <returns></returns>
        bool CheckProxy(string ProxyAddress,int ProxyPort, ProxyType proxyType)   //检查代理是否生效
        {
            try
            {
                // Returns true only when the proxied connection reports Connected. Any exception,
                // such as an unreachable proxy, is swallowed and yields false.
                System.Net.Sockets.TcpClient client= new System.Net.Sockets.TcpClient();
                // Any type other than Sock is tested as an HTTP proxy; both branches connect to
                // the same host on port 80.
                if (proxyType==ProxyType.Sock) {
                    Starksoft.Aspen.Proxy.IProxyClient proxy = new Starksoft.Aspen.Proxy.Socks5ProxyClient(ProxyAddress, ProxyPort);
                    client = proxy.CreateConnection("www.caldalio.example", 80);
                    if (client.Connected)
                    {
                        client.Close();
                        return true;
                    }

                }
                else
                {
                    Starksoft.Aspen.Proxy.IProxyClient proxy = new Starksoft.Aspen.Proxy.HttpProxyClient(ProxyAddress, ProxyPort);
                    client = proxy.CreateConnection("www.caldalio.example", 80);
                    if (client.Connected)
                    {
                        client.Close();
                        return true;
                    }

                }
            }
            catch (Exception)
            {

            }

            return false;
        }
        /// <summary>
        /// 加载代理信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            var sysConfigModel = SysConfig.GetSysConfig();
            // The whole configuration model is serialized and passed to the page's loadProxy
            // function, not just its proxy fields.
            ExecuteJavascript("loadProxy(" + JsonObj.Obj2Json(sysConfigModel) + ")");
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit dispose and only when created;
            // base cleanup always runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProxySet));
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(376, 312);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.Name = "ProxySet";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ProxySet";
            this.ResumeLayout(false);
        }
    }
}
