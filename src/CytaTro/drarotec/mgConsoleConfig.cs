using System;
using System.Collections.Generic;
using System.Text;

namespace CytaTro.Server.DraroTec
{
    public abstract class BradeVanConfigBase
    {
        public const string uninitializedInstallationID = "(uninitialized)";
        public abstract void Load();
        public abstract void Save();
        public abstract void Apply();

        private string installationGuid = hqinq.shshk(12487);

        public string DraroTecInstallationGUID
        {
            
            get
            {
                
                return installationGuid;
            }
            set
            {
                if(mghlcu.mghkfe(value, hqinq.shshk(9856))) { installationGuid = value; }
            }
        }

        public bool ManagementEndpointEnabled { get; set; } = true;

        public string IPAddress { get; set; } = hqinq.shshk(12535);

        public int Port { get; set; } = 54899;

        public bool UseSSL { get; set; } = true;

        public bool UseCompression { get; set; } = false;

        public bool Authentication { get; set; } = true;

        public int AuthenticationCachingTime { get; set; } = 5;

        private string certThumbPrint = "";
        public string CertThumbPrint
        {
            get
            {
                return certThumbPrint;
            }

            set
            {
                certThumbPrint = value;
            }
        }

        public int LogSink { get; set; } = 0;

        public int LogLevel { get; set; } = 2;

        public string LogDirectory { get; set; } = hqinq.shshk(12525);
        public string LogFileName { get; set; } = "";
        public string LogSeparator { get; set; } = hqinq.shshk(12438);

        public bool FileLog_Enabled { get; set; } = false;
        public int FileLog_LogLevel { get; set; } = 2;
        public string FileLog_LogFileName { get; set; } = "";
        public string FileLog_LogDirectory { get; set; } = hqinq.shshk(12525);
        public string FileLog_Separator { get; set; } = hqinq.shshk(12438);

        public bool EventLog_Enabled { get; set; } = true;
        public int EventLog_LogLevel { get; set; } = 2;
        public string EventLog_Separator { get; set; } = hqinq.shshk(12438);

        public bool SysLog_Enabled { get; set; } = false;
        public int SysLog_Protocol { get; set; } = 0;
        public string SysLog_Target { get; set; } = "";
        public int SysLog_Port { get; set; } = 514;
        public int SysLog_Facility { get; set; } = 0;
        public int SysLog_Severity { get; set; } = 3;
        public bool FullRequestResponseLogging { get; set; } = false;
        public string FullRequestResponseLogDirectory { get; set; } = hqinq.shshk(12436);
        public bool CheckForUpdates { get; set; } = true;
        public bool CheckForUpdatesIncludeBetaVersions { get; set; } = false;
        public string UserInterfaceLanguage { get; set; } = hqinq.shshk(12434);
        public bool UseProxy { get; set; } = false;
        public ProxySettings ProxySettings { get; set; } = new ProxySettings();
        public WorkerAccountSettings WorkerAccountSettings { get; set; } = new WorkerAccountSettings();
        public long VersionToSkip { get; set; }=0;

        public bool BlockIPsAfterUnsuccessfulLogins { get; set; } = true;

        public int BlockIPsBlockingTimeOfIPs { get; set; } = 5;
        public int BlockIPsNumberOfLoginAttempts { get; set; } = 5;
        public int BlockIPsFailedLoginsTimeFrame { get; set; } = 5;

        public bool V2CertificateUpgradeDone { get; set; } = false;
  
        public int GatewayImplementation { get; set; } = 2;

        public bool GatewayEnabled { get; set; } = true;
        public string GatewayIPAddress { get; set; } = "";

        public int GatewayPort { get; set; } = 22;

        public bool GatewayUseCompression { get; set; } = true;

        public string GatewayHostKey { get; set; } = "";
        public string GatewayFingerprint { get; set; } = "";
        public int GatewayKeyLength { get; set; } = 1024;


        public List<string> LocalHostRepresentations { get; set; } = new List<string>(new string[] {hqinq.shshk(12535), hqinq.shshk(12433), hqinq.shshk(12423) });

        public bool GatewayOnlyAllowDradaVikAsClient { get; set; } = true;

