/*
 * Prints the SDK's chat, gift, connect and disconnect events to the console and starts it. It then
 * reads console lines, turning show, hide, logout and exit into SDK calls, and stops the SDK once
 * the loop ends.
 */
using System;
using Cyrivan.Douyu;

namespace Example
{
    /// <summary>
    /// The game's part: prints what the live room sends, and passes each typed command to the tool.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            var sdk = new DouyuSdk();
            sdk.OnChat += chat => Console.WriteLine("chat " + chat.sender + ": " + chat.content);
            sdk.OnGift += gift => Console.WriteLine("gift " + gift.userName + ": " + gift.count + " x " + gift.giftName);
            sdk.ConnectedEvent += () => Console.WriteLine("connected");
            sdk.DisconnectedEvent += () => Console.WriteLine("disconnected");
            sdk.Start();

            string line;
            // ReadLine returns null when input ends, so closing standard input ends the loop just
            // like quit. Any other text matches no case and is ignored.
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                switch (line)
                {
                    case "show":
                        sdk.ShowWindow(true);
                        break;
                    case "hide":
                        sdk.ShowWindow(false);
                        break;
                    case "logout":
                        sdk.Logout();
                        break;
                    case "exit":
                        sdk.Exit();
                        break;
                }
            }
            sdk.Stop();
        }
    }
}
