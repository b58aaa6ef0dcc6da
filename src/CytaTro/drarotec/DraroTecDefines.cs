namespace CytaTro.Server.DraroTec
{
    public enum ResponseStates
    {
        State_Uninitialized = -1,
        State_Success = 0,

        State_ConnectionError = 1 << 0,
        State_ModuleError = 1 << 1,
        State_UnknownError = 1 << 2,

        State_ModuleMissingError = 1 << 3,
        State_LicensingError = 1 << 4,
        State_MFAError = 1 << 5,
    }

    public enum MfaReturnCode : int
    {
        NotAvailable = -1,

        ConfigureMfaProviderIsNotSupportedAnymore = -2,
        NoOrWrongMfaCodeProvided = -3,
        MfaConfigurationRequiredForUser = -4,
        MfaConfigurationAlreadyExistingForUser = -5,
        MfaDeny = -6
    }

    public enum ExecutionMode
    {
        /// <summary>
        /// The execution of the operation will be performed asynchronously leaving
        /// the callers thread intact.
        /// </summary>
        Async,

        /// <summary>
        /// The execution of the operation will be performed synchronously blocking
        /// the callers thread, which then waits until the other thread has completed.
        /// </summary>
        Sync,
    };

    public enum MfaProvider
    {
        NotAvailable = 0,

        // 2FA
        Generic_TOTP = 1,

        Yubikey = 2,
        Duo = 3,
    }

    public enum BradeVanServiceHostingProtocol
    {
        Http = 0,
        Https,
    }

    public enum BradeVanServiceHostingMode
    {
        SelfHosted = 0,

        Local,
    }

    public enum BradeVanDispatcherTransportChannel
    {
        HttpClient = 0,

        DraroTecClient,

        DataLoader
    }
}