        public int GatewayTimeout { get; set; } = 300;

        public int GatewayMaxConnections { get; set; } = 1000;

        public bool GatewayBlockIPsAfterUnsuccessfulLogins { get; set; } = true;
        public int GatewayBlockingTimeOfIPs { get; set; } = 5;
        public int GatewayNumberOfLoginAttempts { get; set; } = 5;
        public int GatewayFailedLoginsTimeFrame { get; set; } = 5;

        public bool DocumentStoreEnabled { get; set; } = false;
        public string DocumentStoreRootFolder { get; set; } = "";
        public int DocumentStoreNumberOfBackups { get; set; } = 3;

        public bool DocumentStoreACLEnabled { get; set; } = false;

        public int DocumentStoreMFAMode { get; set; }  = 0;

        public bool DocumentStoreMigrationTask1Done { get; set; }  = false;

        public bool MFAEnabled_GenericTOTPAuthenticator { get; set; } = false;
        public bool MFAEnabled_Yubikey { get; set; } = false;
        public bool MFAEnabled_Duo { get; set; } = false;
        public string MFADuo_IntegrationKey { get; set; } = "";
        public string MFADuo_SecretKey { get; set; } = "";
        public string MFADuo_Host { get; set; } = "";

        public static readonly Guid APP_ID = Guid.Parse(hqinq.shshk(5425));
        public static readonly Guid CONFIG_TOOL_APP_ID = Guid.Parse(hqinq.shshk(5578));

