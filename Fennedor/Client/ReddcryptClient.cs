/*
 * Wraps a ServiceStack JSON HTTP client for a remote mail and key service, covering
 * authentication, account registration and creation, public-key lookup, key retrieval with
 * re-encryption, mailbox listing and mail transfer. Request methods other than the authentication
 * request and the mail upload go through Send or SendAsync. These run the call inside a Polly
 * retry policy wrapped around an authorisation policy that is handed ReAuthenticate or
 * ReAuthenticateAsync. Most public operations catch failures, pass them to HandleException to
 * update ConnectionStatus and LastErrorMessage, then rethrow. PerformAuthentication loops, raising
 * TwoFactorAuthenticationNeeded or AuthenticationRequired so handlers can supply a code or new
 * credentials, and stores credentials only once the service accepts them; ReAuthenticate replays
 * these and GetKeys passes them to key re-encryption. Network operations come in synchronous and
 * asynchronous pairs that mirror each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using MimeKit;
using Polly;
using Fennedor.Common;
using Solterix.Pgp;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.Text;

namespace Fennedor.Client {
    /// <summary>
    /// One instance holds one session: the lazily built HTTP client, the connection status and the
    /// credentials last accepted by the service. Instances share only the static logger and the
    /// static counter.
    /// </summary>
    public class ReddcryptClient
    {

        private static ILog log = LogManager.GetLogger(typeof(ReddcryptClient));
        /// <summary>
        /// Shared by all instances and incremented in the constructor, so each client gets its own
        /// number for log lines, e.g. the third client created logs as [3].
        /// </summary>
        private static long clientCounter = 0;

        private readonly long clientId;
        private readonly string _baseUrl;
        /// <summary>
        /// Stays null until GetServiceClient first runs; SetHttpClientOptions relies on that null
        /// to skip configuring a client that does not exist yet.
        /// </summary>
        private IJsonServiceClient _serviceClient;
        /// <summary>
        /// Counts re-authentication attempts since the last successful Authenticate, which resets
        /// it to 0. ReAuthenticate treats the value 1 as replaying the stored credentials and any
        /// higher value as asking the AuthenticationRequired handlers.
        /// </summary>
        private int reAuthenticationCount;


        /// <summary>
        /// Read on every Send call and handed to the retry policy builders, so a change applies
        /// from the next request onward.
        /// </summary>
        public int RetryCount { get; set; } = 10;

        /// <summary>
        /// Reading this property creates and configures the client if it does not exist yet.
        /// </summary>
        public IServiceClient JsonServiceClient => GetServiceClient();

        private TimeSpan _timeout = TimeSpan.FromSeconds(30);
        public TimeSpan Timeout
        {
            get => _timeout;
            set
            {
                // Assigning the current value does nothing. A new value rebuilds the HttpClient
                // when the service client already exists; otherwise it is stored and applied when
                // GetServiceClient first creates the client.
                if (_timeout != value)
                {
                    _timeout = value;
                    SetHttpClientOptions();
                }
            }
        }

        /// <summary>
        /// Derived from ConnectionStatus on each read rather than stored separately.
        /// </summary>
        public bool IsAuthenticated => ConnectionStatus == FennedorConnectionStatus.Authenticated;

        /// <summary>
        /// Set to Authenticated only by a successful Authenticate, to NotAuthenticated by Logout or
        /// by a 401 seen in HandleException, and to ConnectionError by HandleException for
        /// exceptions that are not service errors.
        /// </summary>
        public FennedorConnectionStatus ConnectionStatus { get; private set; }
        /// <summary>
        /// Cleared to an empty string on successful authentication; otherwise holds the message of
        /// the last exception HandleException saw.
        /// </summary>
        public string LastErrorMessage { get; private set; }
        public string Username { get; private set; }

        /// <summary>
        /// Written by PerformAuthentication only after the service accepts the credentials, with
        /// PasswordHash also set in SendAuthentication once the request returns. ReAuthenticate
        /// replays both values and GetKeys passes Password on to key re-encryption.
        /// </summary>
        private string Password { get; set; }
        private string PasswordHash { get; set; }

        /// <summary>
        /// Optional values sent as authentication metadata; GetAuthenticationMetaData leaves out
        /// the ones that are null or empty.
        /// </summary>
        public string ClientType { get; set; }
        public string ClientVersion { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }



        /// <summary>
        /// Does not contact the service; the HTTP client is built on the first request. The
        /// username is only a starting value until authentication stores the name the service
        /// accepted.
        /// </summary>
        public ReddcryptClient(string baseUrl, string username = null, string deviceId = null)
        {
            clientCounter++;
            clientId = clientCounter;
            _baseUrl = baseUrl;
            Username = username;
            DeviceId = deviceId;
        }



        /// <summary>
        /// The first caller builds the client for _baseUrl and applies timeout and user agent to
        /// it; later calls return the same instance.
        /// </summary>
        private IServiceClient GetServiceClient()
        {
            if (_serviceClient == null)
            {
                _serviceClient = new JsonHttpClient(_baseUrl);
                SetHttpClientOptions();
            }
            return _serviceClient;
        }

        private void SetHttpClientOptions()
        {
            // The cast yields null only while _serviceClient is still unset, because
            // GetServiceClient assigns a JsonHttpClient. In that case the options are applied
            // later, at creation.
            JsonHttpClient client = _serviceClient as JsonHttpClient;
            if (client == null) return;

            client.HttpClient = null; // reset the current instance of the httpclient to force re-creation.
            // HttpClient rejects Timeout changes once it has sent a request, so the fresh instance
            // obtained here is what lets a new Timeout take effect.
            HttpClient httpClient = client.GetHttpClient();

            httpClient.DefaultRequestHeaders.Add("user-agent", GetUserAgent());

            httpClient.Timeout = _timeout;
        }

        private static string GetUserAgent()
        {
            // Fixed product token followed by platform, OS description and architecture in one
            // pair of parentheses. For example, on 64-bit Linux the three parts are the Linux
            // platform name, the runtime's OS description string and X64.
            return $"Reddcrypt-http-client ({GetOSPlatform().ToString()}; {RuntimeInformation.OSDescription}; {RuntimeInformation.OSArchitecture})";
        }

        private static OSPlatform GetOSPlatform()
        {
            // Falls back to a custom platform name when none of the three checks match. Each later
            // match overrides the earlier value, so the last check that is true wins.
            OSPlatform osPlatform = OSPlatform.Create("Other Platform");

            osPlatform = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? OSPlatform.Windows : osPlatform;
            osPlatform = RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? OSPlatform.OSX : osPlatform;
            osPlatform = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? OSPlatform.Linux : osPlatform;

            return osPlatform;
        }



        /// <summary>
        /// The Send overloads only log and apply the policies and do not call HandleException, so
        /// callers that want status updates wrap these calls in their own try blocks.
        /// </summary>
        internal void Send(IReturnVoid request)
        {
            log.Debug($"Send request [{clientId}] {request.GetType()} {request.ToUrl()}");

            // Policy.Wrap places the retry policy outermost, so every retry attempt passes through
            // the authorisation policy, which receives ReAuthenticate as its callback. Both
            // policies are built anew on each call from the current RetryCount.
            Policy.Wrap(PollyPolicy.GetDefaultRetryPolicy(RetryCount), PollyPolicy.GetAuthorisationEnsuringPolicy(ReAuthenticate))
                .Execute(() =>
                {
                    GetServiceClient().Send(request);

                });
        }

        internal TResponse Send<TResponse>(IReturn<TResponse> request)
        {
            log.Debug($"Send request [{clientId}] {request.GetType()} {request.ToUrl()}");

            return Policy.Wrap(PollyPolicy.GetDefaultRetryPolicy(RetryCount), PollyPolicy.GetAuthorisationEnsuringPolicy(ReAuthenticate))
             .Execute(() =>
             {
                 return GetServiceClient().Send(request);
             });
        }

        internal async Task SendAsync(IReturnVoid request)
        {
            log.Debug($"Send request [{clientId}] {request.GetType()} {request.ToUrl()}");

            // Same structure as the synchronous overloads, using the async policy builders and
            // ReAuthenticateAsync.
            await Policy.WrapAsync(PollyPolicy.GetDefaultRetryPolicyAsync(RetryCount), PollyPolicy.GetAuthorisationEnsuringPolicyAsync(this.ReAuthenticateAsync))
                .ExecuteAsync(async () =>
                {
                    await GetServiceClient().SendAsync(request);

                });
        }

        internal async Task<TResponse> SendAsync<TResponse>(IReturn<TResponse> request)
        {
            log.Debug($"Send request [{clientId}] {request.GetType()} {request.ToUrl()}");

            return await Policy.WrapAsync(PollyPolicy.GetDefaultRetryPolicyAsync(RetryCount), PollyPolicy.GetAuthorisationEnsuringPolicyAsync(this.ReAuthenticateAsync))
                .ExecuteAsync(async () =>
                {
                    return await GetServiceClient().SendAsync(request);
                });
        }




        /// <summary>
        /// Unwraps every level of AggregateException first, so a fault coming from a Task-based
        /// call is judged by its innermost exception.
        /// </summary>
        internal void HandleException(Exception ex)
        {
            for (; ex is AggregateException; ex = ex.InnerException)
                ;

            // A service error records its message, but only a 401 also changes the status and
            // raises LoggedOut. Other status codes, such as 404 or 500, leave ConnectionStatus as
            // it was.
            if (ex is WebServiceException)
            {
                WebServiceException webFault = ex as WebServiceException;
                LastErrorMessage = webFault.Message;
                if (webFault.StatusCode == 401)
                {
                    ConnectionStatus = FennedorConnectionStatus.NotAuthenticated;
                    OnLoggedOut();
                }
            }
            else
            {
                // Any exception type other than a service error counts as a connection problem,
                // whatever its cause.
                LastErrorMessage = ex.Message;
                ConnectionStatus = FennedorConnectionStatus.ConnectionError;
            }
        }

        /// <summary>
        /// Builds the Meta dictionary for the Authenticate request, adding only values that are not
        /// null or empty. Example: with ClientType set, DeviceId null, authCode "123456" and
        /// isTrustedDevice true, the keys are ClientType, AuthCode and IsTrustedDevice="true". With
        /// isTrustedDevice false, that key is left out rather than sent as false.
        /// </summary>
        private Dictionary<string, string> GetAuthenticationMetaData(string authCode, bool isTrustedDevice)
        {
            Dictionary<string, string> metaData = new Dictionary<string, string>();

            if (!String.IsNullOrEmpty(ClientType))
                metaData.Add("ClientType", ClientType);

            if (!String.IsNullOrEmpty(ClientVersion))
                metaData.Add("ClientVersion", ClientVersion);

            if (!String.IsNullOrEmpty(DeviceId))
                metaData.Add("DeviceId", DeviceId);

            if (!String.IsNullOrEmpty(DeviceName))
                metaData.Add("DeviceName", DeviceName);

            if (!String.IsNullOrEmpty(authCode))
                metaData.Add("AuthCode", authCode);

            if(isTrustedDevice)
                metaData.Add("IsTrustedDevice", "true");

            return metaData;
        }

        /// <summary>
        /// Callback for the authorisation policy; the returned bool tells the policy whether a
        /// session was restored. Trace: the counter goes from 0 to 1 and the stored credentials are
        /// replayed. On success Authenticate resets the counter to 0; on failure it stays at 1, so
        /// the next call reaches 2 and asks the AuthenticationRequired handlers instead.
        /// </summary>
        private bool ReAuthenticate()
        {
            log.Debug($"ReAuthenticate [{clientId}] try #{reAuthenticationCount} ...");
            reAuthenticationCount++;
            if (reAuthenticationCount == 1)
            {
                // 1st try with last valid credentials
                log.Debug($"Try to re-authenticate " + Username + " with last valid credentials ...");

                try
                {
                    // Three string arguments bind to the overload that takes a ready hash, so the
                    // stored PasswordHash is sent without being recomputed. The call may itself
                    // raise handler events through the loop in PerformAuthentication.
                    Authenticate(Username, Password, PasswordHash);
                    log.Debug($"ReAuthenticate [{clientId}] success");
                    return true;
                }
                catch
                {
                    log.Error($"ReAuthenticate [{clientId}] failed");
                }

                return false;
            }
            else
            {
                // Restore failed with current password or session expired ... so require authentication again
                AuthenticationRequiredEventArgs e = new AuthenticationRequiredEventArgs
                {
                    Username = Username,
                    Password = ""
                };
                // Handlers are expected to fill in Password and may change Username. The args
                // start with an empty password, so having no handler, or an unanswered prompt,
                // ends with false.
                OnAuthenticationRequired(e);
                if (string.IsNullOrEmpty(e.Username) || string.IsNullOrEmpty(e.Password))
                {
                    return false;
                }

                log.Debug($"Try to re-authenticate " + e.Username + " ...");
                try
                {
                    // The five-argument overload has no default for authCode, so these arguments
                    // bind to the auth-code overload: null becomes authCode and the hash is
                    // computed from the new password. The trusted-device flag then goes into the
                    // metadata.
                    Authenticate(e.Username, e.Password, null, isTrustedDevice: true);
                    log.Debug($"ReAuthenticate [{clientId}] success");
                    return true;
                }
                catch
                {
                    log.Error($"ReAuthenticate [{clientId}] failed");
                }

                return false;
            }
        }

        /// <summary>
        /// Async twin of ReAuthenticate with the same counter logic. Here the counter is
        /// incremented before logging, so the log line shows the new value.
        /// </summary>
        private async Task<bool> ReAuthenticateAsync()
        {
            reAuthenticationCount++;
            log.Debug($"ReAuthenticateAsync [{clientId}] try #{reAuthenticationCount} ...");
            if (reAuthenticationCount == 1)
            {
                // 1st try with last valid credentials
                log.Debug("Try to re-authenticate " + Username + " with last valid credentials ...");

                try
                {
                    // Binds to the three-string hash overload, like the synchronous call.
                    await AuthenticateAsync(Username, Password, PasswordHash);
                    log.Debug($"ReAuthenticate [{clientId}] success");
                    return true;
                }
                catch
                {
                    log.Error($"ReAuthenticate [{clientId}] failed");
                }

                return false;
            }
            else
            {
                // Restore failed with current password or session expired ... so require authentication again
                AuthenticationRequiredEventArgs e = new AuthenticationRequiredEventArgs
                {
                    Username = Username,
                    Password = ""
                };
                OnAuthenticationRequired(e);
                if (string.IsNullOrEmpty(e.Username) || string.IsNullOrEmpty(e.Password))
                {
                    return false;
                }

                log.Debug($"Try to re-authenticate " + e.Username + " ...");
                try
                {
                    // Binds to the auth-code overload, which hashes e.Password with the async
                    // key-management call.
                    await AuthenticateAsync(e.Username, e.Password, null, isTrustedDevice: true);
                    log.Debug($"ReAuthenticate [{clientId}] success");
                    return true;
                }
                catch
                {
                    log.Error($"ReAuthenticate [{clientId}] failed");
                }

                return false;
            }
        }



        /// <summary>
        /// Computes the hash from username and password, then authenticates without an auth code
        /// and without the trusted-device flag.
        /// </summary>
        public void Authenticate(string username, string password)
        {
            string passwordHash = FennedorKeyManagement.GetPasswordHash(username, password);
            Authenticate(username, password, passwordHash, authCode: null, isTrustedDevice: false);
        }

        /// <summary>
        /// For callers that already hold the hash, as ReAuthenticate does when replaying stored
        /// values. A call with exactly three strings lands here rather than on the auth-code
        /// overload.
        /// </summary>
        public void Authenticate(string username, string password, string passwordHash)
        {
            Authenticate(username, password, passwordHash, authCode: null, isTrustedDevice: false);
        }

        /// <summary>
        /// Like the two-argument form, but forwards a two-factor code and the trusted-device flag;
        /// here the hash is always derived from the password.
        /// </summary>
        public void Authenticate(string username, string password, string authCode, bool isTrustedDevice = false)
        {
            string passwordHash = FennedorKeyManagement.GetPasswordHash(username, password);
            Authenticate(username, password, passwordHash, authCode, isTrustedDevice);
        }

        /// <summary>
        /// On success the counter, error message and status are updated before the event, so
        /// Authenticated handlers already see IsAuthenticated true. On failure HandleException
        /// updates the status and the exception reaches the caller.
        /// </summary>
        public void Authenticate(string username, string password, string passwordHash, string authCode, bool isTrustedDevice = false)
        {
            log.Debug($"Authenticate [{clientId}] ...");
            try
            {
                // Returns only once the service accepts a set of credentials, possibly after
                // handler rounds. The credentials it stores may therefore differ from the
                // arguments if a handler changed them.
                PerformAuthentication(username, password, passwordHash, authCode, isTrustedDevice);

                reAuthenticationCount = 0;

                LastErrorMessage = "";
                ConnectionStatus = FennedorConnectionStatus.Authenticated;
                // The event carries the stored values rather than the arguments, so handlers see
                // the credentials that finally succeeded.
                OnAuthenticated(new AuthenticatedEventArgs(Username, Password, PasswordHash));
            }
            catch (Exception ex)
            {
                HandleException(ex);
                // A bare throw keeps the original exception and its stack trace, after
                // HandleException has updated the status.
                throw;
            }
        }

        /// <summary>
        /// Async counterpart of the two-argument Authenticate; the hash comes from the async
        /// key-management call.
        /// </summary>
        public async Task AuthenticateAsync(string username, string password)
        {
            string passwordHash = await FennedorKeyManagement.GetPasswordHashAsync(username, password);
            await AuthenticateAsync(username, password, passwordHash);
        }

        public async Task AuthenticateAsync(string username, string password, string passwordHash)
        {
            await AuthenticateAsync(username, password, passwordHash, authCode: null, isTrustedDevice: false);
        }

        public async Task AuthenticateAsync(string username, string password, string authCode, bool isTrustedDevice = false)
        {
            string passwordHash = await FennedorKeyManagement.GetPasswordHashAsync(username, password);
            await AuthenticateAsync(username, password, passwordHash, authCode, isTrustedDevice);
        }

        /// <summary>
        /// Same order of steps as the synchronous five-argument overload: authenticate, reset the
        /// counter, clear the error, set the status, raise Authenticated.
        /// </summary>
        public async Task AuthenticateAsync(string username, string password, string passwordHash, string authCode, bool isTrustedDevice = false)
        {
            log.Debug($"AuthenticateAsync [{clientId}] ...");
            try
            {
                await PerformAuthenticationAsync(username, password, passwordHash, authCode, isTrustedDevice);

                reAuthenticationCount = 0;

                LastErrorMessage = "";
                ConnectionStatus = FennedorConnectionStatus.Authenticated;
                OnAuthenticated(new AuthenticatedEventArgs(Username, Password, PasswordHash));
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Keeps sending until the service accepts, or until a failure cannot be answered by a
        /// handler. Only a 401 service error can lead to another attempt; everything else is
        /// rethrown at once.
        /// </summary>
        private AuthenticateResponse PerformAuthentication(string username, string password, string passwordHash, string authCode, bool isTrustedDevice)
        {
            while (true)
            {
                try
                {
                    var response = SendAuthentication(username, passwordHash, authCode, isTrustedDevice);
                    // The values are stored only after SendAuthentication returns, so a rejected
                    // attempt never overwrites the last accepted credentials.
                    this.Username = username;
                    this.Password = password;
                    this.PasswordHash = passwordHash;
                    return response;
                }
                catch (Exception ex)
                {
                    // Only one level of AggregateException is unwrapped here, whereas
                    // HandleException unwraps all levels.
                    if (ex is AggregateException)
                        ex = (ex as AggregateException).InnerException;

                    if (ex is WebServiceException)
                    {
                        WebServiceException webFault = ex as WebServiceException;
                        if (webFault.StatusCode == 401)
                        {
                            // Either of these two error codes routes to the two-factor handler,
                            // whose code and trusted-device choice replace the previous ones for
                            // the next pass. Example: a first pass without a code gets
                            // TwoFactorAuthenticationRequired and the handler supplies a code. The
                            // loop resends, and a wrong code yields InvalidAuthCode, so the
                            // handler is asked again.
                            if (webFault.ErrorCode == "TwoFactorAuthenticationRequired" || webFault.ErrorCode == "InvalidAuthCode")
                            {
                                TwoFactorAuthenticationNeededEventArgs ea = new TwoFactorAuthenticationNeededEventArgs();
                                OnTwoFactorAuthenticationNeeded(ea);
                                authCode = ea.AuthCode;
                                isTrustedDevice = ea.SetAsTrustedDevice;
                                // An empty code or Cancel falls through to the rethrow and ends
                                // the loop.
                                if (!String.IsNullOrEmpty(ea.AuthCode) && !ea.Cancel)
                                {
                                    // try again with new code
                                    continue;
                                }
                            }
                            else
                            {
                                // Any other 401 asks for credentials. The args start with a null
                                // password so that an unanswered prompt can be recognised.
                                AuthenticationRequiredEventArgs e = new AuthenticationRequiredEventArgs
                                {
                                    Username = username,
                                    Password = null
                                };
                                OnAuthenticationRequired(e);
                                username = e.Username;
                                password = e.Password;
                                // The handler's username and password replace the local values,
                                // and the hash is recomputed before the retry check, so the next
                                // pass sends the new credentials.
                                passwordHash = FennedorKeyManagement.GetPasswordHash(username, password);
                                // A retry requires at least one subscriber, a non-empty password
                                // and no Cancel; otherwise the original 401 is rethrown.
                                if (this.AuthenticationRequired != null && !String.IsNullOrEmpty(e.Password) && !e.Cancel)
                                {
                                    // try again with new user password
                                    continue;
                                }
                            }
                        }
                    }
                    // A bare throw rethrows the exception that was caught, even when ex was
                    // reassigned to its inner exception above.
                    throw;
                }
            }
        }

        /// <summary>
        /// Async twin of PerformAuthentication. The credential branch checks the same three
        /// conditions, with Cancel tested in a nested if.
        /// </summary>
        private async Task<AuthenticateResponse> PerformAuthenticationAsync(string username, string password, string passwordHash, string authCode, bool isTrustedDevice)
        {
            while (true)
            {
                try
                {
                    var response = await SendAuthenticationAsync(username, passwordHash, authCode, isTrustedDevice);
                    this.Username = username;
                    this.Password = password;
                    this.PasswordHash = passwordHash;
                    return response;
                }
                catch (Exception ex)
                {
                    if (ex is AggregateException)
                        ex = (ex as AggregateException).InnerException;

                    if (ex is WebServiceException)
                    {
                        WebServiceException webFault = ex as WebServiceException;
                        if (webFault.StatusCode == 401)
                        {
                            if (webFault.ErrorCode == "TwoFactorAuthenticationRequired" || webFault.ErrorCode == "InvalidAuthCode")
                            {
                                TwoFactorAuthenticationNeededEventArgs ea = new TwoFactorAuthenticationNeededEventArgs();
                                OnTwoFactorAuthenticationNeeded(ea);
                                authCode = ea.AuthCode;
                                isTrustedDevice = ea.SetAsTrustedDevice;
                                if (!String.IsNullOrEmpty(ea.AuthCode) && !ea.Cancel)
                                {
                                    // try again with new code
                                    continue;
                                }
                            }
                            else
                            {
                                AuthenticationRequiredEventArgs e = new AuthenticationRequiredEventArgs
                                {
                                    Username = username,
                                    Password = null
                                };
                                OnAuthenticationRequired(e);
                                username = e.Username;
                                password = e.Password;
                                passwordHash = await FennedorKeyManagement.GetPasswordHashAsync(username, password);
                                if (this.AuthenticationRequired != null && !String.IsNullOrEmpty(e.Password))
                                {
                                    if (!e.Cancel)
                                    {
                                        // try again with new user password
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    throw;
                }
            }
        }


        /// <summary>
        /// Sends a credentials-provider request with the hash in the Password field, so the plain
        /// password is not part of this request. It calls the service client directly, outside the
        /// retry and authorisation policies, so a rejection surfaces as an exception for
        /// PerformAuthentication to handle. RememberMe false asks ServiceStack for a temporary
        /// session rather than a permanent one.
        /// </summary>
        private AuthenticateResponse SendAuthentication(string username, string passwordHash, string authCode, bool isTrustedDevice)
        {
            log.Debug($"SendAuthentication [{clientId}] for '{username}' ...");

            var request = new Authenticate
            {
                provider = "credentials",
                UserName = username,
                Password = passwordHash,
                RememberMe = false,
                Meta = GetAuthenticationMetaData(authCode, isTrustedDevice)
            };

            var response = GetServiceClient().Send(request);

            // Recorded only after Send returns; PerformAuthentication then writes the same value
            // again together with username and password.
            this.PasswordHash = passwordHash;

            return response;
        }

        /// <summary>
        /// Async twin of SendAuthentication, with the same request fields and the same direct call
        /// that bypasses the policies.
        /// </summary>
        private async Task<AuthenticateResponse> SendAuthenticationAsync(string username, string passwordHash, string authCode, bool isTrustedDevice)
        {
            log.Debug($"SendAuthenticationAsync [{clientId}] for '{username}' ...");

            var request = new Authenticate
            {
                provider = "credentials",
                UserName = username,
                Password = passwordHash,
                RememberMe = false,
                Meta = GetAuthenticationMetaData(authCode, isTrustedDevice)
            };

            var response = await GetServiceClient().SendAsync(request);

            this.PasswordHash = passwordHash;

            return response;
        }


        /// <summary>
        /// Changes local state only, and no request is sent to the service. Username is cleared,
        /// while the private password and hash fields are left as they were.
        /// </summary>
        public void Logout()
        {
            ConnectionStatus = FennedorConnectionStatus.NotAuthenticated;
            Username = null;
            OnLoggedOut();
        }


        /// <summary>
        /// Downloads the user's keys, lets UserKeyHelper re-encrypt them with the organisation's
        /// master key when one exists, and uploads them if that reported a change. Order:
        /// GetKeysRequest, then GetSessionStatus, then GetCurrentMasterPublicKey for organisation
        /// members, then UpdateUserKey. Returns the Keys object as ReEncryptUserKey left it.
        /// </summary>
        public Keys GetKeys()
        {
            // Starts false and is ORed with the single ReEncryptUserKey result from whichever
            // branch runs, so it ends up equal to that result.
            bool userkeyUpdated = false;

            try
            {
                log.Debug($"GetUserKey [{clientId}] for '{Username}' ...");

                GetKeysResponse responseGetKeys = this.Send(new GetKeysRequest());
                Keys userKey = responseGetKeys.Keys;

                // Logging only; whether a password key exists does not change the path taken.
                if (userKey.PasswordKey != null && !string.IsNullOrEmpty(userKey.PasswordKey.EncryptedPasswordKey))
                {
                    log.Debug($" - UserKey [{clientId}] is encrypted with password key.");
                }
                else
                {
                    log.Debug($" - UserKey [{clientId}] is *NOT* encrypted with password key.");
                }

                // check if user is member of organization:
                GetSessionStatusResponse responseSessionStatus = GetSessionStatus();
                // A null or empty OrganizationId means no organisation, so re-encryption runs
                // without a master key.
                if (!String.IsNullOrEmpty(responseSessionStatus.OrganizationId))
                {
                    log.Debug($" - User [{clientId}] is member of organization: {responseSessionStatus.OrganizationId}.");

                    GetCurrentMasterPublicKeyResponse response = null;
                    // An error answered by the service is treated as the organisation having no
                    // master key. GetCurrentMasterPublicKey still runs HandleException, so
                    // ConnectionStatus and LastErrorMessage may change here.
                    try
                    {
                        response = GetCurrentMasterPublicKey(responseSessionStatus.OrganizationId);
                    }
                    catch (WebServiceException)
                    {
                    }

                    // The master key is used only when the fingerprint and the key are both
                    // present. A null response, as after a swallowed error, counts as no master
                    // key.
                    if (response?.Fingerprint != null && response?.Key != null)
                    {
                        log.Debug(" - Organization is using a master key: " + response?.Fingerprint);
                        // Passes the password stored by the last successful authentication;
                        // this.Password stays null until one has succeeded.
                        userkeyUpdated |= UserKeyHelper.ReEncryptUserKey(Username, this.Password, userKey, response);
                    }
                    else
                    {
                        log.Debug(" - Organization is *NOT* using a master key.");
                        userkeyUpdated |= UserKeyHelper.ReEncryptUserKey(Username, this.Password, userKey, null);
                    }
                }
                else
                {
                    log.Debug($" - User [{clientId}] is *NOT* member of organization: {responseSessionStatus.OrganizationId}.");
                    userkeyUpdated |= UserKeyHelper.ReEncryptUserKey(Username, this.Password, userKey, null);
                }

                // Upload failures are swallowed, so the caller still gets the keys. UpdateUserKey
                // has already run HandleException by then, which may change ConnectionStatus.
                try
                {
                    if (userkeyUpdated == true)
                    {
                        this.UpdateUserKey(userKey);
                    }
                }
                catch
                {
                }

                return userKey;
            }
            catch (Exception ex)
            {
                // A failure in the key fetch or in the session status request updates the status
                // here and is rethrown.
                HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Async twin of GetKeys, with the same steps and the same swallowing of master-key and
        /// upload errors.
        /// </summary>
        public async Task<Keys> GetKeysAsync()
        {
            bool userkeyUpdated = false;

            try
            {
                log.Debug($"GetUserKeyAsync [{clientId}] for '{Username}' ...");

                GetKeysResponse responseGetKeys = await this.SendAsync(new GetKeysRequest());
                Keys userKey = responseGetKeys.Keys;

                if (userKey.PasswordKey != null && !string.IsNullOrEmpty(userKey.PasswordKey.EncryptedPasswordKey))
                {
                    log.Debug($" - UserKey [{clientId}] is encrypted with password key.");
                }
                else
                {
                    log.Debug($" - UserKey [{clientId}] is *NOT* encrypted with password key.");
                }

                // check if user is member of organization:
                GetSessionStatusResponse responseSessionStatus = await GetSessionStatusAsync();
                if (!String.IsNullOrEmpty(responseSessionStatus.OrganizationId))
                {
                    log.Debug($" - User [{clientId}] is member of organization: {responseSessionStatus.OrganizationId}.");

                    GetCurrentMasterPublicKeyResponse response = null;
                    try
                    {
                        response = await GetCurrentMasterPublicKeyAsync(responseSessionStatus.OrganizationId);
                    }
                    catch (WebServiceException)
                    {
                    }

                    if (response?.Fingerprint != null && response?.Key != null)
                    {
                        log.Debug(" - Organization is using a master key: " + response?.Fingerprint);
                        userkeyUpdated |= UserKeyHelper.ReEncryptUserKey(Username, this.Password, userKey, response);
                    }
                    else
                    {
                        log.Debug(" - Organization is *NOT* using a master key.");
                        userkeyUpdated |= UserKeyHelper.ReEncryptUserKey(Username, this.Password, userKey, null);
                    }
                }
                else
                {
                    log.Debug($" - User [{clientId}] is *NOT* member of organization: {responseSessionStatus.OrganizationId}.");
                    userkeyUpdated |= UserKeyHelper.ReEncryptUserKey(Username, this.Password, userKey, null);
                }

                try
                {
                    if (userkeyUpdated == true)
                    {
                        await this.UpdateUserKeyAsync(userKey);
                    }
                }
                catch
                {
                }

                return userKey;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Sends only the secret key, public key and password key from userKey; any other members
        /// of Keys are not part of the request.
        /// </summary>
        public void UpdateUserKey(Keys userKey)
        {
            try
            {
                this.Send(new UpdateUserKeyRequest
                {
                    PgpSecretKey = userKey.PgpSecretKey,
                    PgpPublicKey = userKey.PgpPublicKey,
                    PasswordKey = userKey.PasswordKey
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        public async Task UpdateUserKeyAsync(Keys userKey)
        {
            try
            {
                await this.SendAsync(new UpdateUserKeyRequest
                {
                    PgpSecretKey = userKey.PgpSecretKey,
                    PgpPublicKey = userKey.PgpPublicKey,
                    PasswordKey = userKey.PasswordKey
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }


        /// <summary>
        /// Besides public callers, GetKeys uses this to read the OrganizationId.
        /// </summary>
        public GetSessionStatusResponse GetSessionStatus()
        {
            try
            {
                return this.Send(new GetSessionStatusRequest());
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        public async Task<GetSessionStatusResponse> GetSessionStatusAsync()
        {
            try
            {
                return await this.SendAsync(new GetSessionStatusRequest());
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }


        /// <summary>
        /// No HandleException here, so failures reach the caller without touching ConnectionStatus
        /// or LastErrorMessage.
        /// </summary>
        public RegisterAddressResponse RegisterAccount(string address)
        {
            var response = this.Send(new RegisterAddressRequest { Address = address });
            return response;
        }

        /// <summary>
        /// Like RegisterAccount, failures skip HandleException and leave the status unchanged.
        /// </summary>
        public async Task<RegisterAddressResponse> RegisterAccountAsync(string address)
        {
            var response = await this.SendAsync(new RegisterAddressRequest { Address = address });
            return response;
        }


        /// <summary>
        /// No HandleException here either; the response is returned exactly as the service sent it.
        /// </summary>
        public ValidateRegistrationVerifierResponse ValidateRegistrationVerifier(string registrationVerifier)
        {
            var response = this.Send(new ValidateRegistrationVerifierRequest { RegistrationVerifier = registrationVerifier });
            return response;
        }

        public async Task<ValidateRegistrationVerifierResponse> ValidateRegistrationVerifierAsync(string registrationVerifier)
        {
            var response = await this.SendAsync(new ValidateRegistrationVerifierRequest { RegistrationVerifier = registrationVerifier });
            return response;
        }


        /// <summary>
        /// Generates a new RSA key ring for the account. Only the password hash and the two saved
        /// key rings are sent; the plain password is not. Failures are not passed to
        /// HandleException, so ConnectionStatus stays unchanged.
        /// </summary>
        public void CreateAccount(string username, string password, string registrationVerifier)
        {
            PgpKeyGenerator keyGenerator = new PgpKeyGenerator();
            keyGenerator.GenerateKeyRingWithRsaKeys(username, password);

            var passwordHash = FennedorKeyManagement.GetPasswordHash(username, password);
            // Both key rings are serialised to strings for the request. The hash is computed
            // separately from the same username and password.
            var secretKey = PgpUtils.SaveSecretKeyToString(keyGenerator.SecretKeyRing);
            var publicKey = PgpUtils.SavePublicKeyToString(keyGenerator.PublicKeyRing);

            this.Send(new CreateAccountRequest
            {
                Address = username,
                RegistrationVerifier = registrationVerifier,
                PasswordHash = passwordHash,
                Keys = new Keys
                {
                    PgpSecretKey = secretKey,
                    PgpPublicKey = publicKey,

                }
            });
        }

        public async Task CreateAccountAsync(string username, string password, string registrationVerifier)
        {
            PgpKeyGenerator keyGenerator = new PgpKeyGenerator();
            // Key generation runs on the thread pool, so the awaiting caller is not blocked during
            // the RSA work. Hashing and serialising then run after the await.
            await Task.Run(() => keyGenerator.GenerateKeyRingWithRsaKeys(username, password));

            var passwordHash = FennedorKeyManagement.GetPasswordHash(username, password);
            var secretKey = PgpUtils.SaveSecretKeyToString(keyGenerator.SecretKeyRing);
            var publicKey = PgpUtils.SavePublicKeyToString(keyGenerator.PublicKeyRing);

            await this.SendAsync(new CreateAccountRequest
            {
                Address = username,
                RegistrationVerifier = registrationVerifier,
                PasswordHash = passwordHash,
                Keys = new Keys
                {
                    PgpSecretKey = secretKey,
                    PgpPublicKey = publicKey,

                }
            });
        }

        /// <summary>
        /// Returns only the Key string of the response; a failure updates the status and is
        /// rethrown.
        /// </summary>
        public string LookupPublicKeyByKeyId(string keyId)
        {
            try
            {
                var response = this.Send(new GetPublicKeyByIdRequest { KeyId = keyId });
                return response.Key;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        public async Task<string> LookupPublicKeyByKeyIdAsync(string keyId)
        {
            try
            {
                var response = await this.SendAsync(new GetPublicKeyByIdRequest { KeyId = keyId });
                return response.Key;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Looks a key up by address instead of key id, with the same error handling as
        /// LookupPublicKeyByKeyId.
        /// </summary>
        public string LookupPublicKeyByUserId(string address)
        {
            try
            {
                var response = this.Send(new GetPublicKeyByAddressRequest { Address = address });
                return response.Key;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        public async Task<string> LookupPublicKeyByUserIdAsync(string address)
        {
            try
            {
                var response = await this.SendAsync(new GetPublicKeyByAddressRequest { Address = address });
                return response.Key;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }


        /// <summary>
        /// The request's response type is the byte array itself, so nothing is unwrapped before
        /// returning.
        /// </summary>
        public byte[] GetMail(string id)
        {
            try
            {
                var response = this.Send(new GetMailRequest {Id = id});
                return response;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        public async Task<byte[]> GetMailAsync(string id)
        {
            try
            {
                var response = await this.SendAsync(new GetMailRequest {Id = id});
                return response;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }


        public void DeleteMail(string id)
        {
            try
            {
                this.Send(new DeleteMailRequest {Id = id});
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Async counterpart of DeleteMail; it sends the same DeleteMailRequest.
        /// </summary>
        public async Task DeleteDataAsync(string id)
        {
            try
            {
                await this.SendAsync(new DeleteMailRequest { Id = id });
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }


        /// <summary>
        /// Uploads a mail as a multipart request: recipients and subject go as JSON in MetaData,
        /// and the stream goes as one file with a fixed content type and name. It calls the service
        /// client directly, so the retry and re-authentication policies of Send do not apply and a
        /// 401 goes straight to HandleException.
        /// </summary>
        public SendMailResponse SendMail(List<string> recipients, string subject, Stream stream)
        {
            var metaData = new MailMetaData
            {
                Recipients = recipients,
                Subject    = subject
            };
            var request = new SendMailRequest
            {
                MetaData = metaData.ToJson()
            };
            var file = new UploadFile(stream)
            {
                ContentType = "application/securemail",
                FileName    = "reddcrypt.securemail"
            };

            try
            {
                var response = GetServiceClient().PostFilesWithRequest<SendMailResponse>(request, new[] { file });
                return response;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        public async Task<SendMailResponse> SendMailAsync(List<string> recipients, string subject, Stream stream)
        {
            var metaData = new MailMetaData
            {
                Recipients = recipients,
                Subject = subject
            };
            var request = new SendMailRequest
            {
                MetaData = metaData.ToJson()
            };
            var file = new UploadFile(stream)
            {
                ContentType = "application/securemail",
                FileName = "reddcrypt.securemail"
            };

            try
            {
                // The cast holds because GetServiceClient only creates a JsonHttpClient; the async
                // file upload is called on that concrete type.
                var response = await (GetServiceClient() as JsonHttpClient).PostFilesWithRequestAsync<SendMailResponse>(request, new[] { file });
                return response;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }


        /// <summary>
        /// Returns the Rows list of the response; GetOutbox does the same for the outbox request.
        /// </summary>
        public List<MailboxItem> GetInbox()
        {
            try
            {
                var response = this.Send(new GetInboxRequest());
                return response.Rows;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        public async Task<List<MailboxItem>> GetInboxAsync()
        {
            try
            {
                var response = await this.SendAsync(new GetInboxRequest());
                return response.Rows;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }


        public List<MailboxItem> GetOutbox()
        {
            try
            {
                var response = this.Send(new GetOutboxRequest());
                return response.Rows;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        public async Task<List<MailboxItem>> GetOutboxAsync()
        {
            try
            {
                var response = await this.SendAsync(new GetOutboxRequest());
                return response.Rows;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }






        /// <summary>
        /// Passes the channel, product code and version to the update-check request and returns the
        /// whole response.
        /// </summary>
        public Common.UpdateCheckResponse UpdateCheck(string updateChannel, string productCode, string productVersion)
        {
            try
            {
                var response = this.Send(new Common.UpdateCheckRequest
                {
                    UpdateChannel  = updateChannel,
                    ProductCode    = productCode,
                    ProductVersion = productVersion
                });
                return response;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        public async Task<Common.UpdateCheckResponse> UpdateCheckAsync(string updateChannel, string productCode, string productVersion)
        {
            try
            {
                var response = await this.SendAsync(new Common.UpdateCheckRequest
                {
                    UpdateChannel = updateChannel,
                    ProductCode = productCode,
                    ProductVersion = productVersion
                });
                return response;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }


        /// <summary>
        /// GetKeys calls this and ignores its service errors, but HandleException still runs here
        /// first.
        /// </summary>
        public GetCurrentMasterPublicKeyResponse GetCurrentMasterPublicKey(string organizationId)
        {
            try
            {
                var response = this.Send(new GetCurrentMasterPublicKeyRequest
                {
                    OrganizationId = organizationId
                });

                return response;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        public async Task<GetCurrentMasterPublicKeyResponse> GetCurrentMasterPublicKeyAsync(string organizationId)
        {
            try
            {
                var response = await this.SendAsync(new GetCurrentMasterPublicKeyRequest
                {
                    OrganizationId = organizationId
                });

                return response;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }


        /// <summary>
        /// Raised from ReAuthenticate and PerformAuthentication. Handlers answer by setting
        /// Username and Password on the args, plus Cancel, which only PerformAuthentication reads
        /// after the event returns.
        /// </summary>
        public event EventHandler<AuthenticationRequiredEventArgs> AuthenticationRequired;
        private void OnAuthenticationRequired(AuthenticationRequiredEventArgs ea)
        {
            // Invoked synchronously on the thread running the authentication code, even on the
            // async paths, so a handler that blocks holds up authentication until it returns.
            AuthenticationRequired?.Invoke(this, ea);
        }

        /// <summary>
        /// Handlers answer by setting AuthCode, SetAsTrustedDevice and Cancel, which
        /// PerformAuthentication reads once the event returns.
        /// </summary>
        public event EventHandler<TwoFactorAuthenticationNeededEventArgs> TwoFactorAuthenticationNeeded;
        private void OnTwoFactorAuthenticationNeeded(TwoFactorAuthenticationNeededEventArgs ea)
        {
            TwoFactorAuthenticationNeeded?.Invoke(this, ea);
        }

        /// <summary>
        /// Raised after ConnectionStatus is set to Authenticated, with the stored username,
        /// password and hash.
        /// </summary>
        public event EventHandler<AuthenticatedEventArgs> Authenticated;
        private void OnAuthenticated(AuthenticatedEventArgs ea)
        {
            Authenticated?.Invoke(this, ea);
        }

        public event EventHandler LoggedOut;
        /// <summary>
        /// Raised both by Logout and by any 401 that HandleException sees, so handlers may run
        /// without an explicit logout.
        /// </summary>
        private void OnLoggedOut()
        {
            log.Debug($"> LoggedOut [{clientId}]");
            LoggedOut?.Invoke(this, EventArgs.Empty);
        }
    }
}
