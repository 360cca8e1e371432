/*
 * Process-wide service collection: register services first, then call Build once; Provider stays
 * null until Build and does not see services registered later.
 */
using Microsoft.Extensions.DependencyInjection;

namespace CybeFen
{
    public static class AppServices
    {
        public static IServiceCollection ServiceCollection { get; } = new ServiceCollection();

        public static ServiceProvider Provider { get; private set; }

        public static void Build()
        {
            Provider = ServiceCollection.BuildServiceProvider();
        }
    }
}
