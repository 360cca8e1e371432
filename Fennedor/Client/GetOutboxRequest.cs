/*
 * Gets one page of outbox items, with the paging fields inherited from PagingRequest.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    [Route("/mailbox/outbox")]
    public class GetOutboxRequest : PagingRequest, IGet, IReturn<PagingResponse<MailboxItem>>
    {
    }
}
