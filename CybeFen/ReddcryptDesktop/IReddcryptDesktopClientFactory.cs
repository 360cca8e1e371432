/*
 * Factory contract whose GetClient takes no arguments and returns a ReddcryptDesktopApiClient.
 */
namespace CybeFen.ReddcryptDesktop
{
    public interface IReddcryptDesktopClientFactory 
    {
        ReddcryptDesktopApiClient GetClient();
    }
}
