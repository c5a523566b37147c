/*
 * Bridges a Unity app to an external Douyu login tool over a local WebSocket. DouyuSdk.Start opens
 * a loopback server on the /dychannel path and then launches the tool with that port, so the tool
 * connects back. Each incoming JSON message reaches MessageHandle, which reads its cmd, parses the
 * matching type and calls back into DouyuSdk through IMessageHandler, which raises the public
 * events. Commands travel the other way as DyAction JSON broadcast to every connected session.
 * Start must run before Stop or the send methods, since they use the server it creates.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Cyrivan.Douyu
{
    /// <summary>
    /// Chat message payload. JsonUtility fills these public fields by matching JSON key names, and
    /// keys absent from the message keep their default values.
    /// </summary>
    public class DyChatInfo : DyMessage
    {
        public string content;
        public string sender;
        public Int64 userId;
        public Int32 level;

        public string avatarBig; //头像大图
        public string avatarMiddle; //头像中图
        public string avatarSmall; //头像小图
    }

    /// <summary>
    /// Gift message payload, parsed the same way as DyChatInfo once the cmd field reads onGift.
    /// </summary>
    public class DyGiftInfo : DyMessage
    {
        public Int32 giftId;
        public string giftName;
        public string giftImage;
        public Int32 count;
        public Int32 userId;
        public string userName;
        public Int32 level;
        public Int32 price;
    }

    /// <summary>
    /// Behaviour bound to the /dychannel WebSocket path. The server's initializer calls SetHandler
    /// on it before it handles messages.
    /// </summary>
    class MessageHandle : WebSocketBehavior
    {
        private IMessageHandler handler;

        public void SetHandler(IMessageHandler handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Parses each JSON frame twice: first as the base DyMessage only to read cmd, then again
        /// as the concrete type. Unknown cmd values are dropped, and any parse or handler exception
        /// is logged by its message only.
        /// </summary>
        protected override void OnMessage(MessageEventArgs e)
        {
            try
            {
                var msg = JsonUtility.FromJson<DyMessage>(e.Data);
                if (msg.cmd == "onChat")
                {
                    var chatInfo = JsonUtility.FromJson<DyChatInfo>(e.Data);
                    this.handler.OnChat(chatInfo);
                }
                else if (msg.cmd == "onGift")
                {
                    var dyGiftInfo = JsonUtility.FromJson<DyGiftInfo>(e.Data);
                    this.handler.OnGift(dyGiftInfo);
                }
                else if (msg.cmd == "onNotify")
                {
                    var notify = JsonUtility.FromJson<DyNotify>(e.Data);
                    // Login and logout success notices are ignored here. Only the danmu connect
                    // and disconnect notices reach the handler, and other notify types fall
                    // through silently.
                    if (notify.type != NotifyType.NOTIFY_LOGIN_SUCCESS && notify.type != NotifyType.NOTIFY_LOGOUT_SUCCESS)
                    {
                        if (notify.type == NotifyType.NOTIFY_DANMU_CONNECT_SUCCESS)
                        {
                            this.handler.OnConnected();
                        }
                        else if (notify.type == NotifyType.NOTIFY_DANMU_DISCONNECT)
                        {
                            this.handler.OnDisconnected();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Debug.Log(exp.Message);
            }
        }
    }

    public class DouyuSdk : IMessageHandler
    {
        /// <summary>
        /// Handle of the launched tool; it stays null until Start launches it.
        /// </summary>
        private System.Diagnostics.Process process = null;
        private WebSocketServer server;
        const string ThirdId = "YOUR_THIRD_ID";
        const string DevKey = "YOUR_DEV_KEY";

        const string ServicePath = "/dychannel";
        /// <summary>
        /// Used both for the server bind and as the tool's --server-port argument, so the two
        /// always agree.
        /// </summary>
        int ServicePort = 8890;

        [DllImport("shell32.dll", EntryPoint = "ShellExecute", SetLastError = true)]
        private static extern bool ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// Kills the tool if it was launched. Close runs in finally, so the process handle is
        /// released even when Kill throws, for example because the tool has already exited.
        /// </summary>
        public void Stop()
        {
            if (process != null)
            {
                try
                {
                    process.Kill();
                }
                catch (System.Exception exp)
                {
                    Debug.LogException(exp);
                }
                finally
                {
                    process.Close();
                }
            }
            server.Stop();
        }

        public const string DouyuToolsDirName = "DouyuTools";
        const string DouyuToolName = "dy_login_tool.exe";

        static string ToolsDirPath
        {
            get
            {
                return System.IO.Path.Combine(Application.dataPath, DouyuToolsDirName);
            }
        }

        public void Start()
        {
            try
            {
                // Binds to loopback only, without TLS, so only local processes such as the tool
                // can connect.
                server = new WebSocketServer(System.Net.IPAddress.Loopback, ServicePort, false);
                // The initializer runs for each behaviour instance the service creates and wires
                // it to this SDK instance.
                server.AddWebSocketService<MessageHandle>(ServicePath, messageHandle => messageHandle.SetHandler(this));
                server.Start();


                string toolPath = System.IO.Path.Combine(ToolsDirPath, DouyuToolName);
                Debug.Log("Tool path:" + toolPath);

                // Example: with the default port, the argument string ends in --server-port=8890.
                string args = "--third-id=" + ThirdId + " --dev-key=" + DevKey + " --server-port=" + ServicePort.ToString();

                // The server is started first, so it is already listening when the tool tries to
                // connect.
                process = System.Diagnostics.Process.Start(toolPath, args);    //启动直接提供的exe文件
                process.EnableRaisingEvents = true;
                process.Exited += new EventHandler(ProcessExited);

            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public void ShowWindow(bool show)
        {
            var dyAction = new DyAction();
            dyAction.type = show ? ActionType.ACTION_SHOW_WINDOW : ActionType.ACTION_HIDE_WINDOW;
            this.SendMessage(dyAction);
        }

        public void Exit()
        {
            var dyAction = new DyAction();
            dyAction.type = ActionType.ACTION_EXIT_APP;
            this.SendMessage(dyAction);
        }

        public event Action<DyChatInfo> OnChat;
        public event Action<DyGiftInfo> OnGift;

        public event Action DisconnectedEvent;
        public event Action ConnectedEvent;

        public void Logout()
        {
            var dyAction = new DyAction();
            dyAction.type = ActionType.ACTION_LOGOUT;
            this.SendMessage(dyAction);
        }

        void ProcessExited(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Serializes with JsonUtility and broadcasts to every session on the service path. If no
        /// tool is connected, the message goes nowhere and no error is raised.
        /// </summary>
        void SendMessage(System.Object value)
        {
            string message = JsonUtility.ToJson(value);
            WebSocketServiceHost host = null;
            if (this.server.WebSocketServices.TryGetServiceHost(ServicePath, out host))
            {
                if (host != null)
                {
                    host.Sessions.Broadcast(message);
                }
            }
        }

        /// <summary>
        /// These explicit interface members forward to the public events. The null-conditional call
        /// makes a missing subscriber a no-op.
        /// </summary>
        void IMessageHandler.OnChat(DyChatInfo chatInfo)
        {
            this.OnChat?.Invoke(chatInfo);
        }

        void IMessageHandler.OnGift(DyGiftInfo dyGiftInfo)
        {
            this.OnGift?.Invoke(dyGiftInfo);
        }

        void IMessageHandler.OnConnected()
        {
            ConnectedEvent?.Invoke();
        }

        void IMessageHandler.OnDisconnected()
        {
            DisconnectedEvent?.Invoke();
        }
    }
}
