/*
 * Builds DraroTec requests from either a RoyalConnection or values set directly on the helper,
 * sends each one through its own BradeVanService, and forwards that service's events to the
 * helper's own events. Endpoint settings are read on every access: with a connection they come
 * from its management endpoint in the store, and without one from the Request* backing fields.
 * Execute builds the message, resolves tokens, subscribes the forwarding handlers and can raise an
 * open-call counter, which callers lower again through TrackServerResponse. When a response
 * reports a connection error and the semicolon-separated server list has another entry, the
 * retrieval handler detaches from the old service, raises FailoverTriggered and re-executes
 * against the next URL. Otherwise it raises ResponseRetrieved and disposes the service, and static
 * helpers turn such responses into display and log text.
 */
using RoyalDocumentLibrary;
using RoyalDocumentLibrary.Utils;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// Helps a user of the Royal Platform to obtain extended information on the results of direct and proxies Royal Service calls.
    /// Also, provides helper methods to call into other services which require the management endpoint to be updated after each call.
    /// </summary>
    public partial class ManagementConnectionHelper : IDisposable
    {
        /// <summary>
        /// Used by Execute to resolve tokens in the request user name (against the Connection) and
        /// in the server URLs (against the ManagementEndpoint).
        /// </summary>
        private readonly IReplacementTokenResolver settingResolver;
        /// <summary>
        /// Optional; when present, Request_OnRequestRetrieved hands environment keys from
        /// qualifying responses to it.
        /// </summary>
        private readonly UpdateHandling.UpdateManager driverUpdateManager;
        /// <summary>
        /// Raised in Execute only when countOpenCall is true and lowered by TrackServerResponse,
        /// both under mgmtObjectLock; GetOpenCalls and AreServerCallsRunning read it without the
        /// lock.
        /// </summary>
        private int CountOpenServerCalls = 0;
        /// <summary>
        /// Backing value that is only returned when there is no Connection; the public getters read
        /// the connection's endpoint instead when one exists.
        /// </summary>
        private RoyalManagementEndpoint RequestManagementEndpoint;
        private int RequestEndpointPort;
        private BradeVanServiceHostingProtocol RequestEndpointProtocol;
        private string RequestEndpointUsername;
        private string RequestEndpointPassword;
        private string RequestDestinationHost;
        /// <summary>
        /// Guards the increment and decrement of CountOpenServerCalls so concurrent Execute and
        /// TrackServerResponse calls do not lose updates.
        /// </summary>
        private readonly object mgmtObjectLock = new object();
        /// <summary>
        /// Empty means unset, so RequestUserName falls back to StaticRequestUserName.
        /// </summary>
        private string requestUserName = string.Empty;

        /// <summary>
        /// GUID for the Module executing this helper.
        /// </summary>
        public string ModuleID { get; private set; }

        /// <summary>
        /// Connection from which the requests of this helper originate.
        /// </summary>
        public RoyalConnection Connection { get; private set; }

        /// <summary>
        /// Credentials for the endpoint which are used while processing this requests.
        /// </summary>
        public CredentialInfo DestinationCredentials { get; private set; }

        /// <summary>
        /// Returns an empty string when no credentials were given, which CreateRequestMessage
        /// treats as "do not send a destination user name" for non-proxy requests.
        /// </summary>
        private string DestinationUsername
        {
            get
            {
                if (this.DestinationCredentials != null)
                {
                    return this.DestinationCredentials.Username;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Same rule as DestinationUsername: empty when no credentials exist, and only non-empty
        /// values are token-replaced for non-proxy requests.
        /// </summary>
        private string DestinationPassword
        {
            get
            {
                if (this.DestinationCredentials != null)
                {
                    return this.DestinationCredentials.Password;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Each read builds a new service from the current HostingConfig; Execute reads it once per
        /// call, so every request has its own service, and the retrieval handler later disposes it.
        /// </summary>
        private BradeVanService MGService
        {
            get
            {
                return new BradeVanService(this.HostingConfig, string.Empty);
            }
        }

        /// <summary>
        /// Three cases: a connection with a management endpoint ID gives a self-hosted config using
        /// that endpoint's protocol and ID; a connection without one gives a local config; without
        /// a connection the helper's own endpoint or server URL decides between self-hosted and
        /// local.
        /// </summary>
        private DraroTecHostingConfig HostingConfig
        {
            get
            {
                if (this.Connection != null)
                {
                    var endpID = this.Connection.ManagementEndpointID;
                    if (endpID != Guid.Empty)
                    {
                        // The cast yields null both when the ID is not in the global store and
                        // when it resolves to another object type, and either case throws below.
                        var endpoint = this.Connection.Store.GetObjectByID(endpID, ObjectScopes.Global) as RoyalManagementEndpoint;
                        if (endpoint == null)
                        {
                            throw new Exception("Error: The management endpoint of the connection could not be resolved.");
                        }

                        var selfHostedConfig = new DraroTecHostingConfig();
                        selfHostedConfig.HostingMode = BradeVanServiceHostingMode.SelfHosted;
                        selfHostedConfig.HostingProtocol = (BradeVanServiceHostingProtocol)endpoint.Protocol;
                        selfHostedConfig.EndpointID = endpID.ToString();
                        return selfHostedConfig;
                    }

                    var localConfig = new DraroTecHostingConfig();
                    localConfig.HostingMode = BradeVanServiceHostingMode.Local;
                    return localConfig;
                }

                // Without a connection, a set ManagementEndpoint or any non-empty ServerActualUrl
                // is enough to select self-hosting, even if no endpoint ID was given.
                if (this.ManagementEndpoint != null || !string.IsNullOrEmpty(this.ServerActualUrl))
                {
                    var config = new DraroTecHostingConfig();
                    config.HostingMode = BradeVanServiceHostingMode.SelfHosted;
                    config.HostingProtocol = this.EndpointProtocol;
                    // An unset endpoint ID is passed as an empty string rather than the all-zero
                    // GUID text.
                    config.EndpointID = this.EndpointID == Guid.Empty ? string.Empty : this.EndpointID.ToString();
                    return config;
                }

                var defaultConfig = new DraroTecHostingConfig();
                defaultConfig.HostingMode = BradeVanServiceHostingMode.Local;
                return defaultConfig;
            }
        }

        /// <summary>
        /// Builds a fresh request on every read so calls never share mutable state; MethodUrl and
        /// ServerUrls both receive the full URL list here, and CreateRequestMessage narrows
        /// MethodUrl to a single entry.
        /// </summary>
        private DraroTecRequest RequestTemplate
        {
            get
            {
                var request = new DraroTecRequest();
                request.MethodUrl = this.ServerActualUrl;
                request.ServerUrls = this.ServerActualUrl;
                request.DestinationHost = this.DestinationHost;
                request.EndpointHost = this.EndpointHost;
                request.RequestUserName = this.RequestUserName;
                request.EndpointUsername = this.EndpointUsername;
                // Stamps the request with this assembly's contract version, the value
                // IsOlderContractVersion compares responses against.
                request.ContractVersion = DraroTecRequest.AssemblyContractVersion;
                request.RequestModuleID = this.ModuleID;
                request.EndpointPassword = this.EndpointPassword;
                request.RequestMethodName = string.Empty;
                request.RequestMethodParameters = new SerializableDictionary<string, string>();
                // Timeout and begin time are zeroed here and overwritten by CreateRequestMessage
                // with the caller's values.
                request.RequestExecutionTimeout = 0L;
                request.RequestExecutionBeginTime = 0L;
                return request;
            }
        }

        /// <summary>
        /// The management endpoint for this hosting context.
        /// </summary>
        public RoyalManagementEndpoint ManagementEndpoint
        {
            // With a connection, the endpoint is looked up in the store on every read and the
            // setter's value is ignored; the setter only takes effect for helpers without a
            // connection.
            get
            {
                if (this.Connection == null)
                {
                    return this.RequestManagementEndpoint;
                }

                var endpID = this.Connection.TemporaryGet(() => this.Connection.ManagementEndpointID);
                // A connection without an endpoint ID yields null, which makes the Endpoint*
                // getters fall back to their Request* fields.
                if (endpID == Guid.Empty)
                {
                    return null;
                }

                return this.Connection.Store.GetObjectByID(endpID, ObjectScopes.Global) as RoyalManagementEndpoint;
            }
            set
            {
                this.RequestManagementEndpoint = value;
            }
        }

        /// <summary>
        /// Returned by EndpointID only while ManagementEndpoint is null.
        /// </summary>
        private Guid RequestEndpointID = Guid.Empty;
        /// <summary>
        /// Guild of the endpoint which handles this request.
        /// </summary>
        public Guid EndpointID
        {
            get
            {
                // Reads ManagementEndpoint twice, so with a connection this does two store
                // lookups.
                return this.ManagementEndpoint == null ? this.RequestEndpointID : this.ManagementEndpoint.Key;
            }

            set
            {
                this.RequestEndpointID = value;
            }
        }

        private string RequestEndpointHost = string.Empty;
        /// <summary>
        /// IP address or MNS name of the endpoint which handles this request.
        /// </summary>
        public string EndpointHost
        {
            get
            {
                return this.ManagementEndpoint == null ? this.RequestEndpointHost : this.ManagementEndpoint.HostAddress;
            }

            set
            {
                this.RequestEndpointHost = value;
            }
        }

        /// <summary>
        /// The port for which the server handles this request on.
        /// </summary>
        public int EndpointPort
        {
            get
            {
                // Reads ManagementEndpoint once into a local, so only one store lookup is made.
                var mep = this.ManagementEndpoint;
                return mep == null ? this.RequestEndpointPort : mep.Port;
            }

            set
            {
                this.RequestEndpointPort = value;
            }
        }

        /// <summary>
        /// The hosting protocol with which the service could be hosted.
        /// </summary>
        public BradeVanServiceHostingProtocol EndpointProtocol
        {
            get
            {
                return this.ManagementEndpoint == null ? this.RequestEndpointProtocol : (BradeVanServiceHostingProtocol)this.ManagementEndpoint.Protocol;
            }

            set
            {
                this.RequestEndpointProtocol = value;
            }
        }

        /// <summary>
        /// The user name for the management endpoint.
        /// </summary>
        public string EndpointUsername
        {
            get
            {
                return this.ManagementEndpoint == null ? this.RequestEndpointUsername : this.ManagementEndpoint.Username;
            }

            set
            {
                this.RequestEndpointUsername = value;
            }
        }

        /// <summary>
        /// The password for the management endpoint.
        /// </summary>
        public string EndpointPassword
        {
            get
            {
                return this.ManagementEndpoint == null ? this.RequestEndpointPassword : this.ManagementEndpoint.Password;
            }

            set
            {
                this.RequestEndpointPassword = value;
            }
        }

        /// <summary>
        /// IP address or MNS name of the endpoint to which this request should be made to.
        /// </summary>
        public string DestinationHost
        {
            get
            {
                // With a connection, the destination comes from the connection and the value set
                // here is not used.
                return this.Connection == null ? this.RequestDestinationHost : this.Connection.TemporaryGet(() => this.Connection.DestinationHost);
            }

            set
            {
                this.RequestDestinationHost = value;
            }
        }

        /// <summary>
        /// The user name logged in for this request. Falls back to the StaticRequestUserName property.
        /// </summary>
        public string RequestUserName
        {
            // Resolution order is instance value, then StaticRequestUserName, then empty string,
            // so callers never receive null.
            get
            {
                var currentUser = this.requestUserName;
                if (string.IsNullOrEmpty(currentUser))
                {
                    currentUser = ManagementConnectionHelper.StaticRequestUserName;
                }

                // Needed because the static fallback may itself be null.
                if (string.IsNullOrEmpty(currentUser))
                {
                    currentUser = string.Empty;
                }

                return currentUser;
            }
            set
            {
                this.requestUserName = value;
            }
        }

        /// <summary>
        /// Overloads the request user name, may be used by applications/modules do not want to export it on the instance itself.
        /// </summary>
        public static string StaticRequestUserName
        {
            // Shared by all helper instances in the process and consulted only when the instance
            // user name is empty.
            get;
            set;
        }

        /// <summary>
        /// Information about the identity of the user. This is used if the user is determined outside the current Royal Hosting Provider.
        /// </summary>
        public static IRoyalSecurityInterface SecurityInterface { get; set; }

        /// <summary>
        /// Invoked when the request is created.
        /// </summary>
        public event EventHandler<DraroTecEventArgs> RequestSent;

        /// <summary>
        /// Raised when the request is repeated against the next server url after a connection error.
        /// </summary>
        public event EventHandler<DraroTecEventArgs> FailoverTriggered;

        /// <summary>
        /// Invoked when the request is retrieved.
        /// </summary>
        public event EventHandler<DraroTecEventArgs> ResponseRetrieved;

        /// <summary>
        /// Invoked for a local request.
        /// </summary>
        public event EventHandler<DraroTecEventArgs> ExecuteLocally;

        /// <summary>
        /// Convenience constructor for helpers without a connection; it passes null so all endpoint
        /// values come from the helper's own settable properties.
        /// </summary>
        public ManagementConnectionHelper(string driverModule, CredentialInfo destCred, IReplacementTokenResolver settingResolver, UpdateHandling.UpdateManager driverUpdateManager = null, string pserverActualUrl = "")
            : this(driverModule, null, destCred, settingResolver, driverUpdateManager, pserverActualUrl)
        { }

        /// <summary>
        /// pserverActualUrl may hold several server URLs separated by ';', which are tried in order
        /// on connection errors.
        /// </summary>
        public ManagementConnectionHelper(string driverModule, RoyalConnection requestOrigin, CredentialInfo destCred, IReplacementTokenResolver settingResolver, UpdateHandling.UpdateManager driverUpdateManager = null, string pserverActualUrl = "")
        {
            this.Connection = requestOrigin;
            this.DestinationCredentials = destCred;
            this.ModuleID = driverModule;
            this.settingResolver = settingResolver;
            this.driverUpdateManager = driverUpdateManager;
            this.ServerActualUrl = pserverActualUrl;
        }

        /// <summary>
        /// Holds nothing to release; each per-request BradeVanService is disposed in
        /// Request_OnRequestRetrieved instead.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Picks the URL at index failoverCount from the ';'-separated list. For example, "a;b;c"
        /// with failoverCount 1 sets MethodUrl "b" and ActualUsedURL 1, while failoverCount 5
        /// throws an index error and falls back to "a" and 0.
        /// </summary>
        private DraroTecRequest CreateRequestMessage(string method, SerializableDictionary<string, string> methodParameters = null, long timeout = 0, long executionThreshold = 0, bool isProxyRequest = false, int failoverCount = 0)
        {
            var result = this.RequestTemplate;
            string[] urls = result.ServerUrls.Split(new[] { ';' });
            try
            {
                result.MethodUrl = urls[failoverCount];
                result.ActualUsedURL = failoverCount;
            }
            catch
            {
                result.MethodUrl = urls[0];
                result.ActualUsedURL = 0;
            }

            // Non-proxy requests get token-replaced destination credentials through the static
            // SecurityInterface and a timeout in milliseconds; proxy requests pass the raw
            // credentials and leave the timeout as the template set it.
            if (!isProxyRequest)
            {
                if (!string.IsNullOrEmpty(this.DestinationUsername))
                {
                    result.DestinationUsername = ManagementConnectionHelper.SecurityInterface.ReplaceTokens(this.DestinationUsername ?? "", true, "");
                }

                if (!string.IsNullOrEmpty(this.DestinationPassword))
                {
                    result.DestinationPassword = ManagementConnectionHelper.SecurityInterface.ReplaceTokens(this.DestinationPassword ?? "", true, "");
                }

                // The endpoint's MethodTimeout is in seconds, so 30 becomes 30000 ms; without an
                // endpoint the timeout is 60000 ms.
                result.RequestTimeoutInMilliSeconds = this.ManagementEndpoint == null ? 60000 : this.ManagementEndpoint.MethodTimeout * 1000;
            }
            else
            {
                result.DestinationUsername = this.DestinationUsername;
                result.DestinationPassword = this.DestinationPassword;
            }

            result.RequestExecutionTimeout = timeout;
            result.RequestExecutionBeginTime = executionThreshold;
            result.RequestMethodName = method;
            // A null parameter set becomes an empty dictionary so the request always carries a
            // collection.
            result.RequestMethodParameters = methodParameters ?? new SerializableDictionary<string, string>();
            result.RequestModuleID = this.ModuleID;
            return result;
        }

        /// <summary>
        /// Sends a request according to the settings in this established valid ryule.
        /// </summary>
        /// <param name="method">Module method name</param>
        /// <param name="methodParameters">Exact copy of the parameters</param>
        /// <param name="timeout">The Execution Timeout parameter</param>
        /// <param name="executionThreshold">The Execution on Hold parameter</param>
        /// <param name="proxyRequest">Indicates whether this is a proxy request. Proxy requests require the ExecuteLocally event to be handled.</param>
        /// <param name="countOpenCall">If true, the request is added to the number of open requests.</param>
        /// <param name="proxyUsername">Only used by proxy requests. Specify the username passed by the proxy request</param>
        /// <param name="failoverCount">Index of the server url which is used for this request.</param>
        /// <param name="execMode">The execution mode of the request.</param>
        public Task<DraroTecEventArgs> Execute(string method, SerializableDictionary<string, string> methodParameters = null, long timeout = 0, long executionThreshold = 0, bool proxyRequest = false, bool countOpenCall = false, string proxyUsername = "", int failoverCount = 0, ExecutionMode execMode = ExecutionMode.Async)
        {
            // Token resolution runs after CreateRequestMessage has chosen the URL, so MethodUrl
            // and the full ServerUrls list are resolved separately.
            var args = this.CreateRequestMessage(method, methodParameters, timeout, executionThreshold, proxyRequest, failoverCount);
            args.RequestUserName = this.settingResolver.ProcessArgument(args.RequestUserName, this.Connection);
            args.MethodUrl = this.settingResolver.ProcessArgument(args.MethodUrl, this.ManagementEndpoint);
            args.ServerUrls = this.settingResolver.ProcessArgument(args.ServerUrls, this.ManagementEndpoint);

            var service = this.MGService;
            // A non-blank proxy user name replaces the resolved request user name.
            if (!string.IsNullOrWhiteSpace(proxyUsername))
            {
                args.RequestUserName = this.settingResolver.ProcessArgument(proxyUsername, this.Connection);
            }

            service.RequestSent += this.Request_OnRequestSent;
            service.RequestRetrieved += this.Request_OnRequestRetrieved;

            // Proxy requests need a subscriber to ExecuteLocally, because the local service
            // forwards its work through that event.
            if (proxyRequest && this.ExecuteLocally == null)
            {
                throw new Exception("Error: Proxy request to executed locally requires the ExecuteLocally event to be set and must be handled.");
            }
            service.ExecuteOnLocalService += this.Request_ExecuteLocally;

            // Stored on the request so the failover path can re-issue an identical call from the
            // event arguments alone.
            args.IsProxyRequest = proxyRequest;
            args.CountOpenCall = countOpenCall;
            args.ProxyUsername = proxyUsername;

            if (countOpenCall)
            {
                lock (this.mgmtObjectLock)
                {
                    ++this.CountOpenServerCalls;
                }
            }

            // The caller's execMode is passed through to the service, and the service's task is
            // returned unchanged.
            return service.Execute(args, execMode);
        }

        /// <summary>
        /// Retrieves the number of open requests.
        /// </summary>
        public int GetOpenCalls()
        {
            return this.CountOpenServerCalls;
        }

        /// <summary>
        /// Reduces the number of open requests.
        /// </summary>
        public void TrackServerResponse()
        {
            // Not clamped at zero; more calls than counted requests make the count negative, and
            // AreServerCallsRunning then reports false.
            lock (this.mgmtObjectLock)
            {
                --this.CountOpenServerCalls;
            }
        }

        /// <summary>
        /// Indicates whether server calls are currently being executed.
        /// </summary>
        public bool AreServerCallsRunning()
        {
            return this.CountOpenServerCalls > 0;
        }

        /// <summary>
        /// Indicates whether the response was created with a contract version older than the current one.
        /// </summary>
        public static bool IsOlderContractVersion(DraroTecResponse response)
        {
            // A response counts as older when its version is below this assembly's contract
            // version, and version 0 is always treated as older.
            return response.ContractVersion < DraroTecRequest.AssemblyContractVersion || response.ContractVersion == 0;
        }

        private void Request_ExecuteLocally(object sender, DraroTecEventArgs e)
        {
            // Re-raised with the helper as sender, so subscribers never see the per-request
            // service.
            this.ExecuteLocally?.Invoke(this, e);
        }

        private void Request_OnRequestSent(object sender, DraroTecEventArgs e)
        {
            this.RequestSent?.Invoke(this, e);
        }

        private void Request_OnRequestRetrieved(object sender, DraroTecEventArgs e)
        {
            // Environment keys are passed on only when there is an update manager, the response
            // has SingleResponses, Responses is non-empty and an isolation GUID is present; they
            // are keyed by the URL that actually served the call.
            if (this.driverUpdateManager != null)
            {
                var responses = e.Response?.SingleResponses;

                if (responses != null && e.Response.Responses.Count > 0 && !string.IsNullOrEmpty(e.IsolationGuid))
                {
                    this.driverUpdateManager.SetGetEnvironmentKey(e.RequestInfo.MethodUrl, e.Response.EnvironmentKeys, false);
                }
            }

            // Failover needs a connection-error code and another entry after the one used. With
            // "a;b", a failure on index 0 retries on "b", but a failure on index 1 fails the check
            // (2 < 2) and is reported through ResponseRetrieved.
            if (e.Response != null && e.Response.ResponseCode == ResponseStates.State_ConnectionError)
            {
                string[] urls = e.RequestInfo.ServerUrls.Split(new[] { ';' });
                if (e.RequestInfo.ActualUsedURL + 1 < urls.Length)
                {
                    // Select the next URL in the server actual url
                    var s = (BradeVanService)sender;
                    // Detaching before disposal keeps the failed service from raising further
                    // events into this helper.
                    s.RequestSent -= this.Request_OnRequestSent;
                    s.RequestRetrieved -= this.Request_OnRequestRetrieved;
                    s.ExecuteOnLocalService -= this.Request_ExecuteLocally;
                    this.FailoverTriggered?.Invoke(this, e);

                    // The retry always runs asynchronously, and its task is not returned here, so
                    // its outcome reaches callers only through this helper's events.
                    this.Execute(e.RequestInfo.RequestMethodName,
                        e.RequestInfo.RequestMethodParameters,
                        e.RequestInfo.RequestExecutionTimeout,
                        e.RequestInfo.RequestExecutionBeginTime,
                        e.RequestInfo.IsProxyRequest,
                        e.RequestInfo.CountOpenCall,
                        e.RequestInfo.ProxyUsername,
                        e.RequestInfo.ActualUsedURL + 1,
                        ExecutionMode.Async);

                    s.Dispose();
                    return;
                }
            }

            // Raised before detaching, so subscribers run while the service is still intact.
            this.ResponseRetrieved?.Invoke(this, e);

            // A sender of another type is neither detached nor disposed.
            if (!(sender is BradeVanService s2))
            {
                return;
            }

            s2.RequestSent -= this.Request_OnRequestSent;
            s2.RequestRetrieved -= this.Request_OnRequestRetrieved;
            s2.ExecuteOnLocalService -= this.Request_ExecuteLocally;

            s2.Dispose();
        }

        /// <summary>
        /// Maps the response state to a message, a title and title details for display. The message
        /// stays "Error undefined." except in connection-error branches, and any empty title is
        /// filled from ResponseError.Message at the end unless a branch returned early.
        /// </summary>
        public static void CreateResponseMessage(DraroTecEventArgs e, out string message, out string title, out string titleDetails)
        {
            message = "Error undefined.";
            title = "";

            switch (e.Response.ResponseState)
            {
                case ResponseStates.State_ConnectionError:
                    // When a connection state is available, the title shows the status name with
                    // its numeric value in parentheses, and the details carry the accompanying
                    // error text.
                    if (e.TryGetConnectionState(out var connectionState) && connectionState.HasValue)
                    {
                        var status = connectionState.Value.Item1;
                        var error = connectionState.Value.Item2;
                        message = "Server connection error.";
                        title = string.Format("{0} ({1})", status, (int)status);
                        titleDetails = error;
                    }
                    else if (e.Response.ResponseError != null && e.Response.ResponseError.Message.Contains("RoyalRequestExceptionException"))
                    {
                        // Old responses to non-proxy requests return early, keeping the default
                        // message and skipping the title fallback at the end.
                        if (!e.RequestInfo.IsProxyRequest && e.Response.IsOldResponse)
                        {
                            title = "Request failed with errors";
                            titleDetails = "Networking layer failure.";
                            return;
                        }

                        message = "Rejected request";
                        title = "Rejected request";
                        titleDetails = "The recipient server rejected this call. Under tehnical point of view, the request was malformed or contained invalid data.";
                    }
                    else
                    {
                        message = "Server connection error.";
                        title = "General";
                        titleDetails = "An connection error occured which could not be mapped in any higher layer.";
                    }
                    break;
                case ResponseStates.State_ModuleMissingError:
                    title = "Server error";
                    titleDetails = "Specified target method could not be found on destination server.";
                    break;
                case ResponseStates.State_ModuleError:
                    // ModuleError cases are told apart by substrings of ResponseException, checked
                    // in order, and the first match wins; the negated conditions below each mean
                    // "non-empty and contains".
                    if (!string.IsNullOrEmpty(e.Response.ResponseException) && e.Response.ResponseException.Contains("ObjectNotFoundException"))
                    {
                        if (!e.RequestInfo.IsProxyRequest && e.Response.IsOldResponse)
                        {
                            title = "No Endpoint Matching Client Configuration";
                            titleDetails = "Contact your DraroTec administrator";
                            return;
                        }

                        title = "No Matching Client Configuration";
                        titleDetails = "Contact your DraroTec administrator";
                    }
                    else if (!string.IsNullOrEmpty(e.Response.ResponseException) && e.Response.ResponseException.Contains("SecurityViolationException"))
                    {
                        // Leaves the title empty, so it is taken from ResponseError.Message at the
                        // end.
                        titleDetails = "Contact your DraroTec administrator";
                    }
                    else if (!(string.IsNullOrEmpty(e.Response.ResponseException) || !e.Response.ResponseException.Contains("FileNotFoundException")))
                    {
                        title = "Server error";
                        titleDetails = "Unable to load a specific library on '" + Environment.MachineName + "'. Contact administrator for full IHP presence.";
                    }
                    else if (!(string.IsNullOrEmpty(e.Response.ResponseException) || !e.Response.ResponseException.Contains("NotImplementedException")))
                    {
                        title = "Server error";
                        titleDetails = "This module/method is not implemented.";
                    }
                    else if (!(string.IsNullOrEmpty(e.Response.ResponseException) || !e.Response.ResponseException.ToLower().Contains("badimageformatexception")))
                    {
                        title = "Server error";
                        titleDetails = "Incorrect target architecture specified.";
                    }
                    else if (!(string.IsNullOrEmpty(e.Response.ResponseException) || !e.Response.ResponseException.ToLower().Contains("royalschemaexception")))
                    {
                        if (e.RequestInfo.IsProxyRequest)
                        {
                            title = "Server error";
                            titleDetails = "Specified argument does not match method signature.";
                        }
                        else
                        {
                            // Non-proxy requests name the server URL that was called in the title.
                            title = "Server error at '" + e.RequestInfo.MethodUrl + "'";
                            titleDetails = "Specified argument does not match method signature.";
                        }
                    }
                    else
                    {
                        title = "Server error";
                        titleDetails = string.Empty;
                    }

                    break;
                default:
                    // With no ResponseError, the error code part is empty because the
                    // null-conditional yields null in the concatenation.
                    title = "The interface returned an unexpected response state, internal state is '" + e.Response.ResponseException + "', error code " + e.Response.ResponseError?.ErrorCode.ToString();
                    titleDetails = string.Empty;
                    break;
            }

            // Fills in the title for branches that left it empty; if there is no error message
            // either, it stays empty.
            if (string.IsNullOrEmpty(title))
            {
                title = e.Response.ResponseError != null && !string.IsNullOrEmpty(e.Response.ResponseError.Message) ? e.Response.ResponseError.Message : string.Empty;
            }
        }

        /// <summary>
        /// Produces one XML-like header line: {0} is the local machine name reported as the source
        /// host, and {1} is the URL that was called, reported as the destination.
        /// </summary>
        public static string CreateResponseMessageForLog(DraroTecEventArgs e)
        {
            var format = @"<Header RequestID=""{3}""><RequestInformation MethodName=""{4}"" MethodParameters=""{5}"" SourceHost=""{0}"" SourceUser=""{2}"" DestinationHost=""{1}""/><ResponseInformation ObservedProtocol=""{6}"" NumResults=""{7}"" ExceptionText=""{8}"" ExceptionDetails=""{9}""/></Header>";

            var values = new object[10];
            values[0] = Environment.MachineName;
            values[1] = e.RequestInfo.MethodUrl;
            values[2] = e.RequestInfo.RequestUserName;
            values[3] = e.RequestInfo.RequestID;
            values[4] = e.RequestInfo.RequestMethodName;
            // Uses the dictionary's ToString result, and an empty string when there are no
            // parameters.
            values[5] = e.RequestInfo.RequestMethodParameters?.ToString() ?? string.Empty;
            values[6] = e.Response.ContractVersion;
            // NumResults is 0 when the response has no Responses collection.
            values[7] = e.Response.Responses?.Count ?? 0;
            values[8] = e.ErrorMessage;
            values[9] = !string.IsNullOrEmpty(e.Response.ResponseException) ? e.Response.ResponseException : string.Empty;
            return string.Format(format, values);
        }

        /// <summary>
        /// Concatenates every Data item of every response in order. For example, ["x","y"] and
        /// ["z"] give "xyz", an empty result gives "[Undefined]", and any exception is returned as
        /// text.
        /// </summary>
        private static string JoinResponseData(DraroTecEventArgs e)
        {
            try
            {
                var data = "";
                if (e.Response.Responses.Count <= 0)
                {
                    return string.IsNullOrEmpty(data) ? "[Undefined]" : data;
                }

                foreach (var singleResponse in e.Response.Responses)
                {
                    if (singleResponse.Data != null && singleResponse.Data.Count > 0)
                    {
                        data = singleResponse.Data.Aggregate(data, (current, item) => current + item);
                    }
                }

                return string.IsNullOrEmpty(data) ? "[Undefined]" : data;
            }
            catch (Exception ex)
            {
                return "[Exception: " + ex?.ToString();
            }
        }

        /// <summary>
        /// Names the URL at ActualUsedURL + 1, which exists when called with the arguments passed
        /// to FailoverTriggered, since that event is only raised after this index was checked.
        /// </summary>
        public static string CreateFailoverMessageForLog(DraroTecEventArgs e)
        {
            var urls = e.RequestInfo.ServerUrls.Split(new[] { ';' });
            return "Request to '" + e.RequestInfo.MethodUrl + "' could not processed due to server connection errors. Failover triggered to url " + urls[e.RequestInfo.ActualUsedURL + 1];
        }


        internal static System.Type ResolveType(string typeName)
        {
            try
            {
                // The single-argument Type.GetType returns null for unknown names, and the catch
                // turns exceptions such as a null or malformed name into null as well.
                return Type.GetType(typeName);
            }
            catch
            {
                return null;
            }
        }
    }
}