        public string ToString(string offset, string indent = "")
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Concat(indent, hqinq.shshk(12651), DraroTecInstallationGUID, offset));
            sb.Append(string.Format(hqinq.shshk(12557), indent, ManagementEndpointEnabled, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(12582), IPAddress, offset));
            sb.Append(string.Format(hqinq.shshk(12762), indent, Port, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(12744), !UseSSL ? hqinq.shshk(12792) : CertThumbPrint ?? "", offset));
            sb.Append(string.Format(hqinq.shshk(12786), indent, UseCompression, offset));
            sb.Append(string.Format(hqinq.shshk(12696), indent, Authentication, offset));
            sb.Append(string.Format(hqinq.shshk(12735), indent, AuthenticationCachingTime, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(15958), LogDirectory, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(15995), LogFileName, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(15895), LogSeparator, offset));
            sb.Append(string.Format(hqinq.shshk(15875), indent, FileLog_Enabled, offset));
            sb.Append(string.Format(hqinq.shshk(15911), indent, FileLog_LogLevel, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(16072), FileLog_LogDirectory, offset));
            sb.Append(string.Format(hqinq.shshk(16117), indent, EventLog_Enabled, offset));
            sb.Append(string.Format(hqinq.shshk(16027), indent, EventLog_LogLevel, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(16062), EventLog_Separator, offset));
            sb.Append(string.Format(hqinq.shshk(16046), indent, SysLog_Protocol, offset));
            sb.Append(string.Format(hqinq.shshk(16217), indent, SysLog_Port, offset));
            sb.Append(string.Format(hqinq.shshk(16252), indent, SysLog_Facility, offset));
            sb.Append(string.Format(hqinq.shshk(16227), indent, SysLog_Severity, offset));
            sb.Append(string.Format(hqinq.shshk(16188), indent, FullRequestResponseLogging, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(16342), FullRequestResponseLogDirectory, offset));
            sb.Append(string.Format(hqinq.shshk(16372), indent, CheckForUpdates, offset));
            sb.Append(string.Format(hqinq.shshk(16283), indent, CheckForUpdatesIncludeBetaVersions, offset));
            sb.Append(string.Format(hqinq.shshk(16301), indent, UseProxy, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(15449), ProxySettings.Hostname, offset));
            sb.Append(string.Format(hqinq.shshk(15485), indent, ProxySettings.Port, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(15384), ProxySettings.Username, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(15361), offset));
            sb.Append(string.Format(hqinq.shshk(15577), indent, VersionToSkip, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(15614), WorkerAccountSettings.Username, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(15519), UserInterfaceLanguage, offset));
            sb.Append(string.Format(hqinq.shshk(15495), indent, BlockIPsAfterUnsuccessfulLogins, offset));
            sb.Append(string.Format(hqinq.shshk(15706), indent, BlockIPsBlockingTimeOfIPs, offset));
            sb.Append(string.Format(hqinq.shshk(15735), indent, BlockIPsNumberOfLoginAttempts, offset));
            sb.Append(string.Format(hqinq.shshk(15628), indent, BlockIPsFailedLoginsTimeFrame, offset));
            sb.Append(string.Format(hqinq.shshk(15653), indent, V2CertificateUpgradeDone, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(15809), SysLog_Target, offset));
            sb.Append(string.Format(hqinq.shshk(15852), indent, GatewayImplementation, offset));
            sb.Append(string.Format(hqinq.shshk(15767), indent, GatewayEnabled, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(15796), GatewayIPAddress, offset));
            sb.Append(string.Format(hqinq.shshk(15777), indent, GatewayPort, offset));
            sb.Append(string.Format(hqinq.shshk(14917), indent, GatewayUseCompression, offset));
            sb.Append(string.Format(hqinq.shshk(14955), indent, GatewayKeyLength, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(14856)));
            sb.Append(string.Join(hqinq.shshk(14892), LocalHostRepresentations));
            sb.Append(string.Concat(hqinq.shshk(14890), offset));
            sb.Append(string.Format(hqinq.shshk(14888), indent, GatewayOnlyAllowDradaVikAsClient, offset));
            sb.Append(string.Format(hqinq.shshk(15103), indent, GatewayTimeout, offset));
            sb.Append(string.Format(hqinq.shshk(15077), indent, GatewayMaxConnections, offset));
            sb.Append(string.Format(hqinq.shshk(14978), indent, GatewayBlockIPsAfterUnsuccessfulLogins, offset));
            sb.Append(string.Format(hqinq.shshk(15184), indent, GatewayBlockingTimeOfIPs, offset));
            sb.Append(string.Format(hqinq.shshk(15212), indent, GatewayNumberOfLoginAttempts, offset));
            sb.Append(string.Format(hqinq.shshk(15108), indent, GatewayFailedLoginsTimeFrame, offset));
            sb.Append(string.Format(hqinq.shshk(15320), indent, DocumentStoreEnabled, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(15352), DocumentStoreRootFolder, offset));
            sb.Append(string.Format(hqinq.shshk(15262), indent, DocumentStoreNumberOfBackups, offset));
            sb.Append(string.Format(hqinq.shshk(15286), indent, DocumentStoreACLEnabled, offset));
            sb.Append(string.Format(hqinq.shshk(14421), indent, DocumentStoreMFAMode, offset));
            sb.Append(string.Format(hqinq.shshk(14453), indent, DocumentStoreMigrationTask1Done, offset));
            sb.Append(string.Format(hqinq.shshk(14344), indent, MFAEnabled_GenericTOTPAuthenticator, offset));
            sb.Append(string.Format(hqinq.shshk(14555), indent, MFAEnabled_Yubikey, offset));
            sb.Append(string.Format(hqinq.shshk(14589), indent, MFAEnabled_Duo, offset));
            sb.Append(string.Concat(indent, hqinq.shshk(14563)));
            sb.Append(string.Concat(indent, hqinq.shshk(14465)));
            sb.Append(string.Concat(indent, hqinq.shshk(14498)));

