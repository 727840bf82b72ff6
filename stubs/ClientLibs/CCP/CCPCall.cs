// Stands in for the CCP IM SDK client and the IM service behind it, whose server can't be had here:
// a small in-process service. One account is signed in at a time. A text message gets an id and a
// time; the sender gets its report (200) and the receiver gets the message at once when it is the
// signed-in account, else when that account signs in (listed then in listOfflineMsg). A message can
// be recalled within two minutes. Voice messages play on a silent stand-in audio device for as long
// as the AMR file lasts. Callbacks come in order on a worker thread, as the SDK's do.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CCP.FileHandle;

namespace CCP
{
    public class CCPCall
    {
        // Codes this replacement reports; their texts are in CCPDemo_CSharp.CCErrorCode.
        private const int Ok = 200, NotSignedIn = 171100, NoAccount = 171101, NoReceiver = 171102, NoMessage = 171103, TooLate = 580033;
        private const int TextMsg = 1, WithDrawNotice = 2;

        public static readonly CCPCall instance = new CCPCall();

        /// <summary>Messages that waited for the signed-in account and were delivered at its sign-in.</summary>
        public static List<ECMessage> listOfflineMsg = new List<ECMessage>();

        public ILoginInterface loginInterface;
        public IInstantMsgInterface instantmsgInterface;
        public ConfigInfo configInfo = new ConfigInfo();

        /// <summary>Operation notices (a recalled message) for the signed-in account.</summary>
        public event Action<ECMessage> ReceiveOpreateNoticeMessageEvent;

        private readonly Dictionary<string, ECMessage> sent = new Dictionary<string, ECMessage>();
        private readonly List<ECMessage> waiting = new List<ECMessage>();
        private string signedIn;
        private string proxy;
        private int matchKeys;
        private Task callbacks = Task.CompletedTask;
        private CancellationTokenSource playing;
        private string playingId;

        private CCPCall() { }

        public static string Utf8ByteToDefaultString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes ?? new byte[0]);
        }

        public void SetProxy(int type, string host, int port, string user, string pwd)
        {
            proxy = host + ":" + port;
        }

        /// <summary>Signs in configInfo.username; returns the result code with the route taken.</summary>
        public string LoginCCP()
        {
            var username = configInfo.username;
            if (string.IsNullOrEmpty(username))
            {
                Post(() => loginInterface?.onConnectError(new ECConnectState { code = ECConnectStateCode.ConnectFailed, reason = NoAccount }));
                return NoAccount.ToString();
            }
            List<ECMessage> offline;
            lock (sent)
            {
                signedIn = username;
                offline = waiting.FindAll(m => m.receiver == username);
                waiting.RemoveAll(m => m.receiver == username);
                listOfflineMsg.AddRange(offline);
            }
            Post(() => loginInterface?.onConnected());
            offline.ForEach(m => Post(() => instantmsgInterface?.onReceiveInstanceTextMessage(m)));
            return Ok + (proxy == null ? "" : " proxy " + proxy);
        }

        public void LogOutCCP()
        {
            lock (sent)
            {
                signedIn = null;
            }
        }

        public bool sendInstanceTextMessage(string sender, string receiver, string text, ref string msgId)
        {
            var message = new ECMessage
            {
                msgId = Guid.NewGuid().ToString("N"),
                sender = sender,
                receiver = receiver,
                dateCreated = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(),
                msgType = TextMsg,
                msgContent = Encoding.UTF8.GetBytes(text ?? ""),
                userData = new byte[0],
            };
            lock (sent)
            {
                if (signedIn == null)
                {
                    return false;
                }
                msgId = message.msgId;
                if (string.IsNullOrEmpty(receiver))
                {
                    Post(() => instantmsgInterface?.onSendInstanceReportMessage(NoReceiver, message));
                    return true;
                }
                sent[message.msgId] = message;
                Post(() => instantmsgInterface?.onSendInstanceReportMessage(Ok, message));
                if (receiver == signedIn)
                {
                    Post(() => instantmsgInterface?.onReceiveInstanceTextMessage(message));
                }
                else
                {
                    waiting.Add(message);
                }
            }
            return true;
        }

        /// <summary>Asks to recall a message the signed-in account sent; the result comes through onWithDrawMessage(matchKey, 200 or 580033).</summary>
        public int WithDrawMessage(string msgId, out uint matchKey)
        {
            matchKey = (uint)Interlocked.Increment(ref matchKeys);
            var key = matchKey;
            lock (sent)
            {
                if (signedIn == null)
                {
                    return NotSignedIn;
                }
                if (msgId == null || !sent.TryGetValue(msgId, out var message) || message.sender != signedIn)
                {
                    return NoMessage;
                }
                if (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - long.Parse(message.dateCreated) > 120000)
                {
                    Post(() => instantmsgInterface?.onWithDrawMessage(key, TooLate));
                    return 0;
                }
                sent.Remove(msgId);
                waiting.Remove(message);
                Post(() => instantmsgInterface?.onWithDrawMessage(key, Ok));
                if (message.receiver == signedIn)
                {
                    var notice = new ECMessage
                    {
                        sender = message.sender,
                        receiver = message.receiver,
                        dateCreated = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(),
                        userDataMsgId = msgId,
                        msgType = WithDrawNotice,
                        msgContent = new byte[0],
                        userData = new byte[0],
                    };
                    Post(() => ReceiveOpreateNoticeMessageEvent?.Invoke(notice));
                }
            }
            return 0;
        }

        /// <summary>Marks a message read; 0 when done.</summary>
        public int SetMessageRead(string msgId)
        {
            lock (sent)
            {
                if (signedIn == null)
                {
                    return NotSignedIn;
                }
                if (!sent.ContainsKey(msgId))
                {
                    return NoMessage;
                }
            }
            return 0;
        }

        /// <summary>Plays a voice message on the stand-in audio device; ends with onFinishedPlaying(msgId).</summary>
        public void playVoiceMsg(string file, string msgId)
        {
            stopVoiceMsg();
            var play = new CancellationTokenSource();
            lock (sent)
            {
                playing = play;
                playingId = msgId;
            }
            Task.Delay(AmrFile.Duration(file), play.Token).ContinueWith(t => FinishPlaying(play), TaskContinuationOptions.NotOnCanceled);
        }

        public void stopVoiceMsg()
        {
            var play = playing;
            play?.Cancel();
            FinishPlaying(play);
        }

        private void FinishPlaying(CancellationTokenSource play)
        {
            string msgId;
            lock (sent)
            {
                if (play == null || playing != play)
                {
                    return;
                }
                playing = null;
                msgId = playingId;
            }
            Post(() => instantmsgInterface?.onFinishedPlaying(msgId));
        }

        private void Post(Action callback)
        {
            lock (sent)
            {
                callbacks = callbacks.ContinueWith(t => callback());
            }
        }
    }
}
