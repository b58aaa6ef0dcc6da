using System;
using System.Text;
using CytaTro.Utils;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// Contains static core methods of the DraroTec.
    /// </summary>
    internal static partial class DraroTecCore
    {
        /// <summary>
        /// Sends a request to the DraroTec over a service interface or processes it locally.
        /// </summary>
        /// <param name="request">DraroTecRequest that was previously filled with necessary parameters</param>
        /// <param name="config">DraroTecHostingConfig that was previously filled with necessary parameters</param>
        /// <param name="endpoint">optional formal parameter</param>
        /// <param name="callback">invoked with the event arguments before a local request is processed</param>
        /// <returns>DraroTecResponse when the request is complete</returns>
        internal static DraroTecResponse sendRequest(DraroTecRequest request, DraroTecHostingConfig config,
            string endpoint = "", EventHandler<DraroTecEventArgs> callback = null)
        {
            DraroTecResponse response;

            try
            {
                DraroTecEventArgs args = null;
                BradeVanServiceHostingMode mode = BradeVanServiceHostingModeProvider.Instance.getCurrentMode(config);
                switch (mode)
                {
                    case BradeVanServiceHostingMode.Local:
                        args = new DraroTecEventArgs(request);
                        if (callback != null)
                        {
                            callback(null, args);
                        }

                        response = RoyalRequestProcessor.Get.processRequest(args);

                        break;
                    case BradeVanServiceHostingMode.Service:
                        response = sendRequestImpl(request, config);
                        break;
                    default:
                        throw new Exception("unsupported mode");
                }
            }
            catch (Exception ex)
            {
                response = new DraroTecResponse(RoyalRequest.GenerateId(request))
                {
                    Request = request,
                    ResponseState = ResponseStates.State_ConnectionError,
                    ResponseErrorInfo = SerializableException.FromException(ex),
                };
            }

            return response;
        }

        /// <summary>
        /// Sends a request to the DraroTec over a service interface or processes it locally, designed for serialization.
        /// For further information, see the sendRequest method above.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="config"></param>
        /// <param name="endpoint"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        internal static string sendRequestAsync(DraroTecRequest request, DraroTecHostingConfig config,
            string endpoint = "", EventHandler<DraroTecEventArgs> callback = null)
        {
            DraroTecEventArgs args = null;
            try
            {
                BradeVanServiceHostingMode mode = BradeVanServiceHostingModeProvider.Instance.getCurrentMode(config);
                switch (mode)
                {
                    case BradeVanServiceHostingMode.Local:
                        args = new DraroTecEventArgs(request);
                        if(callback != null)
                        {
                            callback(null, args);
                        }

                        return RoyalRequestProcessor.Get.processRequestAsync(args);
                    case BradeVanServiceHostingMode.Service:
                        return sendRequestAsyncImpl(request, config);
                    default:
                        throw new Exception("unsupported mode");
                }
            }
            catch (Exception ex)
            {
                DraroTecResponse response = new DraroTecResponse(RoyalRequest.GenerateId(request))
                {
                    Request = request,
                    ResponseState = ResponseStates.State_ConnectionError,
                    ResponseErrorInfo = SerializableException.FromException(ex),
                };
                return SharedUtils.Serialize(response);
            }
        }

        /// <summary>
        /// Implements default behavior for communicaton with Multi-Grid Service
        /// </summary>
        private static string sendRequestAsyncImpl(DraroTecRequest request, DraroTecHostingConfig config)
        {
            BradeVanDispatcherTransportChannel channelType = BradeVanServiceHostingModeProvider.Instance.getCurrentChannel();
            switch (channelType)
            {
                case BradeVanDispatcherTransportChannel.WCF: return _sendRequestAsyncHttp(request, config);
                case BradeVanDispatcherTransportChannel.DataLoader: return _sendRequestAsyncDataLoader(request, config);
                default: throw new Exception("Channel type is not supported");
            }
        }

        /// <summary>
        /// Implements default behavior for communicaton with Multi-Grid Service
        /// </summary>
        internal static DraroTecResponse sendRequestImpl(DraroTecRequest request, DraroTecHostingConfig config)
        {
            IDraroTecClient client = BradeVanServiceHostingModeProvider.Instance.getUpperLocalClient();

            if (client == null)
                throw new InvalidOperationException("no client registered for the provider");

            // Run the client operation with a timeout
            using var source = new System.Threading.CancellationTokenSource(TimeSpan.FromMilliseconds(request.RequestTimeoutMilliseconds));
            var awaiter = System.Threading.Tasks.Task.Run(async () =>
            {
                return await client.SendAsync(request, config, source.Token).ConfigureAwait(false);
            }, source.Token).GetAwaiter();
            return awaiter.GetResult();
        }

        /// <summary>
        /// Sends a request to the DraroTec over a standard HTTP/1.1 protocol.
        /// </summary>
        /// <param name="request">DraroTecRequest that was previously filled with necessary parameters</param>
        /// <param name="config">DraroTecHostingConfig that was previously filled with necessary parameters</param>
        private static string _sendRequestAsyncHttp(DraroTecRequest request, DraroTecHostingConfig config)
        {
            string serializedRequest = SharedUtils.Serialize(request);

            string nodeUri = string.Format("{0}://{1}:{2}/{3}/{4}/", config.RequestProtocol, request.RequestHostMachineName,
                request.RequestHostPortNumber, request.RequestApplicationName,
                request.RequestVirtDirName);

            if(RoyalHttpLibs.Client == null)
            {
                RoyalHttpLibs.SetClient(_createClient());
            }

            System.Net.Http.HttpRequestMessage msg = new System.Net.Http.HttpRequestMessage
            {
                RequestUri = new Uri(nodeUri),
                Method = System.Net.Http.HttpMethod.Post,
            };

            // Set HTTP headers
            msg.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes
                (request.RequestHostUserName + ":" + request.RequestHostUserPass)));
            msg.Content = new System.Net.Http.StringContent(serializedRequest);
            msg.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/rme-json");
            if (string.Equals(config.RequestProtocol, "Unknown", StringComparison.OrdinalIgnoreCase))
                msg.Headers.Add("User-Agent", config.RequestTokenHostApplicationName);

            byte[] bytes = new System.Text.UTF8Encoding().GetBytes(serializedRequest);
            msg.Content.Headers.ContentLength = bytes.Length;
            var sendTask = RoyalHttpLibs.Client.SendAsync(msg);
            sendTask.Wait();
            System.Net.Http.HttpResponseMessage response = sendTask.Result;
            if(!response.IsSuccessStatusCode)
            {
                int code = (int)response.StatusCode;
                string reason = response.ReasonPhrase;
                throw new Exception(String.Format("HTTP request failed ({0}): {1}", code, reason));
            }

            var result = response.Content.ReadAsStringAsync();
            result.Wait();
            return result.Result;
        }

        /// <summary>
        /// Creates the HTTP Client instance
        /// </summary>
        private static System.Net.Http.HttpClient _createClient()
        {
            System.Net.Http.HttpClientHandler httpClientHandler = new System.Net.Http.HttpClientHandler
            {
                AllowAutoRedirect = false
            };
            if (httpClientHandler.SupportsAutomaticDecompression)
                httpClientHandler.AutomaticDecompression = System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.GZip;
            System.Net.Http.HttpClient client = new System.Net.Http.HttpClient(httpClientHandler);
            client.DefaultRequestHeaders.Add("Connection", "keep-alive");
            client.DefaultRequestHeaders.Add("Accept", "application/rme-json");
            return client;
        }

        /// <summary>
        /// Sends a request to the DraroTec over a data loader.
        /// </summary>
        /// <param name="request">DraroTecRequest that was previously filled with necessary parameters</param>
        /// <param name="config">DraroTecHostingConfig that was previously filled with necessary parameters</param>
        /// <returns>the serialized response, or null when no data was received</returns>
        private static string _sendRequestAsyncDataLoader(DraroTecRequest request, DraroTecHostingConfig config)
        {
            // Serialize the current request
            string serializedRequest = SharedUtils.Serialize(request);

            string url = _getRequestFormattedServerUrl(request, config);

            // Create the request
            BaseHttpDataLoader dataLoader = DataLoaderFactory.Get.Invoke();

            if (dataLoader.Headers == null)
                dataLoader.Headers = new System.Collections.Generic.Dictionary<string, string>();

            dataLoader.Url = url;
            dataLoader.UserData = DataLoaderPostMethodName;

            // Authorization header is only set when credentials are given
            string authorizationString = _expandAuthorizationHeader(request.RequestHostUserName,
                request.RequestHostUserPass);
            if (!string.IsNullOrEmpty(authorizationString))
                dataLoader.Headers.Add("Authorization", authorizationString);
            dataLoader.Headers.Add("accept", "application/rme-json");
            dataLoader.Headers.Add("Accept-Encoding", "gzip,deflate,br");

            // Set the user agent parameter to the host application name
            if (string.Equals(config.RequestProtocol, "Unknown", StringComparison.OrdinalIgnoreCase))
            {
                string hostApplicationName = config.RequestTokenHostApplicationName;
                dataLoader.Headers.Add("User-Agent", hostApplicationName);
                dataLoader.UserData = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"User-Agent", hostApplicationName}
                };
            }

            // Initialize timeout parameter
            dataLoader.TimeoutInMilliseconds = request.RequestTimeoutMilliseconds;

            byte[] bytes = Encoding.UTF8.GetBytes(serializedRequest);

            // Return to the semaphore after the content is completely downloaded
            bool requestWasCancelled = false;
            Exception requestError = null;
            byte[] responseData = null;
            System.Threading.SemaphoreSlim semaphore = new System.Threading.SemaphoreSlim(0);

            void _clientDownloadFinished(object sender, bool cancelled, Exception error, byte[] response)
            {
                // Setup request-specific parameters
                requestWasCancelled = cancelled;
                responseData = response;
                requestError = error;

                // Release the lock - the request has finished
                semaphore.Release();
            }

            dataLoader.DownloadFinished += _clientDownloadFinished;
            dataLoader.Post(bytes);

            // Wait for a response from the Machine Grid
            semaphore.Wait();
            dataLoader.DownloadFinished -= _clientDownloadFinished;
            DataLoaderPostMethod.Invoke(dataLoader);

            if (requestWasCancelled)
                throw new OperationCanceledException();

            if (requestError != null)
                throw requestError;

            if (responseData == null)
                return null;

            return Encoding.UTF8.GetString(responseData);
        }

        /// <summary>
        /// Builds a basic authorization header; null when both user name and password are empty
        /// </summary>
        private static string _expandAuthorizationHeader(string username, string password)
        {
            if (string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password))
                return null;

            string authorizationString = username + ":" + password;
            string authorizationStringBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(authorizationString));
            return "Basic " + authorizationStringBase64;
        }
    }
}
