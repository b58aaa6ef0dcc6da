namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// Defines the connection capabilities
    /// </summary>
    public static class Capabilities
    {
        /// <summary>
        /// Defines the DocumentAcl capability
        /// </summary>
        public static readonly string DocumentAcl = nameof(DocumentAcl);

        /// <summary>
        /// Defines the DocumentStore capability
        /// </summary>
        public static readonly string DocumentStore = nameof(DocumentStore);

        /// <summary>
        /// Defines the Messaging capability
        /// </summary>
        public static readonly string Messaging = nameof(Messaging);

        /// <summary>
        /// Defines the SecureGateway capability
        /// </summary>
        public static readonly string SecureGateway = nameof(SecureGateway);
    }
}
