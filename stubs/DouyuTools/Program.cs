// Stand-in for the login tool that DouyuSdk.Start() launches. It logs in to nothing: it connects back
// to the SDK, sends the lines of the file that DY_ROOM names as the live room's messages, and prints
// the actions it receives.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using WebSocketSharp;

namespace DouyuTools
{
    static class Program
    {
        const string PortArg = "--server-port=";
        const int ExitAction = 1002;
        const int OpenWait = 300;

        static void Main(string[] args)
        {
            Console.WriteLine("dy_login_tool " + string.Join(" ", args));
            string port = Array.Find(args, arg => arg.StartsWith(PortArg)).Substring(PortArg.Length);
            var done = new ManualResetEventSlim();
            using (var ws = new WebSocket("ws://127.0.0.1:" + port + "/dychannel"))
            {
                ws.OnMessage += (sender, e) =>
                {
                    Console.WriteLine("dy_login_tool received " + e.Data);
                    if ((int?)JObject.Parse(e.Data)["type"] == ExitAction)
                    {
                        done.Set();
                    }
                };
                ws.OnClose += (sender, e) => done.Set();
                ws.Connect();
                // WebSocketSharp-netstandard on .NET drops a session whose first message comes
                // before the server has finished opening it, so the room waits a moment.
                Thread.Sleep(OpenWait);
                string room = Environment.GetEnvironmentVariable("DY_ROOM");
                if (!string.IsNullOrEmpty(room))
                {
                    foreach (string line in File.ReadLines(room))
                    {
                        ws.Send(line);
                    }
                }
                done.Wait();
            }
        }
    }
}
