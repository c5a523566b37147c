/*
 * Message shapes share a command string; notifications add a NotifyType, while actions add an
 * ActionType and always start with the command "onAction".
 */
namespace Cyrivan.Douyu 
{
    public class DyMessage
    {
        public string cmd;
    }

    //服务器通知
    public class DyNotify : DyMessage
    {
        public NotifyType type;
    }

    class DyAction : DyMessage
    {
        public ActionType type;

        public DyAction()
        {
            cmd = "onAction";
        }
    }

    enum ActionType
    {
        ACTION_SHOW_WINDOW = 1000,
        ACTION_HIDE_WINDOW = 1001,
        ACTION_EXIT_APP = 1002,
        ACTION_LOGOUT = 1003,
    }

    public enum NotifyType
    {
        NOTIFY_LOGIN_SUCCESS = 10000,
        /// <summary>
        /// Unnumbered members count up from 10000, so these are 10001 through 10004.
        /// </summary>
        NOTIFY_LOGOUT_SUCCESS,
        NOTIFY_DANMU_CONNECT_SUCCESS,
        NOTIFY_DANMU_CONNECT_ERROR,
        NOTIFY_DANMU_DISCONNECT,
    };
}
