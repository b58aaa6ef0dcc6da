using Newtonsoft.Json;
using CytaTro.Server.DraroTec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Foundation.SharedConstants;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// Class that represents methods to process and dispatch the message requests sent to the server and receives responses back.
    /// </summary>
    internal static partial class BradeVanServiceDispatcher
    {
        /// <summary>
        /// Takes a DraroTecRequest and a DraroTecHostingConfig and dispatches the request either to the local
        /// services or to the distributed server.
        /// </summary>
        /// <param name="request">A <see cref="DraroTecRequest"/> object that represents the request parameters</param>
        /// <param name="config">A <see cref="DraroTecHostingConfig"/> object that represents the hosting configuration.</param>
        /// <returns>A DraroTecResponse object containing response objects from the client/server as well as meta information in case of any Exceptions that were encountered, etc.</returns>
        internal static DraroTecResponse POST(DraroTecRequest request, DraroTecHostingConfig config, string callerInfo="", EventHandler<DraroTecEventArgs> messageForwardingEventHandler = null) {
            try {
                BradeVanServiceHostingMode mode = ConfigurationMode(config);
                switch (mode) {
                    case BradeVanServiceHostingMode.Distributed:
                        return POSTtoDistributedServer(request, config);
                    case BradeVanServiceHostingMode.Local:
                        DraroTecEventArgs eventArgs = BuildEventArgsFrom(request);
                        if (messageForwardingEventHandler != null) {
                            messageForwardingEventHandler(null, eventArgs);
                        }
                        return InvokeDesiredLocalServices(eventArgs);
                    default:
                        throw new ArgumentException(Resources.DispatcherPostError);
                }
            }
            catch (Exception ex) {
                GetExceptionResponses(request, ex);
                DraroTecResponse response = CreateBareResponse(DraroTecResponse.CreateResponseUUID(request));
                response.request = request;
                response.state = ResponseStates.State_ConnectionError;
                response.errorMessage = SharedUtils.FormatError(ex);
                response.stackTrace = ex.StackTrace;
                response.responses = GetExceptionResponses(request, ex);
                return response;
            }
        }

        /// <summary>
        /// Takes a DraroTecRequest and a DraroTecHostingConfig and dispatches the request either to the local
        /// services or to the distributed server, returning the response as JSON.
        /// </summary>
        /// <param name="request">A DraroTecRequest object that represents the request parameters</param>
        /// <param name="config">A DraroTecHostingConfig object that represents the hosting configuration.</param>
        /// <returns>The JSON of the response from the client/server, or of an error response in case of any Exceptions.</returns>
        internal static string GETstr(DraroTecRequest request, DraroTecHostingConfig config, string callerInfo="", EventHandler<DraroTecEventArgs> messageForwardingEventHandler = null) {
            try {
                BradeVanServiceHostingMode mode = ConfigurationMode(config);
                switch (mode) {
                    case BradeVanServiceHostingMode.Distributed:
                        return POSTtoDistributedServerAsJSON(request, config);
                    case BradeVanServiceHostingMode.Local:
                        DraroTecEventArgs eventArgs = BuildEventArgsFrom(request);
                        if (messageForwardingEventHandler != null) {
                            messageForwardingEventHandler(null, eventArgs);
                        }
                        return InvokeDesiredLocalServicesAsJSON(eventArgs);
                    default:
                        throw new ArgumentException(Resources.DispatcherGetError);
                }
            }
            catch (Exception ex) {
                DraroTecResponse response = CreateBareResponse(DraroTecResponse.CreateResponseUUID(request));
                response.request = request;
                response.state = ResponseStates.State_ConnectionError;
                response.errorMessage = SharedUtils.FormatError(ex);
                return SharedUtils.Serialize(response);
            }
        }

        /// <summary>
        /// Chooses the desired transport channel to communicate between the client and the server.
        /// </summary>
        /// <param name="request">DraroTecRequest</param>
        /// <param name="config">DraroTecHostingConfig</param>
        /// <returns>JSON response returned from the client/server</returns>
        /// <exception cref="ArgumentException"></exception>
        private static string POSTtoDistributedServerAsJSON(DraroTecRequest request, DraroTecHostingConfig config) {
            switch (BradeVanDispatcherConfiguration.TransportChannel) {
                case BradeVanDispatcherTransportChannel.HttpClient:
                    return POSTtoDistributedServerAsJSON_UsingTheDraroTecHttpClient(request, config);
                case BradeVanDispatcherTransportChannel.DataLoader:
                    return POSTtoDistributedServerAsJSON_UsingTheDataLoader(request, config);
                default:
                    throw new ArgumentException(Resources.UnsupportedTransportChannel);
            }
        }
        
        /// <summary>
        /// Uses the configured DraroTecClient to route the request to the desired client or server.
        /// </summary>
        /// <param name="request">DraroTecRequest</param>
        /// <param name="config">DraroTecHostingConfig</param>
        /// <returns>DraroTecResponse returned from the client/server</returns>
        private static DraroTecResponse POSTtoDistributedServer(DraroTecRequest request, DraroTecHostingConfig config) {
            IDraroTecClient client = BradeVanDispatcherConfiguration.DraroTecClient;
            if (client == null) { 
                throw new ArgumentNullException(Resources.FailedToCreateClient); 
            }
            using CancellationTokenSource source = new CancellationTokenSource(TimeSpan.FromMilliseconds(DraroTecTimeSync.GetTimeoutInMilliseconds(request)));

            var task = Task.Run(async () => { return await client.SendRequest(request, config, source.Token).ConfigureAwait(false); }, source.Token);
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Uses the HttpClient of the BradeVanDispatcherConfiguration to communicate with the service.
        /// </summary>
        /// <param name="request">DraroTecRequest</param>
        /// <param name="config">DraroTecHostingConfig</param>
        /// <returns>JSON response returned from the client/server</returns>
        /// <exception cref="ArgumentException"></exception>
        private static string POSTtoDistributedServerAsJSON_UsingTheDraroTecHttpClient(DraroTecRequest request, DraroTecHostingConfig config) {
            string json = SharedUtils.Serialize(request);
             string url = $"{config.hosting.registry.hostKey}/{request.application}/{request.controller}/{request.action}/{request.parameter}";

            if (BradeVanDispatcherConfiguration.HttpClient == null) {
                BradeVanDispatcherConfiguration.HttpClient = CreateHTTPClient();
            }

            HttpRequestMessage httpMessage = new HttpRequestMessage
            {
                RequestUri = new Uri(url),
                Method = HttpMethod.Post
            };
            httpMessage.Headers.TryAddWithoutValidation(Resources.HeaderAuthorization, Resources.AuthorizationBasicPrefix + Convert.ToBase64String(Encoding.UTF8.GetBytes(request.senderDeviceInfo + Resources.CredentialSeparator + request.senderAppInfo)));
            httpMessage.Content = new StringContent(json);
            httpMessage.Content.Headers.ContentType = new MediaTypeHeaderValue(Resources.ApplicationJson);
            if (config.hosting.registry.hostKey.StartsWith(Resources.HttpsScheme)) {
                 httpMessage.Headers.TryAddWithoutValidation("x-api-key", config.hosting.client.key);
            }
            long contentLength = Encoding.UTF8.GetBytes(json).Length;
            httpMessage.Content.Headers.ContentLength = contentLength;

            var task = BradeVanDispatcherConfiguration.HttpClient.SendAsync(httpMessage);
            task.Wait();
            HttpResponseMessage result = task.Result;
            if (!result.IsSuccessStatusCode) {
                int code = (int)result.StatusCode;
                string reason = result.ReasonPhrase;
                throw new ArgumentException(String.Format(Resources.UnexpectedHttpResponse, code, reason));
            }
            var readTask = result.Content.ReadAsStringAsync();
            readTask.Wait();
            return readTask.Result;
        }

        /// <summary>
        /// Creates a new HttpClient for the BradeVanDispatcherConfiguration.
        /// </summary>
        /// <returns>HttpClient</returns>
        private static HttpClient CreateHTTPClient() {
            var handler = new HttpClientHandler()
            {
                AllowAutoRedirect = false
            };

            if (handler.SupportsAutomaticDecompression) {
                handler.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
            }
            HttpClient client = new HttpClient(handler);

            client.DefaultRequestHeaders.TryAddWithoutValidation(Resources.HeaderUserAgent, Resources.HeaderUserAgentRoyalServicesUserAgent);
            client.DefaultRequestHeaders.TryAddWithoutValidation(Resources.HeaderAccessControlAllowOrigin, Resources.HeaderAccessControlAllowOriginValueAny);
            return client;
        }

        /// <summary>
        /// Uses a data loader created by the BradeVanDispatcherConfiguration to communicate with the service.
        /// </summary>
        /// <param name="request">DraroTecRequest</param>
        /// <param name="config">DraroTecHostingConfig</param>
        /// <returns>JSON response returned from the client/server</returns>
        /// <exception cref="ArgumentException"></exception>
        private static string POSTtoDistributedServerAsJSON_UsingTheDataLoader(DraroTecRequest request, DraroTecHostingConfig config) {
            bool requestWasCancelled;
            byte[] responseData;
            Exception requestError;
            SemaphoreSlim semaphore;

            void RequestWasComplete(object sender, bool cancelled, Exception error, byte[] data) {
                requestWasCancelled = cancelled;
                responseData = data;
                requestError = error;
                semaphore.Release();
            }

            string json = SharedUtils.Serialize(request);
            string url = SharedUtils.SerializeToUrl(request, config);

            CytaTro.Utils.BaseHttpDataLoader dl = BradeVanDispatcherConfiguration.CreateDataLoader();
            if (dl.FormValues == null) {
                dl.FormValues = new Dictionary<string, string>();
            }
            dl.PostUrl = url;
            dl.Method = Resources.HttpClientRequestPostMethod;
            string userAgent = SharedUtils.MakeUserAgentString(request.senderDeviceInfo, request.senderAppInfo);
            if (!Strings.IsNullOrEmpty(userAgent)) {
                dl.FormValues.Add(Resources.HeaderUserAgent, userAgent);
            }
            dl.FormValues.Add(Resources.HttpDataLoaderExpectHeader, Resources.HttpDataLoaderExpectHeaderNone);
            dl.FormValues.Add(Resources.HeaderDraroTecRequestSource, Resources.DraroTecRequestSourceClient);

            if (config.hosting.registry.hostKey.StartsWith(Resources.HttpsScheme)) {
                string key = config.hosting.client.key;
                dl.FormValues.Add(Resources.DraroTecAuthenticationHeaderKey, key);
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add(Resources.DraroTecAuthenticationHeaderKey, key);
                dl.Headers = headers;
            }
            dl.TimeoutInMilliseconds = DraroTecTimeSync.GetTimeoutInMilliseconds(request);
            byte[] postContents = Encoding.UTF8.GetBytes(json);
            requestWasCancelled = false;
            requestError = null;
            responseData = null;
            semaphore = new SemaphoreSlim(0);
            dl.DownloadFinished += RequestWasComplete;
            dl.Download(postContents);
            semaphore.Wait();
            dl.DownloadFinished -= RequestWasComplete;
            BradeVanDispatcherConfiguration.DestroyDataLoader(dl);
            if ((requestWasCancelled == true) || (requestError != null)) {
                if (requestWasCancelled == true) {
                    throw new DraroTecRequestWasCancelledException();
                }
                if (requestError != null) {
                    throw requestError;
                }
                throw new ArgumentException(Resources.UnexpectedHttpResponse);
            }
            if (responseData == null) {
                return null;
            }
            return Encoding.UTF8.GetString(responseData);
        }

        /// <summary>
        /// Converts a string response into an encoded DraroTecResponse string.
        /// </summary>
        /// <param name="rawResponse">original DraroTecResponse string</param>
        /// <param name="requestUUID">request UUID</param>
        /// <returns>encoded response string</returns>
        private static string JsonizeDraroTecResponse(string rawResponse, string requestUUID) {
            if (Strings.IsNullOrEmpty(rawResponse) && Strings.IsNullOrEmpty(requestUUID)) {
                return null;
            }
            string response = rawResponse + Resources.JsonResponseNoGuidForRequest + requestUUID;
            string json = Convert.ToBase64String(Encoding.UTF8.GetBytes(response));
            return Resources.JsonResponsePrefix + json;
        }

        /// <summary>
        /// Creates some failover responses for scenarios where the client/server cannot be reached.
        /// </summary>
        /// <param name="request">DraroTecRequest</param>
        /// <param name="ex">Exception thrown</param>
        /// <returns>DraroTecSingleResponse list with the exception details</returns>
        private static List<DraroTecSingleResponse> GetExceptionResponses(DraroTecRequest request, Exception ex) {
            DraroTecHttpRequestException httpError = ex as DraroTecHttpRequestException;
            if (httpError == null) {
                return new List<DraroTecSingleResponse>();
            }
            ResponseBuilder builder = new ResponseBuilder();
            builder.AddColumn(Resources.HttpErrorStatusCode, Resources.HttpErrorStatusCode, typeof(HttpStatusCode), true, false);
            builder.AddColumn(Resources.HttpErrorResponseReason, Resources.HttpErrorResponseReason, typeof(String), true, false);
            builder.AddColumn(Resources.HttpErrorResponseContents, Resources.HttpErrorResponseContents, typeof(String), true, false);
            builder.AddRow(new object[] { httpError.statusCode, httpError.reasonPhrase, httpError.errorJson });
            List<DraroTecSingleResponse> errorResponses = new List<DraroTecSingleResponse>();
            DraroTecSingleResponse errSingleResponse = new DraroTecSingleResponse(DraroTecResponse.CreateResponseUUID(request));
            errSingleResponse.AppendErrorMessage(builder.Response);
            errorResponses.Add(errSingleResponse);
            return errorResponses;
        }
    }
}
