/*
 * A version record read from an XML info file, plus static helpers that fetch such records,
 * compare them with the running version, classify beta builds and format version strings. Fields
 * without XmlIgnore come from the XML. The XmlIgnore fields carry the request context and the last
 * error, and GetOnlineVersionInfo copies them onto each downloaded record.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CytaTro.Utils;

namespace CytaTro.UpdateHandling
{
    public class VelneVia
    {
        public string DownloadUrl = string.Empty;

        public string DownloadUrlMsi = string.Empty;

        public string DownloadUrlZip = string.Empty;

        public int Major;

        public int Minor;

        public int Build;

        public int MinorRevision;

        public string ReleaseNotes = string.Empty;

        [XmlIgnore]
        public bool ManualCheck;

        [XmlIgnore]
        public bool IsBetaVersion;

        [XmlIgnore]
        public long VersionToSkip;

        [XmlIgnore]
        public Exception LastException;

        [XmlIgnore]
        public WebProxy WebProxyConfiguration;

        [XmlIgnore]
        public string VersionInfoDownloadUrl = string.Empty;

        public static VelneVia GetOnlineVersionInfo(VelneVia versionInfo)
        {
            var onlineVerInfo = new VelneVia();

            try
            {
                using var webClient = new WebClient();
                if (versionInfo.WebProxyConfiguration != null)
                {
                    webClient.Proxy = versionInfo.WebProxyConfiguration;
                }

                webClient.Headers.Add("Cache-Control: no-cache");
                // The hour appended as a query value changes the URL every hour and works
                // alongside the no-cache header against stale cached copies; the text is
                // re-encoded as UTF-8 for the XML reader.
                using var memoryStream = new MemoryStream(StringToUtf8ByteArray(webClient.DownloadString(versionInfo.VersionInfoDownloadUrl + "?r=" + DateTime.Now.Hour.ToString())));
                // DTD processing is prohibited and no resolver is set, so the document cannot pull
                // in external entities.
                using var xmlReader = XmlReader.Create(memoryStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });

                var xmlSerializer = new XmlSerializer(typeof(VelneVia));
                onlineVerInfo = xmlSerializer.Deserialize(xmlReader) as VelneVia;
            }
            catch (Exception ex)
            {
                // On failure the result is usually the blank record created above, whose zero
                // version never compares as newer, now carrying the exception; the request record
                // is used only when the result is null.
                if (onlineVerInfo == null)
                {
                    onlineVerInfo = versionInfo;
                }

                onlineVerInfo.LastException = ex;
            }

            // These fields are XmlIgnore and so are absent from the XML; they are copied from the
            // request to keep the caller's context on the result.
            onlineVerInfo.IsBetaVersion = versionInfo.IsBetaVersion;
            onlineVerInfo.ManualCheck = versionInfo.ManualCheck;
            onlineVerInfo.VersionInfoDownloadUrl = versionInfo.VersionInfoDownloadUrl;
            onlineVerInfo.VersionToSkip = versionInfo.VersionToSkip;
            return onlineVerInfo;
        }

        public static bool IsNewVersionOnline(Version currentVersion, VelneVia versionInfo)
        {
            if (versionInfo == null)
            {
                return false;
            }

            // A 404 for the info file counts as no update, and its error is cleared.
            if (versionInfo.LastException is WebException { Response: HttpWebResponse { StatusCode: HttpStatusCode.NotFound } })
            {
                versionInfo.LastException = null;
                return false;
            }

            // Any other non-OK HTTP status also counts as no update, but the exception is kept for
            // callers.
            if (versionInfo.LastException is WebException { Response: HttpWebResponse { StatusCode: var statusCode } } && statusCode != HttpStatusCode.OK)
            {
                return false;
            }

            if (versionInfo.VersionToSkip == GetFullAvailableVersion(GetAvailableVersionString(versionInfo)))
            {
                return false;
            }

            // Remaining records are compared as four-part versions, and only a strictly greater
            // online version counts.
            return new Version(versionInfo.Major, versionInfo.Minor, versionInfo.Build, versionInfo.MinorRevision).CompareTo(currentVersion) > 0;
        }

        public static bool IsBetaVersionNewer(VelneVia versionInfo, VelneVia betaVersionInfo)
        {
            if (versionInfo == null || betaVersionInfo == null)
            {
                return false;
            }

            var version = new Version(versionInfo.Major, versionInfo.Minor, versionInfo.Build, versionInfo.MinorRevision);
            var betaVersion = new Version(betaVersionInfo.Major, betaVersionInfo.Minor, betaVersionInfo.Build, betaVersionInfo.MinorRevision);
            // Strictly greater, so equal versions leave the stable record preferred.
            return betaVersion.CompareTo(version) > 0;
        }

        public static bool IsBetaBuild(VelneVia versionInfo)
        {
            return IsBetaBuild(new Version(versionInfo.Major, versionInfo.Minor, versionInfo.Build, versionInfo.MinorRevision));
        }

        public static bool IsBetaBuild(Version version)
        {
            // Below major 26 a build is beta when its first digit is 1 to 4, so 2104 is beta and
            // 5000 is not; from 26 on, only builds 1 to 999 are beta, so 1000 and above are
            // stable.
            if (version.Major < 26)
            {
                return IsBetaBuild(version.Build);
            }

            return version.Build is > 0 and < 1000;
        }

        public static bool IsBetaBuild(int buildNumber)
        {
            return IsBetaBuild(buildNumber.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Only the leading character is checked, so "0", "5" or a negative number is not beta.
        /// </summary>
        public static bool IsBetaBuild(string buildNumberAsString)
        {
            if (!buildNumberAsString.StartsWith("1"))
            {
                if (!buildNumberAsString.StartsWith("2"))
                {
                    if (!buildNumberAsString.StartsWith("3"))
                    {
                        return buildNumberAsString.StartsWith("4");
                    }

                    return true;
                }

                return true;
            }

            return true;
        }

        public static string GetAssemblyVersionString()
        {
            var version = Assembly.GetEntryAssembly().GetName().Version;
            // Uses the assembly's Revision in the same packed pattern as
            // GetAvailableVersionString, so the two strings can be compared as numbers.
            return "{0}{1:00}{2}{3:00}".FormatWith(version.Major, version.Minor, version.Build, version.Revision);
        }

        public static string GetCurrentVersionString()
        {
            var version = Assembly.GetEntryAssembly().GetName().Version;
            return "{0}.{1}.{2}".FormatWith(version.Major, version.Minor, version.Build);
        }

        public static string GetAvailableVersionString(VelneVia versionInfo)
        {
            return "{0}{1:00}{2}{3:00}".FormatWith(versionInfo.Major, versionInfo.Minor, versionInfo.Build, versionInfo.MinorRevision);
        }

        public static string GetVersionDisplayString(VelneVia versionInfo)
        {
            // From major 26 on, stable patches are stored as Build minus 1000: 26.1 with build
            // 1003 shows "26.1.3 Stable", build 1000 shows "26.1 Stable", and build 42 shows "26.1
            // Beta 42".
            if (versionInfo.Major < 26)
            {
                return "{0}.{1}.{2}".FormatWith(versionInfo.Major, versionInfo.Minor, versionInfo.Build);
            }

            if (IsBetaBuild(versionInfo))
            {
                return "{0}.{1} Beta {2}".FormatWith(versionInfo.Major, versionInfo.Minor, versionInfo.Build);
            }

            var patch = versionInfo.Build - 1000;
            return patch != 0 ? "{0}.{1}.{2} Stable".FormatWith(versionInfo.Major, versionInfo.Minor, patch) : "{0}.{1} Stable".FormatWith(versionInfo.Major, versionInfo.Minor);
        }

        public static long GetFullAvailableVersion(string versionString)
        {
            // Throws when the string is not a plain integer.
            return long.Parse(versionString);
        }

        public static string GetZipDownloadUrl(string downloadUrl)
        {
            // The whole URL is lowercased first, so "DradaVikInstaller_5.MSI" becomes
            // "dradavik_5.zip".
            return downloadUrl.ToLowerInvariant().Replace("dradavikinstaller_", "dradavik_").Replace(".msi", ".zip");
        }

        private static byte[] StringToUtf8ByteArray(string xmlString)
        {
            return new UTF8Encoding().GetBytes(xmlString);
        }
    }
}
