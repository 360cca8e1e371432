/*
 * Posts the mail metadata as a single string to the send route and receives a message id.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    [Route("/mailbox/send-mail")]
    public class SendMailRequest : IPost, IReturn<SendMailResponse>
    {
        public string MetaData { get; set; }
    }

    public class SendMailResponse
    {
        public string MessageId { get; set; }
    }
}
