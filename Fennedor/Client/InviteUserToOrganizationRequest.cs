/*
 * Posts an invitation for UserAddress to the organization whose Id fills the route.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    [Route("/organization/{Id}/invitations")]
    public class InviteUserToOrganizationRequest : IPost, IReturnVoid
    {
        public string Id { get; set; }

        public string UserAddress { get; set; }
    }
}
