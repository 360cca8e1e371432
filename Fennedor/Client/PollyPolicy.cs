/*
 * Builds Polly retry policies for web calls, each in a sync and an async form. The authorisation
 * policies react only to a WebServiceException with status 401: they run the supplied
 * re-authentication delegate once, then repeat the call a single time. The default policies wait
 * with exponential backoff and retry only what DefaultRetryPolicyExceptionFilter accepts. That
 * filter accepts 502 service errors, HTTP request errors and task cancellations, and it logs every
 * exception it sees.
 */
using Polly;
using Polly.Retry;
using ServiceStack;
using ServiceStack.Logging;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Fennedor.Client
{
    public class PollyPolicy
    {
        private static ILog log = LogManager.GetLogger(typeof(PollyPolicy));

        public static RetryPolicy GetAuthorisationEnsuringPolicy(Func<bool> reAuthDelegate)
        {
            RetryPolicy reAuthenticatePolicy = Policy
                .Handle<WebServiceException>(r => r.StatusCode == 401)
                .Retry(1, (outcome, retryNumber, context) => 
                {
                    // The delegate's bool result is discarded, so the single retry happens
                    // whatever re-authentication returned.
                    reAuthDelegate.Invoke();
                });

            return reAuthenticatePolicy;
        }

        public static AsyncRetryPolicy GetAuthorisationEnsuringPolicyAsync(Func<Task<bool>> reAuthDelegate)
        {
            AsyncRetryPolicy reAuthenticatePolicy = Policy
                .Handle<WebServiceException>(r => r.StatusCode == 401)
                .RetryAsync(1, async (outcome, retryNumber, context) =>
                {
                    await reAuthDelegate.Invoke();
                });

            return reAuthenticatePolicy;
        }

        public static Policy GetDefaultRetryPolicy(int retryCounts)
        {
            var policy = Policy.Handle<Exception>(DefaultRetryPolicyExceptionFilter)
                .WaitAndRetry(retryCounts, retryAttempt => 
                {
                    // Polly numbers attempts from 1, so the delay doubles each time: with
                    // retryCounts 3 the waits are 2, 4 and 8 seconds before the exception is
                    // finally rethrown.
                    return TimeSpan.FromSeconds(Math.Pow(2, retryAttempt));
                });
            return policy;
        }

        public static AsyncPolicy GetDefaultRetryPolicyAsync(int retryCounts)
        {
            var policy = Policy.Handle<Exception>(DefaultRetryPolicyExceptionFilter)
                .WaitAndRetryAsync(retryCounts, retryAttempt =>
                {
                    return TimeSpan.FromSeconds(Math.Pow(2, retryAttempt));
                });
            return policy;
        }

        private static bool DefaultRetryPolicyExceptionFilter(Exception ex)
        {
            var retryOnStatusCode = new int[] { 502 };
            bool res = false;

            // Only the first inner exception of an AggregateException is examined, and any others
            // it holds are ignored.
            if (ex is AggregateException)
            {
                log.Error($"Use inner exception from: [{ex.GetType()}] {ex.Message}");
                ex = (ex as AggregateException).InnerException;
            }

            if (ex is WebServiceException)
            {
                var serviceException = ex as WebServiceException;
                log.Error($"Web Service Exception: [{serviceException.StatusCode}] {serviceException.Message}");
                // Only 502 counts as transient here; every other service status, 401 included, is
                // not retried by the default policy.
                res = retryOnStatusCode.Contains(serviceException.StatusCode);
            }
            else if (ex is HttpRequestException)
            {
                log.Error($"HTTP Request Exception: {ex.Message}");
                res = true;
            }
            else if (ex is TaskCanceledException)
            {
                // Cancellations are retried like HTTP request errors, but they are logged only at
                // debug level.
                log.Debug($"Task canceled Exception: {ex.Message}");
                res = true;
            }
            else
            {
                log.Error($"Unknown Exception: {ex.Message}");
            }
            return res;
        }
    }
}
