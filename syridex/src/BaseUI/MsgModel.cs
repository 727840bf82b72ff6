/*
 * Plain data holder for one message, with settable properties that are all strings except the two
 * integer type codes; it has no behaviour.
 */
namespace BaseUI
{
    public class MsgModel
    {
        public string SendId { get; set; }
        public string ReceiveId { get; set; }
        public string Date { get; set; }
        public string MsgId { get; set; }
        public string MsgContent { get; set; }
        public string UserData { get; set; }
        public int SessionType { get; set; }
        public int MsgType { get; set; }
    }
}
