/*
 * Callback contract MessageHandle uses to pass parsed messages to DouyuSdk.
 */
namespace Cyrivan.Douyu
{
    interface IMessageHandler
    {
        void OnChat(DyChatInfo chatInfo);

        void OnGift(DyGiftInfo dyGiftInfo);

        void OnConnected();

        void OnDisconnected();
    }
}
