/*
 * Parameterless GET on the account keys route, answered with a Keys object.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    [Route("/account/keys")]
    public class GetKeysRequest : IGet, IReturn<GetKeysResponse>
    {
    }

    public class GetKeysResponse
    {
        public Keys Keys { get; set; }
    }
}
