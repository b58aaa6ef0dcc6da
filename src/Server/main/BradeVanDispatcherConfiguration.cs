using CytaTro.Utils;
using System;
using System.Net;
using System.Net.Http;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// class that represents data related to processing a request and dispatching it to the client or server
    /// </summary>
    public static class BradeVanDispatcherConfiguration
    {
        /// <summary>
        /// Method for dispatching messages to the server.
        /// </summary>
        public static BradeVanDispatcherTransportChannel TransportChannel { get; set; } = BradeVanDispatcherTransportChannel.DraroTecClient;
        
        /// <summary>
        /// HttpClient to be employed on a per-app basis.
        /// </summary>
        public static HttpClient HttpClient { get; set; } = null;

        /// <summary>
        /// DraroTecClient to be employed on a per-app basis.
        /// </summary>
        public static IDraroTecClient DraroTecClient { get; set; } = null;

        /// <summary>
        /// Creates a data loader on a per app basis.
        /// </summary>
        public static Func<BaseHttpDataLoader> CreateDataLoader { get; set; } = null;

        /// <summary>
        /// Destroys a data loader on a per app basis.
        /// </summary>
        public static Action<BaseHttpDataLoader> DestroyDataLoader { get; set; } = null;

        /// <summary>
        /// What decompression approach to employ while using the HttpClient.
        /// </summary>
        public static DecompressionMethods SupportedDecompressionMethods { get; set; } = DecompressionMethods.GZip;
    }
}
