/*
 * Gets one mail by Id from the DeleteMailRequest route, returning the body as raw bytes.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    [Route("/mailbox/mails/{Id}")]
    public class GetMailRequest : IGet, IReturn<byte[]>
    {
        public string Id { get; set; }
    }
}
