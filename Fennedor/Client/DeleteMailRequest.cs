/*
 * Sends an HTTP DELETE for one mailbox mail, with Id filling the route.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    [Route("/mailbox/mails/{Id}")]
    public class DeleteMailRequest : IDelete, IReturnVoid
    {
        public string Id { get; set; }
    }
}