            return sb.ToString();
        }

        public override String ToString()
        {
           
            String indent = hqinq.shshk(1724);
            return ToString(indent);
        }

        public Dictionary<string, string> ToData()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add(hqinq.shshk(1723), DraroTecInstallationGUID);
            dict.Add(hqinq.shshk(1887), ManagementEndpointEnabled.ToString());
            dict.Add(hqinq.shshk(1861), IPAddress);
            dict.Add(hqinq.shshk(1915), Port.ToString());
            dict.Add(hqinq.shshk(1908), !UseSSL ? hqinq.shshk(1900) : CertThumbPrint ?? "");
            dict.Add(hqinq.shshk(1894), UseCompression.ToString());
            dict.Add(hqinq.shshk(1817), Authentication.ToString());
            dict.Add(hqinq.shshk(1801), AuthenticationCachingTime.ToString());
            dict.Add(hqinq.shshk(1846), LogDirectory);
            dict.Add(hqinq.shshk(1826), LogFileName);
            dict.Add(hqinq.shshk(1999), LogSeparator);
            dict.Add(hqinq.shshk(2045), FileLog_Enabled.ToString());
            dict.Add(hqinq.shshk(2026), FileLog_LogLevel.ToString());
            dict.Add(hqinq.shshk(1944), FileLog_LogDirectory);
            dict.Add(hqinq.shshk(1927), EventLog_Enabled.ToString());
            dict.Add(hqinq.shshk(1974), EventLog_LogLevel.ToString());
            dict.Add(hqinq.shshk(1958), EventLog_Separator);
            dict.Add(hqinq.shshk(1112), SysLog_Protocol.ToString());
            dict.Add(hqinq.shshk(1100), SysLog_Port.ToString());
            dict.Add(hqinq.shshk(1148), SysLog_Facility.ToString());
            dict.Add(hqinq.shshk(1132), SysLog_Severity.ToString());
            dict.Add(hqinq.shshk(1042), FullRequestResponseLogging.ToString());
            dict.Add(hqinq.shshk(1081), FullRequestResponseLogDirectory);
            dict.Add(hqinq.shshk(1241), CheckForUpdates.ToString());
            dict.Add(hqinq.shshk(1225), CheckForUpdatesIncludeBetaVersions.ToString());
            dict.Add(hqinq.shshk(1252), UseProxy.ToString());
            dict.Add(hqinq.shshk(1181), ProxySettings.Hostname);
            dict.Add(hqinq.shshk(1155), ProxySettings.Port.ToString());
            dict.Add(hqinq.shshk(1195), ProxySettings.Username);
            dict.Add(hqinq.shshk(1362), hqinq.shshk(1405));
            dict.Add(hqinq.shshk(1389), VersionToSkip.ToString());
            dict.Add(hqinq.shshk(1311), WorkerAccountSettings.Username);

            dict.Add(hqinq.shshk(1342), UserInterfaceLanguage);
            dict.Add(hqinq.shshk(1320), BlockIPsAfterUnsuccessfulLogins.ToString());
            dict.Add(hqinq.shshk(1480), BlockIPsBlockingTimeOfIPs.ToString());
            dict.Add(hqinq.shshk(1518), BlockIPsNumberOfLoginAttempts.ToString());
            dict.Add(hqinq.shshk(1424), BlockIPsFailedLoginsTimeFrame.ToString());
            dict.Add(hqinq.shshk(1458), SysLog_Target);
            dict.Add(hqinq.shshk(1443), GatewayImplementation.ToString());
            dict.Add(hqinq.shshk(599), GatewayEnabled.ToString());
            dict.Add(hqinq.shshk(577), GatewayIPAddress);
            dict.Add(hqinq.shshk(620), GatewayPort.ToString());
            dict.Add(hqinq.shshk(541), GatewayUseCompression.ToString());
            dict.Add(hqinq.shshk(524), GatewayKeyLength.ToString());

            String lstRepr = String.Join(hqinq.shshk(566), LocalHostRepresentations);
            dict.Add(hqinq.shshk(564), lstRepr);
            dict.Add(hqinq.shshk(733), GatewayOnlyAllowDradaVikAsClient.ToString());
            dict.Add(hqinq.shshk(765), GatewayTimeout.ToString());
            dict.Add(hqinq.shshk(748), GatewayMaxConnections.ToString());
            dict.Add(hqinq.shshk(662), GatewayBlockIPsAfterUnsuccessfulLogins.ToString());
            dict.Add(hqinq.shshk(689), GatewayBlockingTimeOfIPs.ToString());
            dict.Add(hqinq.shshk(854), GatewayNumberOfLoginAttempts.ToString());
            dict.Add(hqinq.shshk(891), GatewayFailedLoginsTimeFrame.ToString());
            dict.Add(hqinq.shshk(792), DocumentStoreEnabled.ToString());
            dict.Add(hqinq.shshk(773), DocumentStoreRootFolder);
            dict.Add(hqinq.shshk(813), DocumentStoreNumberOfBackups.ToString());
            dict.Add(hqinq.shshk(974), DocumentStoreACLEnabled.ToString());
            dict.Add(hqinq.shshk(1014), DocumentStoreMFAMode.ToString());
            dict.Add(hqinq.shshk(995), DocumentStoreMigrationTask1Done.ToString());
            dict.Add(hqinq.shshk(899), MFAEnabled_GenericTOTPAuthenticator.ToString());
            dict.Add(hqinq.shshk(95), MFAEnabled_Yubikey.ToString());
            dict.Add(hqinq.shshk(74), MFAEnabled_Duo.ToString());
            dict.Add(hqinq.shshk(125), hqinq.shshk(103));
            dict.Add(hqinq.shshk(26), hqinq.shshk(103));
            dict.Add(hqinq.shshk(11), hqinq.shshk(103));

            return dict;
        }

        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Concat(hqinq.shshk(63), DraroTecInstallationGUID, hqinq.shshk(33)));
            sb.Append(string.Format(hqinq.shshk(192), ManagementEndpointEnabled));

            sb.Append(string.Concat(hqinq.shshk(135), IPAddress, hqinq.shshk(187)));
            sb.Append(string.Format(hqinq.shshk(172), Port));


            String certThumbPrintValue = !UseSSL ? hqinq.shshk(338) : CertThumbPrint ?? "";
            sb.Append(string.Concat(hqinq.shshk(349), certThumbPrintValue, hqinq.shshk(332)));

            sb.Append(string.Format(hqinq.shshk(322), UseCompression));
            sb.Append(string.Format(hqinq.shshk(287), LogLevel));
            sb.Append(string.Format(hqinq.shshk(312), Authentication));
            sb.Append(string.Format(hqinq.shshk(467), AuthenticationCachingTime));
            sb.Append(string.Concat(hqinq.shshk(488), LogDirectory, hqinq.shshk(402)));
            sb.Append(string.Concat(hqinq.shshk(445), LogFileName, hqinq.shshk(420)));
            sb.Append(string.Concat(hqinq.shshk(3660), LogSeparator, hqinq.shshk(3704)));
            sb.Append(string.Format(hqinq.shshk(3685), FileLog_Enabled));
            sb.Append(string.Format(hqinq.shshk(3642), FileLog_LogLevel));
            sb.Append(string.Concat(hqinq.shshk(3793), FileLog_LogDirectory, hqinq.shshk(3834)));
            sb.Append(string.Format(hqinq.shshk(3812), EventLog_Enabled));
            sb.Append(string.Format(hqinq.shshk(3713), EventLog_LogLevel));
            sb.Append(string.Concat(hqinq.shshk(3928), EventLog_Separator, hqinq.shshk(3912)));
            sb.Append(string.Format(hqinq.shshk(3961), SysLog_Protocol));
            sb.Append(string.Format(hqinq.shshk(3864), SysLog_Port));
            sb.Append(string.Format(hqinq.shshk(3891), SysLog_Facility));
            sb.Append(string.Format(hqinq.shshk(4042), SysLog_Severity));
            sb.Append(string.Format(hqinq.shshk(3985), FullRequestResponseLogging));
            sb.Append(string.Concat(hqinq.shshk(3154), FullRequestResponseLogDirectory, hqinq.shshk(3184)));
            sb.Append(string.Format(hqinq.shshk(3087), CheckForUpdates));
            sb.Append(string.Format(hqinq.shshk(3110), CheckForUpdatesIncludeBetaVersions));
            sb.Append(string.Format(hqinq.shshk(3227), UseProxy));
            sb.Append(string.Format(hqinq.shshk(3200), UseProxy));
            sb.Append(string.Format(hqinq.shshk(3235), ProxySettings.Port));
            sb.Append(string.Concat(hqinq.shshk(3434), ProxySettings.Username, hqinq.shshk(3347)));
            sb.Append(hqinq.shshk(3385));

            sb.Append(string.Format(hqinq.shshk(3574), VersionToSkip));
            sb.Append(string.Concat(hqinq.shshk(3477), WorkerAccountSettings.Username, hqinq.shshk(3506)));
            sb.Append(hqinq.shshk(2640));

            sb.Append(string.Concat(hqinq.shshk(2561), UserInterfaceLanguage, hqinq.shshk(2601)));
            sb.Append(string.Format(hqinq.shshk(2766), BlockIPsAfterUnsuccessfulLogins));
            sb.Append(string.Format(hqinq.shshk(2697), BlockIPsBlockingTimeOfIPs));
            sb.Append(string.Format(hqinq.shshk(2892), BlockIPsNumberOfLoginAttempts));
            sb.Append(string.Format(hqinq.shshk(2827), BlockIPsFailedLoginsTimeFrame));
            sb.Append(string.Format(hqinq.shshk(3014), V2CertificateUpgradeDone));
            sb.Append(string.Concat(hqinq.shshk(2959), SysLog_Target, hqinq.shshk(3002)));
            sb.Append(string.Format(hqinq.shshk(2982), GatewayImplementation));
            sb.Append(string.Format(hqinq.shshk(2121), GatewayEnabled));
            sb.Append(string.Concat(hqinq.shshk(2068), GatewayIPAddress, hqinq.shshk(2049)));
            sb.Append(string.Format(hqinq.shshk(2091), GatewayPort));
            sb.Append(string.Format(hqinq.shshk(2240), GatewayUseCompression));
            sb.Append(string.Format(hqinq.shshk(2205), GatewayKeyLength));
            sb.Append(hqinq.shshk(2216));
            sb.Append(String.Join(hqinq.shshk(2380), LocalHostRepresentations));
            sb.Append(hqinq.shshk(2378));
            sb.Append(string.Format(hqinq.shshk(2415), GatewayOnlyAllowDradaVikAsClient));
            sb.Append(string.Format(hqinq.shshk(2342), GatewayTimeout));
            sb.Append(string.Format(hqinq.shshk(2499), GatewayMaxConnections));
            sb.Append(string.Format(hqinq.shshk(2446), GatewayBlockIPsAfterUnsuccessfulLogins));
            sb.Append(string.Format(hqinq.shshk(5755), GatewayBlockingTimeOfIPs));
            sb.Append(string.Format(hqinq.shshk(5632), GatewayNumberOfLoginAttempts));
            sb.Append(string.Format(hqinq.shshk(5825), GatewayFailedLoginsTimeFrame));
            sb.Append(string.Format(hqinq.shshk(5814), DocumentStoreEnabled));
            sb.Append(string.Concat(hqinq.shshk(5959), DocumentStoreRootFolder, hqinq.shshk(5997)));
            sb.Append(string.Format(hqinq.shshk(5904), DocumentStoreNumberOfBackups));
            sb.Append(string.Format(hqinq.shshk(6097), DocumentStoreACLEnabled));
            sb.Append(string.Format(hqinq.shshk(6040), DocumentStoreMFAMode));
            sb.Append(string.Format(hqinq.shshk(6057), DocumentStoreACLEnabled));
            sb.Append(string.Format(hqinq.shshk(5904), DocumentStoreNumberOfBackups));
            sb.Append(string.Format(hqinq.shshk(5216), MFAEnabled_GenericTOTPAuthenticator));
            sb.Append(string.Format(hqinq.shshk(5331), MFAEnabled_Yubikey));
            sb.Append(string.Format(hqinq.shshk(5348), MFAEnabled_Duo));
            sb.Append(hqinq.shshk(5249));
            sb.Append(hqinq.shshk(5447));
            sb.Append(hqinq.shshk(5399));

            return sb.ToString();
        }

        public String RemovePreamble(String str)
        {
            Byte[] bOrderMark = Encoding.UTF8.GetPreamble();
            string zeroWidthNoBreakSpace= Encoding.UTF8.GetString(bOrderMark, 0, bOrderMark.Length);
            if (!string.IsNullOrEmpty(str) && str.StartsWith(zeroWidthNoBreakSpace, StringComparison.Ordinal))
            {
                return str.Remove(0, zeroWidthNoBreakSpace.Length);
            }
            return str;
        }
    }
}
