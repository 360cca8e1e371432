/*
 * Client connection states, which default to the values 0, 1 and 2 in declaration order.
 */
namespace Fennedor.Client
{
    public enum FennedorConnectionStatus
    {
        NotAuthenticated,
        Authenticated,
        ConnectionError
    }
}
