/*
 * Holds a server's settings as public properties with defaults, and renders them three ways:
 * indented text (ToString), a string dictionary (ToData) and an XML fragment (ToXml). Every label,
 * key, format template and tag comes from a numbered StringTable lookup, and each of the three
 * methods lists the properties in its own fixed order. Loading, saving and applying are abstract
 * and left to subclasses. The installation identifier is the one property checked on assignment: a
 * value that does not match a table pattern is dropped. RemovePreamble strips a leading UTF-8 byte
 * order mark from text and does not touch the settings.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// Concrete subclasses inherit every default below and must implement Load, Save and Apply.
    /// </summary>
    public abstract class BradeVanConfigBase
    {
        public const string uninitializedInstallationID = "(uninitialized)";
        /// <summary>
        /// Nothing in this class calls Load, Save or Apply, so each subclass decides when they run
        /// and what they read or write.
        /// </summary>
        public abstract void Load();
        public abstract void Save();
        public abstract void Apply();

        /// <summary>
        /// Backing field of DraroTecInstallationGUID. It starts as a table string, and the setter
        /// below is the only code here that changes it.
        /// </summary>
        private string installationGuid = StringTable.Get(12487);

        public string DraroTecInstallationGUID
        {
            
            get
            {
                
                return installationGuid;
            }
            set
            {
                // The value is assigned only when it matches the table pattern. Any other value is
                // dropped with no exception, so the previous identifier stays in place. A null
                // value reaches Regex.IsMatch, which throws ArgumentNullException.
                if(Regex.IsMatch(value, StringTable.Get(9856))) { installationGuid = value; }
            }
        }

        public bool ManagementEndpointEnabled { get; set; } = true;

        public string IPAddress { get; set; } = StringTable.Get(12535);

        public int Port { get; set; } = 54899;

        public bool UseSSL { get; set; } = true;

        public bool UseCompression { get; set; } = false;

        public bool Authentication { get; set; } = true;

        public int AuthenticationCachingTime { get; set; } = 5;

        /// <summary>
        /// Empty by default, and the setter stores any value, including null. Each serializer
        /// writes an empty string for a null thumbprint and leaves the thumbprint out entirely when
        /// UseSSL is false.
        /// </summary>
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

        /// <summary>
        /// LogDirectory and FileLog_LogDirectory start from the same table string, and so do the
        /// three separators. They are separate properties afterwards, so changing one leaves the
        /// others as they were.
        /// </summary>
        public string LogDirectory { get; set; } = StringTable.Get(12525);
        public string LogFileName { get; set; } = "";
        public string LogSeparator { get; set; } = StringTable.Get(12438);

        public bool FileLog_Enabled { get; set; } = false;
        public int FileLog_LogLevel { get; set; } = 2;
        public string FileLog_LogFileName { get; set; } = "";
        public string FileLog_LogDirectory { get; set; } = StringTable.Get(12525);
        public string FileLog_Separator { get; set; } = StringTable.Get(12438);

        public bool EventLog_Enabled { get; set; } = true;
        public int EventLog_LogLevel { get; set; } = 2;
        public string EventLog_Separator { get; set; } = StringTable.Get(12438);

        public bool SysLog_Enabled { get; set; } = false;
        public int SysLog_Protocol { get; set; } = 0;
        public string SysLog_Target { get; set; } = "";
        public int SysLog_Port { get; set; } = 514;
        public int SysLog_Facility { get; set; } = 0;
        public int SysLog_Severity { get; set; } = 3;
        public bool FullRequestResponseLogging { get; set; } = false;
        public string FullRequestResponseLogDirectory { get; set; } = StringTable.Get(12436);
        public bool CheckForUpdates { get; set; } = true;
        public bool CheckForUpdatesIncludeBetaVersions { get; set; } = false;
        public string UserInterfaceLanguage { get; set; } = StringTable.Get(12434);
        public bool UseProxy { get; set; } = false;
        /// <summary>
        /// Each instance gets its own ProxySettings and WorkerAccountSettings. The setters accept
        /// null, but ToString, ToData and ToXml read members through these objects without a null
        /// check, so a null here makes them throw NullReferenceException.
        /// </summary>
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

        /// <summary>
        /// GatewayHostKey and GatewayFingerprint are held here only. None of ToString, ToData or
        /// ToXml writes them.
        /// </summary>
        public string GatewayHostKey { get; set; } = "";
        public string GatewayFingerprint { get; set; } = "";
        public int GatewayKeyLength { get; set; } = 1024;


        /// <summary>
        /// Each instance gets a new list seeded with three table strings; the first uses the same
        /// table entry as the IPAddress default. The serializers join the items with a table
        /// separator, and an empty list yields an empty joined string.
        /// </summary>
        public List<string> LocalHostRepresentations { get; set; } = new List<string>(new string[] {StringTable.Get(12535), StringTable.Get(12433), StringTable.Get(12423) });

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
        /// <summary>
        /// None of the three serializers writes the Duo integration key, secret key or host. The
        /// dictionary and XML outputs end with fixed table strings instead, and the text output
        /// ends with label-only entries.
        /// </summary>
        public string MFADuo_IntegrationKey { get; set; } = "";
        public string MFADuo_SecretKey { get; set; } = "";
        public string MFADuo_Host { get; set; } = "";

        /// <summary>
        /// Both IDs are parsed once, when the type is first used. If a table string is not a valid
        /// GUID, Guid.Parse throws FormatException and type initialisation fails.
        /// </summary>
        public static readonly Guid APP_ID = Guid.Parse(StringTable.Get(5425));
        public static readonly Guid CONFIG_TOOL_APP_ID = Guid.Parse(StringTable.Get(5578));

        /// <summary>
        /// Builds one entry per setting, each starting with indent and ending with offset, so
        /// offset acts as the line terminator and indent as the left margin. Plain strings are
        /// placed with string.Concat after a table label. Booleans and numbers go through
        /// string.Format with a table template that receives indent, value and offset as arguments
        /// 0, 1 and 2. Those templates must therefore place all three themselves, or the margin and
        /// terminator go missing for that entry.
        /// </summary>
        public string ToString(string offset, string indent = "")
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Concat(indent, StringTable.Get(12651), DraroTecInstallationGUID, offset));
            sb.Append(string.Format(StringTable.Get(12557), indent, ManagementEndpointEnabled, offset));
            sb.Append(string.Concat(indent, StringTable.Get(12582), IPAddress, offset));
            sb.Append(string.Format(StringTable.Get(12762), indent, Port, offset));
            // With UseSSL false, a fixed table string is written instead of the thumbprint. With
            // UseSSL true, the thumbprint is written, or nothing when it is null. ToData and ToXml
            // make the same choice.
            sb.Append(string.Concat(indent, StringTable.Get(12744), !UseSSL ? StringTable.Get(12792) : CertThumbPrint ?? "", offset));
            sb.Append(string.Format(StringTable.Get(12786), indent, UseCompression, offset));
            sb.Append(string.Format(StringTable.Get(12696), indent, Authentication, offset));
            sb.Append(string.Format(StringTable.Get(12735), indent, AuthenticationCachingTime, offset));
            sb.Append(string.Concat(indent, StringTable.Get(15958), LogDirectory, offset));
            sb.Append(string.Concat(indent, StringTable.Get(15995), LogFileName, offset));
            sb.Append(string.Concat(indent, StringTable.Get(15895), LogSeparator, offset));
            sb.Append(string.Format(StringTable.Get(15875), indent, FileLog_Enabled, offset));
            sb.Append(string.Format(StringTable.Get(15911), indent, FileLog_LogLevel, offset));
            sb.Append(string.Concat(indent, StringTable.Get(16072), FileLog_LogDirectory, offset));
            sb.Append(string.Format(StringTable.Get(16117), indent, EventLog_Enabled, offset));
            sb.Append(string.Format(StringTable.Get(16027), indent, EventLog_LogLevel, offset));
            sb.Append(string.Concat(indent, StringTable.Get(16062), EventLog_Separator, offset));
            sb.Append(string.Format(StringTable.Get(16046), indent, SysLog_Protocol, offset));
            sb.Append(string.Format(StringTable.Get(16217), indent, SysLog_Port, offset));
            sb.Append(string.Format(StringTable.Get(16252), indent, SysLog_Facility, offset));
            sb.Append(string.Format(StringTable.Get(16227), indent, SysLog_Severity, offset));
            sb.Append(string.Format(StringTable.Get(16188), indent, FullRequestResponseLogging, offset));
            sb.Append(string.Concat(indent, StringTable.Get(16342), FullRequestResponseLogDirectory, offset));
            sb.Append(string.Format(StringTable.Get(16372), indent, CheckForUpdates, offset));
            sb.Append(string.Format(StringTable.Get(16283), indent, CheckForUpdatesIncludeBetaVersions, offset));
            sb.Append(string.Format(StringTable.Get(16301), indent, UseProxy, offset));
            sb.Append(string.Concat(indent, StringTable.Get(15449), ProxySettings.Hostname, offset));
            sb.Append(string.Format(StringTable.Get(15485), indent, ProxySettings.Port, offset));
            sb.Append(string.Concat(indent, StringTable.Get(15384), ProxySettings.Username, offset));
            // This entry has a label, indent and offset but no property value.
            sb.Append(string.Concat(indent, StringTable.Get(15361), offset));
            sb.Append(string.Format(StringTable.Get(15577), indent, VersionToSkip, offset));
            sb.Append(string.Concat(indent, StringTable.Get(15614), WorkerAccountSettings.Username, offset));
            sb.Append(string.Concat(indent, StringTable.Get(15519), UserInterfaceLanguage, offset));
            sb.Append(string.Format(StringTable.Get(15495), indent, BlockIPsAfterUnsuccessfulLogins, offset));
            sb.Append(string.Format(StringTable.Get(15706), indent, BlockIPsBlockingTimeOfIPs, offset));
            sb.Append(string.Format(StringTable.Get(15735), indent, BlockIPsNumberOfLoginAttempts, offset));
            sb.Append(string.Format(StringTable.Get(15628), indent, BlockIPsFailedLoginsTimeFrame, offset));
            sb.Append(string.Format(StringTable.Get(15653), indent, V2CertificateUpgradeDone, offset));
            // SysLog_Target is written here, after the login-blocking entries, rather than beside
            // the other syslog settings. ToData and ToXml put it in the same place.
            sb.Append(string.Concat(indent, StringTable.Get(15809), SysLog_Target, offset));
            sb.Append(string.Format(StringTable.Get(15852), indent, GatewayImplementation, offset));
            sb.Append(string.Format(StringTable.Get(15767), indent, GatewayEnabled, offset));
            sb.Append(string.Concat(indent, StringTable.Get(15796), GatewayIPAddress, offset));
            sb.Append(string.Format(StringTable.Get(15777), indent, GatewayPort, offset));
            sb.Append(string.Format(StringTable.Get(14917), indent, GatewayUseCompression, offset));
            sb.Append(string.Format(StringTable.Get(14955), indent, GatewayKeyLength, offset));
            // This entry takes three appends: indent and label, then the list joined with a table
            // separator, then a closing table string and offset. For items a, b and c the middle
            // part is a, separator, b, separator, c. An empty list leaves the label and the
            // closing string side by side.
            sb.Append(string.Concat(indent, StringTable.Get(14856)));
            sb.Append(string.Join(StringTable.Get(14892), LocalHostRepresentations));
            sb.Append(string.Concat(StringTable.Get(14890), offset));
            sb.Append(string.Format(StringTable.Get(14888), indent, GatewayOnlyAllowDradaVikAsClient, offset));
            sb.Append(string.Format(StringTable.Get(15103), indent, GatewayTimeout, offset));
            sb.Append(string.Format(StringTable.Get(15077), indent, GatewayMaxConnections, offset));
            sb.Append(string.Format(StringTable.Get(14978), indent, GatewayBlockIPsAfterUnsuccessfulLogins, offset));
            sb.Append(string.Format(StringTable.Get(15184), indent, GatewayBlockingTimeOfIPs, offset));
            sb.Append(string.Format(StringTable.Get(15212), indent, GatewayNumberOfLoginAttempts, offset));
            sb.Append(string.Format(StringTable.Get(15108), indent, GatewayFailedLoginsTimeFrame, offset));
            sb.Append(string.Format(StringTable.Get(15320), indent, DocumentStoreEnabled, offset));
            sb.Append(string.Concat(indent, StringTable.Get(15352), DocumentStoreRootFolder, offset));
            sb.Append(string.Format(StringTable.Get(15262), indent, DocumentStoreNumberOfBackups, offset));
            sb.Append(string.Format(StringTable.Get(15286), indent, DocumentStoreACLEnabled, offset));
            sb.Append(string.Format(StringTable.Get(14421), indent, DocumentStoreMFAMode, offset));
            sb.Append(string.Format(StringTable.Get(14453), indent, DocumentStoreMigrationTask1Done, offset));
            sb.Append(string.Format(StringTable.Get(14344), indent, MFAEnabled_GenericTOTPAuthenticator, offset));
            sb.Append(string.Format(StringTable.Get(14555), indent, MFAEnabled_Yubikey, offset));
            sb.Append(string.Format(StringTable.Get(14589), indent, MFAEnabled_Duo, offset));
            // The last three entries hold only indent and a table string, with no property value
            // and no offset. They therefore end the text without the terminator that earlier
            // entries get.
            sb.Append(string.Concat(indent, StringTable.Get(14563)));
            sb.Append(string.Concat(indent, StringTable.Get(14465)));
            sb.Append(string.Concat(indent, StringTable.Get(14498)));

            return sb.ToString();
        }

        /// <summary>
        /// Passes a table string as offset and keeps the default empty indent, so every entry
        /// starts at column zero.
        /// </summary>
        public override String ToString()
        {
           
            String offset = StringTable.Get(1724);
            return ToString(offset);
        }

        /// <summary>
        /// Returns the settings as string pairs keyed by table strings. Dictionary.Add throws
        /// ArgumentException on a repeated key, so every key string must be distinct, and a new
        /// setting needs a key not already used here. Booleans become True or False and numbers
        /// their ToString text. String properties go in unchanged, so a null value stays null.
        /// </summary>
        public Dictionary<string, string> ToData()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add(StringTable.Get(1723), DraroTecInstallationGUID);
            dict.Add(StringTable.Get(1887), ManagementEndpointEnabled.ToString());
            dict.Add(StringTable.Get(1861), IPAddress);
            dict.Add(StringTable.Get(1915), Port.ToString());
            // As in ToString, the thumbprint is written only when UseSSL is true, with an empty
            // string for null.
            dict.Add(StringTable.Get(1908), !UseSSL ? StringTable.Get(1900) : CertThumbPrint ?? "");
            dict.Add(StringTable.Get(1894), UseCompression.ToString());
            dict.Add(StringTable.Get(1817), Authentication.ToString());
            dict.Add(StringTable.Get(1801), AuthenticationCachingTime.ToString());
            dict.Add(StringTable.Get(1846), LogDirectory);
            dict.Add(StringTable.Get(1826), LogFileName);
            dict.Add(StringTable.Get(1999), LogSeparator);
            dict.Add(StringTable.Get(2045), FileLog_Enabled.ToString());
            dict.Add(StringTable.Get(2026), FileLog_LogLevel.ToString());
            dict.Add(StringTable.Get(1944), FileLog_LogDirectory);
            dict.Add(StringTable.Get(1927), EventLog_Enabled.ToString());
            dict.Add(StringTable.Get(1974), EventLog_LogLevel.ToString());
            dict.Add(StringTable.Get(1958), EventLog_Separator);
            dict.Add(StringTable.Get(1112), SysLog_Protocol.ToString());
            dict.Add(StringTable.Get(1100), SysLog_Port.ToString());
            dict.Add(StringTable.Get(1148), SysLog_Facility.ToString());
            dict.Add(StringTable.Get(1132), SysLog_Severity.ToString());
            dict.Add(StringTable.Get(1042), FullRequestResponseLogging.ToString());
            dict.Add(StringTable.Get(1081), FullRequestResponseLogDirectory);
            dict.Add(StringTable.Get(1241), CheckForUpdates.ToString());
            dict.Add(StringTable.Get(1225), CheckForUpdatesIncludeBetaVersions.ToString());
            dict.Add(StringTable.Get(1252), UseProxy.ToString());
            dict.Add(StringTable.Get(1181), ProxySettings.Hostname);
            dict.Add(StringTable.Get(1155), ProxySettings.Port.ToString());
            dict.Add(StringTable.Get(1195), ProxySettings.Username);
            // The value here is a fixed table string, not a property.
            dict.Add(StringTable.Get(1362), StringTable.Get(1405));
            dict.Add(StringTable.Get(1389), VersionToSkip.ToString());
            dict.Add(StringTable.Get(1311), WorkerAccountSettings.Username);

            dict.Add(StringTable.Get(1342), UserInterfaceLanguage);
            dict.Add(StringTable.Get(1320), BlockIPsAfterUnsuccessfulLogins.ToString());
            dict.Add(StringTable.Get(1480), BlockIPsBlockingTimeOfIPs.ToString());
            dict.Add(StringTable.Get(1518), BlockIPsNumberOfLoginAttempts.ToString());
            dict.Add(StringTable.Get(1424), BlockIPsFailedLoginsTimeFrame.ToString());
            dict.Add(StringTable.Get(1458), SysLog_Target);
            dict.Add(StringTable.Get(1443), GatewayImplementation.ToString());
            dict.Add(StringTable.Get(599), GatewayEnabled.ToString());
            dict.Add(StringTable.Get(577), GatewayIPAddress);
            dict.Add(StringTable.Get(620), GatewayPort.ToString());
            dict.Add(StringTable.Get(541), GatewayUseCompression.ToString());
            dict.Add(StringTable.Get(524), GatewayKeyLength.ToString());

            // The list becomes one value. For items x and y the result is x, separator, y; an
            // empty list gives an empty string.
            String localHostRepresentations = String.Join(StringTable.Get(566), LocalHostRepresentations);
            dict.Add(StringTable.Get(564), localHostRepresentations);
            dict.Add(StringTable.Get(733), GatewayOnlyAllowDradaVikAsClient.ToString());
            dict.Add(StringTable.Get(765), GatewayTimeout.ToString());
            dict.Add(StringTable.Get(748), GatewayMaxConnections.ToString());
            dict.Add(StringTable.Get(662), GatewayBlockIPsAfterUnsuccessfulLogins.ToString());
            dict.Add(StringTable.Get(689), GatewayBlockingTimeOfIPs.ToString());
            dict.Add(StringTable.Get(854), GatewayNumberOfLoginAttempts.ToString());
            dict.Add(StringTable.Get(891), GatewayFailedLoginsTimeFrame.ToString());
            dict.Add(StringTable.Get(792), DocumentStoreEnabled.ToString());
            dict.Add(StringTable.Get(773), DocumentStoreRootFolder);
            dict.Add(StringTable.Get(813), DocumentStoreNumberOfBackups.ToString());
            dict.Add(StringTable.Get(974), DocumentStoreACLEnabled.ToString());
            dict.Add(StringTable.Get(1014), DocumentStoreMFAMode.ToString());
            dict.Add(StringTable.Get(995), DocumentStoreMigrationTask1Done.ToString());
            dict.Add(StringTable.Get(899), MFAEnabled_GenericTOTPAuthenticator.ToString());
            dict.Add(StringTable.Get(95), MFAEnabled_Yubikey.ToString());
            dict.Add(StringTable.Get(74), MFAEnabled_Duo.ToString());
            // These three keys all get the same fixed table string rather than a property value.
            dict.Add(StringTable.Get(125), StringTable.Get(103));
            dict.Add(StringTable.Get(26), StringTable.Get(103));
            dict.Add(StringTable.Get(11), StringTable.Get(103));

            return dict;
        }

        /// <summary>
        /// Builds an XML fragment by appending one element per setting. String properties pass
        /// through SecurityElement.Escape, which turns &lt;, &gt;, &amp;, quote and apostrophe into
        /// entity references; for example, a directory a&amp;b is written as a&amp;amp;b. Booleans
        /// and numbers go straight into single-argument format templates, because their text
        /// contains none of those characters.
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Concat(StringTable.Get(63), DraroTecInstallationGUID, StringTable.Get(33)));
            sb.Append(string.Format(StringTable.Get(192), ManagementEndpointEnabled));

            sb.Append(string.Concat(StringTable.Get(135), SecurityElement.Escape(IPAddress), StringTable.Get(187)));
            sb.Append(string.Format(StringTable.Get(172), Port));


            // The UseSSL choice is made first and the result is then escaped, so the thumbprint
            // and the fixed table string are encoded the same way.
            String certThumbPrintValue = !UseSSL ? StringTable.Get(338) : CertThumbPrint ?? "";
            sb.Append(string.Concat(StringTable.Get(349), SecurityElement.Escape(certThumbPrintValue), StringTable.Get(332)));

            sb.Append(string.Format(StringTable.Get(322), UseCompression));
            // LogLevel is written here, although ToString and ToData leave it out.
            sb.Append(string.Format(StringTable.Get(287), LogLevel));
            sb.Append(string.Format(StringTable.Get(312), Authentication));
            sb.Append(string.Format(StringTable.Get(467), AuthenticationCachingTime));
            sb.Append(string.Concat(StringTable.Get(488), SecurityElement.Escape(LogDirectory), StringTable.Get(402)));
            sb.Append(string.Concat(StringTable.Get(445), SecurityElement.Escape(LogFileName), StringTable.Get(420)));
            sb.Append(string.Concat(StringTable.Get(3660), SecurityElement.Escape(LogSeparator), StringTable.Get(3704)));
            sb.Append(string.Format(StringTable.Get(3685), FileLog_Enabled));
            sb.Append(string.Format(StringTable.Get(3642), FileLog_LogLevel));
            sb.Append(string.Concat(StringTable.Get(3793), SecurityElement.Escape(FileLog_LogDirectory), StringTable.Get(3834)));
            sb.Append(string.Format(StringTable.Get(3812), EventLog_Enabled));
            sb.Append(string.Format(StringTable.Get(3713), EventLog_LogLevel));
            sb.Append(string.Concat(StringTable.Get(3928), SecurityElement.Escape(EventLog_Separator), StringTable.Get(3912)));
            sb.Append(string.Format(StringTable.Get(3961), SysLog_Protocol));
            sb.Append(string.Format(StringTable.Get(3864), SysLog_Port));
            sb.Append(string.Format(StringTable.Get(3891), SysLog_Facility));
            sb.Append(string.Format(StringTable.Get(4042), SysLog_Severity));
            sb.Append(string.Format(StringTable.Get(3985), FullRequestResponseLogging));
            sb.Append(string.Concat(StringTable.Get(3154), SecurityElement.Escape(FullRequestResponseLogDirectory), StringTable.Get(3184)));
            sb.Append(string.Format(StringTable.Get(3087), CheckForUpdates));
            sb.Append(string.Format(StringTable.Get(3110), CheckForUpdatesIncludeBetaVersions));
            sb.Append(string.Format(StringTable.Get(3227), UseProxy));
            // The escaped hostname is placed by a single-argument format template rather than by
            // an opening string, value and closing string.
            sb.Append(string.Format(StringTable.Get(3200), SecurityElement.Escape(ProxySettings.Hostname)));
            sb.Append(string.Format(StringTable.Get(3235), ProxySettings.Port));
            sb.Append(string.Concat(StringTable.Get(3434), SecurityElement.Escape(ProxySettings.Username), StringTable.Get(3347)));
            // This table string is appended with no property value. The same happens after the
            // worker username and at the end of the method.
            sb.Append(StringTable.Get(3385));

            sb.Append(string.Format(StringTable.Get(3574), VersionToSkip));
            sb.Append(string.Concat(StringTable.Get(3477), SecurityElement.Escape(WorkerAccountSettings.Username), StringTable.Get(3506)));
            sb.Append(StringTable.Get(2640));

            sb.Append(string.Concat(StringTable.Get(2561), SecurityElement.Escape(UserInterfaceLanguage), StringTable.Get(2601)));
            sb.Append(string.Format(StringTable.Get(2766), BlockIPsAfterUnsuccessfulLogins));
            sb.Append(string.Format(StringTable.Get(2697), BlockIPsBlockingTimeOfIPs));
            sb.Append(string.Format(StringTable.Get(2892), BlockIPsNumberOfLoginAttempts));
            sb.Append(string.Format(StringTable.Get(2827), BlockIPsFailedLoginsTimeFrame));
            sb.Append(string.Format(StringTable.Get(3014), V2CertificateUpgradeDone));
            sb.Append(string.Concat(StringTable.Get(2959), SecurityElement.Escape(SysLog_Target), StringTable.Get(3002)));
            sb.Append(string.Format(StringTable.Get(2982), GatewayImplementation));
            sb.Append(string.Format(StringTable.Get(2121), GatewayEnabled));
            sb.Append(string.Concat(StringTable.Get(2068), SecurityElement.Escape(GatewayIPAddress), StringTable.Get(2049)));
            sb.Append(string.Format(StringTable.Get(2091), GatewayPort));
            sb.Append(string.Format(StringTable.Get(2240), GatewayUseCompression));
            sb.Append(string.Format(StringTable.Get(2205), GatewayKeyLength));
            sb.Append(StringTable.Get(2216));
            // Escape runs on the whole joined string, so the separator is encoded too if it
            // contains any of the reserved characters.
            sb.Append(SecurityElement.Escape(String.Join(StringTable.Get(2380), LocalHostRepresentations)));
            sb.Append(StringTable.Get(2378));
            sb.Append(string.Format(StringTable.Get(2415), GatewayOnlyAllowDradaVikAsClient));
            sb.Append(string.Format(StringTable.Get(2342), GatewayTimeout));
            sb.Append(string.Format(StringTable.Get(2499), GatewayMaxConnections));
            sb.Append(string.Format(StringTable.Get(2446), GatewayBlockIPsAfterUnsuccessfulLogins));
            sb.Append(string.Format(StringTable.Get(5755), GatewayBlockingTimeOfIPs));
            sb.Append(string.Format(StringTable.Get(5632), GatewayNumberOfLoginAttempts));
            sb.Append(string.Format(StringTable.Get(5825), GatewayFailedLoginsTimeFrame));
            sb.Append(string.Format(StringTable.Get(5814), DocumentStoreEnabled));
            sb.Append(string.Concat(StringTable.Get(5959), SecurityElement.Escape(DocumentStoreRootFolder), StringTable.Get(5997)));
            sb.Append(string.Format(StringTable.Get(5904), DocumentStoreNumberOfBackups));
            sb.Append(string.Format(StringTable.Get(6097), DocumentStoreACLEnabled));
            sb.Append(string.Format(StringTable.Get(6040), DocumentStoreMFAMode));
            sb.Append(string.Format(StringTable.Get(6057), DocumentStoreMigrationTask1Done));
            sb.Append(string.Format(StringTable.Get(5216), MFAEnabled_GenericTOTPAuthenticator));
            sb.Append(string.Format(StringTable.Get(5331), MFAEnabled_Yubikey));
            sb.Append(string.Format(StringTable.Get(5348), MFAEnabled_Duo));
            sb.Append(StringTable.Get(5249));
            sb.Append(StringTable.Get(5447));
            sb.Append(StringTable.Get(5399));

            return sb.ToString();
        }

        /// <summary>
        /// The UTF-8 preamble is decoded to get the string form of the mark, the single character
        /// U+FEFF. The check uses ordinal comparison because culture-sensitive comparisons can
        /// treat this zero-width character as ignorable and match strings that do not start with
        /// it. Null and empty input are returned unchanged.
        /// </summary>
        public String RemovePreamble(String str)
        {
            Byte[] byteOrderMark = Encoding.UTF8.GetPreamble();
            string zeroWidthNoBreakSpace= Encoding.UTF8.GetString(byteOrderMark, 0, byteOrderMark.Length);
            if (!string.IsNullOrEmpty(str) && str.StartsWith(zeroWidthNoBreakSpace, StringComparison.Ordinal))
            {
                // Removes only the length of one decoded mark. For example, U+FEFF followed by
                // <a/> returns <a/>, and a string starting with two marks keeps the second one.
                return str.Remove(0, zeroWidthNoBreakSpace.Length);
            }
            return str;
        }
    }
}
