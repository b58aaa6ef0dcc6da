using Newtonsoft.Json;
using CytaTro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// This class represents the request that will be processed by DraroTec. Changes to this class must
    /// be paired with updates to the request callback entry-point AND support on the receiving end.
    /// Changes that cannot be supported with conditionals must result in a change to ContractVersion and Client/Server
    /// Contract versioning.
    /// </summary>
    public class DraroTecRequest
    {
        public Guid RequestID { get; set; }

        public string GatewayHostname { get; set; }

        public int GatewayPort { get; set; }

        public string GatewayUsername { get; set; }

        /// <summary>
        /// ToXml strips this element by its literal name, so renaming the property needs that
        /// string updated too.
        /// </summary>
        [OverwriteValue(HiddenText)]
        public string GatewayPassword { get; set; }

        public string DestinationHostnames { get; set; }

        public string DestinationUsername { get; set; }

        /// <summary>
        /// ToXml strips this element by its literal name, so renaming the property needs that
        /// string updated too.
        /// </summary>
        [OverwriteValue(HiddenText)]
        public string DestinationPassword { get; set; }

        public string ManagementModuleID { get; set; }

        public string RequestCommand { get; set; }

        public SerializableDictionary<string, string> RequestArguments { get; set; }

        public List<string> SensitiveRequestArgumentKeys { get; set; }

        public long RequestMaxRecords { get; set; }

        public long RequestRecordOffset { get; set; }

        public string EndpointAction { get; set; }

        public string EndpointVerb { get; set; }

        public bool LocalExecution { get; set; }

        public string RequestUsername { get; set; }

        public string ClientIP { get; set; }

        public int ContractVersion { get; set; }

        /// <summary>
        /// NOT SERIALIZED
        /// Client-side timeout (in milliseconds) before this request is abandoned. Defaults to 60 seconds.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public int ClientTimeoutInMs { get; set; } = 60000;

        public bool TrackRunningServerCall { get; set; }

        public string ForceDestinationHost { get; set; }

        public string FailoverHosts { get; set; }

        public int FailoverHostIndex { get; set; }


        /// <summary>
        /// NOT SERIALIZED.
        /// </summary>
        [XmlIgnore]
        public object ServerContext { get; set; }

        /// <summary>
        /// Constructs a DraroTecRequest instance with all members initialized to a default value (no nulls).
        /// </summary>
        public DraroTecRequest()
        {
            // A fresh ID on each construction. Clone also sets its own new ID.
            RequestID = Guid.NewGuid();

            GatewayHostname = string.Empty;
            GatewayPort = 0;
            GatewayUsername = string.Empty;
            GatewayPassword = string.Empty;
            DestinationHostnames = string.Empty;
            DestinationUsername = string.Empty;
            DestinationPassword = string.Empty;
            ManagementModuleID = string.Empty;

            RequestCommand = string.Empty;
            RequestArguments = new SerializableDictionary<string, string>();
            SensitiveRequestArgumentKeys = new List<string>();
            RequestMaxRecords = 0;
            RequestRecordOffset = 0;
            EndpointAction = "managementendpoint";
            EndpointVerb = "post";
            RequestUsername = "[not provided]";
            // Runs a DNS lookup on every construction, including Clone, which then overwrites the
            // value.
            ClientIP = GetIP();
            ContractVersion = 1;
            FailoverHostIndex = 0;
        }

        /// <summary>
        /// Gives the copy a new RequestID. Without sanitize, RequestArguments and
        /// SensitiveRequestArgumentKeys are shared with the original, so changes to either show up
        /// in both. ServerContext is not copied.
        /// </summary>
        public static DraroTecRequest Clone(DraroTecRequest original, bool sanitize = false)
        {
            var clone = new DraroTecRequest()
            {
                RequestID = Guid.NewGuid(),

                GatewayHostname = original.GatewayHostname,
                GatewayPassword = original.GatewayPassword,
                GatewayPort = original.GatewayPort,
                GatewayUsername = original.GatewayUsername,
                DestinationHostnames = original.DestinationHostnames,
                DestinationPassword = original.DestinationPassword,
                DestinationUsername = original.DestinationUsername,
                ManagementModuleID = original.ManagementModuleID,
                RequestCommand = original.RequestCommand,
                RequestArguments = sanitize ? SanitizeRequestArguments(original.RequestArguments, original.SensitiveRequestArgumentKeys) : original.RequestArguments,
                SensitiveRequestArgumentKeys = original.SensitiveRequestArgumentKeys,
                RequestMaxRecords = original.RequestMaxRecords,
                RequestRecordOffset = original.RequestRecordOffset,
                EndpointAction = original.EndpointAction,
                EndpointVerb = original.EndpointVerb,
                LocalExecution = original.LocalExecution,
                RequestUsername = original.RequestUsername,
                ClientIP = original.ClientIP,
                ContractVersion = original.ContractVersion,
                ClientTimeoutInMs = original.ClientTimeoutInMs,
                TrackRunningServerCall = original.TrackRunningServerCall,
                ForceDestinationHost = original.ForceDestinationHost,
                FailoverHosts = original.FailoverHosts,
                FailoverHostIndex = original.FailoverHostIndex
            };

            // SanitizeRequestArguments only covers the arguments; the password members are
            // overwritten separately here.
            if (sanitize)
            {
                // Make sure sensitive variables are sanitized within the response object.
                SharedUtils.OverwriteSensitiveProperties(clone);
            }

            return clone;
        }

        public void AddSensitiveRequestArgument(string key, string value)
        {
            // A key already in RequestArguments makes Add throw. By then the key has already been
            // added to SensitiveRequestArgumentKeys.
            SensitiveRequestArgumentKeys.Add(key);
            RequestArguments.Add(key, value);
        }

        /// <summary>
        /// Deserialize an XML string into a DraroTecRequest instance.
        /// </summary>
        /// <param name="xml">The serialized XML request.</param>
        /// <returns>A new request instance.</returns>
        public static DraroTecRequest FromXml(string xml)
        {
            return SharedUtils.Deserialize<DraroTecRequest>(xml);
        }

        /// <summary>
        /// Serialize this request instance into an XML document.
        /// </summary>
        /// <returns>The serialized XML string.</returns>
        public string ToXml()
		{
			// NOTE:  For the string literals passed to Strip() below to remain in synch with the actual member variable name
			//        for identifiers, both the string literal AND the member variables need to be synchronized if either changes.
			return Strip(Strip(SharedUtils.Serialize(this), "GatewayPassword"), "DestinationPassword");
        }

        /// <summary>
        /// Gets the local hosts IP.
        /// </summary>
        /// <returns>The local hosts IP address.</returns>
        private static string GetIP()
        {
            try
            {
                
                // Looks up the local host's addresses and returns the first IPv4 one. IPv6-only
                // hosts and lookup failures give "?".
                foreach (IPAddress ip in Dns.GetHostEntry(string.Empty).AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return ip.ToString();
                    }
                }
            }
            catch(System.Exception)
            {
                // ignored
            }

            return "?";
        }

        public override string ToString()
        {
            // Argument values are sanitized and cut to 250 characters. The password members are
            // never written.
            var arguments = SanitizeRequestArguments(new Dictionary<string, string>(RequestArguments), SensitiveRequestArgumentKeys).Select(
               pair =>
               {
                   return pair.Key + ": " + Truncate(pair.Value, 250);
               });

            return new StringBuilder()
                .AppendFormat("{0}: {1} | ", "RequestID", RequestID).AppendFormat("{0}: {1} | ", "ManagementModuleID", ManagementModuleID).AppendFormat("{0}: {1} | ", "RequestCommand", RequestCommand)
                .AppendFormat("{0}: {1} | ", "RequestUsername", RequestUsername).AppendFormat("{0}: {1} | ", "ClientIP", ClientIP).AppendFormat("{0}: {1} | ", "DestinationHostnames", DestinationHostnames)
                .AppendFormat("{0}: {1} | ", "DestinationUsername", DestinationUsername).AppendFormat("{0}: {1} | ", "GatewayUsername", GatewayUsername).AppendFormat("Arguments {{ {0} }}", string.Join(", ", arguments)).ToString();
        }

        /// <summary>
        /// A key matches if any predicate is true. "Password" matches anywhere in the key, ignoring
        /// case, so "AdminPASSWORD" and "passwordHint" are both hidden. The one exception is the
        /// exact, case-sensitive key LockdownAllowPasswordsInWebPage.
        /// </summary>
        private static readonly IEnumerable<Func<KeyValuePair<string, string>, bool>> RequestArgumentFilters = new List<Func<KeyValuePair<string, string>, bool>>
        {
            // General filters, not specific to DraroTec
            pair => pair.Key.IndexOf("Password",      StringComparison.InvariantCultureIgnoreCase) > -1 && pair.Key != "LockdownAllowPasswordsInWebPage",

            // DraroTec-specific filters
            pair => pair.Key.IndexOf("DocumentContent", StringComparison.InvariantCultureIgnoreCase) > -1,
            pair => pair.Key == "YubiKey_ApiKey",
            pair => pair.Key == "YubiKey_Secret",
        };

        /// <summary>
        /// Replaces the content of a tag with a stripped_away string.
        /// </summary>
        /// <param name="request">The serialized request.</param>
        /// <param name="tag">The tag whose content is replaced.</param>
        /// <returns>The request with the tag content replaced.</returns>
        public static string Strip(string request, string tag)
        {
            // The tag goes into the pattern unescaped, so it must be a plain element name. The
            // lazy match replaces each element separately, e.g.
            // "<GatewayPassword>abc</GatewayPassword>" becomes
            // "<GatewayPassword>(stripped_away)</GatewayPassword>".
            string pattern = string.Format("<{0}>(.*?)</{0}>", tag);
            var replacement = string.Format("<{0}>(stripped_away)</{0}>", tag);
            return Regex.Replace(request, pattern, replacement);
        }

        public static SerializableDictionary<string, string> SanitizeRequestArguments(
            Dictionary<string, string> requestArguments, IEnumerable<string> sensitiveArgumentKeys)
        {
            // A null input gives an empty dictionary rather than null.
            if (requestArguments == null)
            {
                return new SerializableDictionary<string, string>();
            }

            // Works on a copy, so the caller's dictionary keeps its real values. Matching keys
            // stay and only their values become HiddenText.
            var arguments = new Dictionary<string, string>(requestArguments);

            // Listed sensitive keys match exactly and case-sensitively. A null list falls back to
            // the built-in filters alone.
            var predicates = (sensitiveArgumentKeys ?? Enumerable.Empty<string>()).Select(p => { return new Func<KeyValuePair<string, string>, bool>(pair => pair.Key == p); })
                .Union(RequestArgumentFilters);

            // ToList takes a snapshot of the matching keys first, because assigning to a
            // dictionary while enumerating it throws.
            foreach (var key in arguments.Where(pair => predicates.Any(predicate => predicate(pair))).Select(p => p.Key).ToList())
            {
                arguments[key] = DraroTecRequest.HiddenText;
            }

            return new SerializableDictionary<string, string>(arguments);
        }

        public static string Truncate(string value, int maxChars)
        {
            if (value == null)
            {
                // Null passes through unchanged.
                return value;
            }

            // maxChars must not be negative or Substring throws. For example, Truncate("abcdef",
            // 3) gives "abc...", so the result can be up to three characters longer than maxChars.
            return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";
        }

        /// <summary>
        /// Hides a password in the Logs
        /// </summary>
        public const string HiddenText = "[hidden]";

        /// <summary>
        /// Hides error log details that is sent back to the client
        /// </summary>
        public const string ErrorDetailsHeader = "x-error-details";

        public const int AssemblyContractVersion = 2;
    }
}
