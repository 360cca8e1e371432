/*
 * Gets one page of inbox items, with the paging fields inherited from PagingRequest.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    [Route("/mailbox/inbox")]
    public class GetInboxRequest : PagingRequest, IGet, IReturn<PagingResponse<MailboxItem>>
    {
    }
}
