/*
 * Runs a named-pipe server on a background task that serves one client per connection, reads a
 * single line and hands it to ProtocolClientHandler to act on. The pipe name joins
 * GlobalUser.PipeNameBefore with the logged-in user's UserID, and only the current Windows account
 * is granted read/write access. Each loop iteration creates, uses and disposes its own pipe
 * instance. Any failure is logged, followed by a three-second pause before the next attempt.
 */
using BaseData;
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace syridex.Protocol
{
    public class ProtocolServerHandler
    {
        private static ProtocolServerHandler ProtocolServer;
        /// <summary>
        /// The static constructor creates the single shared instance that Instance returns.
        /// </summary>
        static ProtocolServerHandler()
        {
            ProtocolServer = new ProtocolServerHandler();
        }
        public static ProtocolServerHandler Instance
        {
            get { return ProtocolServer; }
        }

        public void StartPipeReceive()
        {
            Task.Factory.StartNew(() => {
                // The loop never exits, so every call to StartPipeReceive starts one more server
                // loop that runs for the life of the process.
                while (true)//服务器需要一直保持在线状态
                {
                    NamedPipeServerStream serverPipe = null;
                    try
                    {
                        //建立管道
                        PipeSecurity ps = new PipeSecurity();
                        PipeAccessRule par = new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.ReadWrite, AccessControlType.Allow);
                        ps.SetAccessRule(par);

                        // The server allows up to 10 instances of this name and uses message mode
                        // with 2048-byte in and out buffers.
                        serverPipe = new NamedPipeServerStream($"{GlobalUser.PipeNameBefore}{GlobalUser.UserInfo.UserID}", PipeDirection.InOut,
                            10, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 2048, 2048, ps, System.IO.HandleInheritability.None);

                        // This blocks the task thread until a client connects.
                        serverPipe.WaitForConnection();//管道连接
                                                       //接收客户端对管道传递的数据
                        System.IO.StreamReader sr = new System.IO.StreamReader(serverPipe);
                        // The line is stored in the static proParam, which DealWithParams then
                        // reads, so these two calls must stay in this order.
                        ProtocolClientHandler.proParam = new BaseProtocolParamModel(sr.ReadLine());
                        ProtocolClientHandler.DealWithParams();
                        serverPipe.Disconnect();//断开连接
                        serverPipe.Close();
                        serverPipe.Dispose();
                        sr.Close();
                    }
                    catch (Exception ex)
                    {
                        serverPipe?.Dispose();
                        AppUtility.WriteLog("NamePipeServer", "Server Receive Error:" + ex.ToString());
                        // The pause keeps a failure that repeats every time, such as pipe
                        // creation, from spinning the loop at full speed.
                        Thread.Sleep(3000);
                    }
                }
            });
        }

    }
}
