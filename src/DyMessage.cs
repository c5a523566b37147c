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
            // Every new action starts tagged with the action command name.
            cmd = "onAction";
        }
    }
}
