using System.Web.Services;

namespace quariria.sms
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void GetRepliesCompletedEventHandler(object sender, GetRepliesCompletedEventArgs e);

    // The event data of the SMS gateway's GetReplies call; only its name is used here.
    public class GetRepliesCompletedEventArgs : System.EventArgs { }
}
