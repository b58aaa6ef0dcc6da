using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using CytaTro.Server.DraroTec;
using Xunit;

namespace DraroTec.Core.Tests
{
    public class SettingsTests
    {
        // The caller's part: where the settings are loaded from and saved to.
        private sealed class Settings : BradeVanConfigBase
        {
            public override void Load() { }
            public override void Save() { }
            public override void Apply() { }
        }

        private static Settings NewSettings()
        {
            var settings = new Settings { Port = 8443, UseProxy = true, DocumentStoreMigrationTask1Done = true };
            settings.ProxySettings.Hostname = "proxy.example";
            settings.WorkerAccountSettings.Username = "worker";
            settings.WorkerAccountSettings.Password = "worker-secret";
            settings.MFADuo_IntegrationKey = "duo-integration-secret";
            settings.MFADuo_SecretKey = "duo-secret";
            settings.MFADuo_Host = "duo-host-secret";
            return settings;
        }

        [Fact]
        public void SettingsAreListedAsTextDataAndXml()
        {
            var settings = NewSettings();
            settings.LogDirectory = "R&D <logs>";
            string guid = Guid.NewGuid().ToString();
            Assert.Equal(BradeVanConfigBase.uninitializedInstallationID, settings.DraroTecInstallationGUID);
            settings.DraroTecInstallationGUID = guid;

            string[] lines = settings.ToString().Split("\r\n");
            Assert.Equal("DraroTecInstallationGUID: " + guid, lines[0]);
            Assert.Contains("Port: 8443", lines);
            Assert.Contains("LocalHostRepresentations: [127.0.0.1,localhost,::1]", lines);
            Assert.Equal(["MFADuo_Host: ********", ""], lines[^2..]);

            var data = settings.ToData();
            Assert.Equal(guid, data["DraroTecInstallationGUID"]);
            Assert.Equal("8443", data["Port"]);
            Assert.Equal("proxy.example", data["ProxySettings.Hostname"]);
            Assert.Equal("worker", data["WorkerAccountSettings.Username"]);

            var xml = XElement.Parse("<Settings>" + settings.ToXml() + "</Settings>");
            Assert.Equal(guid, xml.Element("DraroTecInstallationGUID").Value);
            Assert.Equal("8443", xml.Element("Port").Value);
            Assert.Equal("True", xml.Element("UseProxy").Value);
            Assert.Equal("proxy.example", xml.Element("ProxyServer").Value);
            Assert.Equal("True", xml.Element("DocumentStoreMigrationTask1Done").Value);
            Assert.Equal("False", xml.Element("DocumentStoreACLEnabled").Value);
            Assert.Single(xml.Elements("DocumentStoreNumberOfBackups"));
            Assert.Equal("R&D <logs>", xml.Element("LogDirectory").Value);

            Assert.NotEqual(Guid.Empty, BradeVanConfigBase.APP_ID);
            Assert.NotEqual(BradeVanConfigBase.APP_ID, BradeVanConfigBase.CONFIG_TOOL_APP_ID);
            Assert.Equal("<a/>", settings.RemovePreamble(Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble()) + "<a/>"));
        }

        [Fact]
        public void InstallationGuidIgnoresAnythingButAGuid()
        {
            var settings = new Settings();
            string guid = Guid.NewGuid().ToString();
            settings.DraroTecInstallationGUID = guid;

            settings.DraroTecInstallationGUID = "not-a-guid";
            settings.DraroTecInstallationGUID = guid + "0";

            Assert.Equal(guid, settings.DraroTecInstallationGUID);
        }

        [Fact]
        public void NoListingWritesASecret()
        {
            var settings = NewSettings();
            string[] listings = [settings.ToString(), settings.ToXml(), string.Join("\n", settings.ToData().Select(pair => pair.Key + "=" + pair.Value))];

            foreach (string listing in listings)
            {
                Assert.DoesNotContain("secret", listing);
                Assert.Contains("MFADuo_SecretKey", listing);
            }
            Assert.Equal("********", settings.ToData()["MFADuo_SecretKey"]);
        }

        [Fact]
        public void TextListingTakesIndentAndLineEnd()
        {
            string[] lines = new Settings().ToString(";", "  ").Split(';');

            Assert.Equal("  ManagementEndpointEnabled: True", lines[1]);
            Assert.Equal("  UseSSL: ", lines[4]);
            Assert.Equal("  IPAddress: 127.0.0.1", new Settings { UseSSL = false }.ToString(";", "  ").Split(';')[2]);
            Assert.Equal("  UseSSL: false", new Settings { UseSSL = false }.ToString(";", "  ").Split(';')[4]);
        }

        // A stream such as a network stream, that hands out fewer bytes than asked for.
        private sealed class TrickleStream(byte[] data) : MemoryStream(data)
        {
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 1));
        }

        [Fact]
        public void StringTableInflaterReadsAStoredBlockWholeFromShortReads()
        {
            byte[] body = Encoding.UTF8.GetBytes("stored block");
            byte[] block = [1 | 2 << 1, (byte)(body.Length ^ 8806), (byte)((body.Length ^ 8806) >> 8), .. body];
            var output = new MemoryStream();

            typeof(BradeVanConfigBase).Assembly.GetType("Inflater").GetMethod("Inflate").Invoke(null, [new TrickleStream(block), output]);

            Assert.Equal(body, output.ToArray());
        }
    }
}
