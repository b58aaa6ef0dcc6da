using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using CytaTro.UpdateHandling;
using Xunit;

namespace DraroTec.Core.Tests
{
    public class UpdateTests : IDisposable
    {
        private static readonly string AppDataHome = Path.Combine(Path.GetTempPath(), "drarotec-tests-" + Guid.NewGuid());
        private static readonly Version Current = new Version(26, 3, 1000, 0);
        private readonly UpdateServer server = new UpdateServer();

        static UpdateTests()
        {
            // SpecialFolders.GetAppDirectory() lies below it on this machine.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", AppDataHome);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        private UpdateManager NewManager()
        {
            return new UpdateManager(Current, server.Url + "DraroTec_Version_{0}.xml", server.Url + "DraroTec_Beta_Version_{0}.xml");
        }

        private static UpdateEventArgs Check(UpdateManager manager, bool includeBeta = false, long versionToSkip = 0)
        {
            UpdateEventArgs result = null;
            var done = new ManualResetEventSlim();
            manager.UpdateAvailable += (sender, e) => { result = e; done.Set(); };
            manager.UpdateNotAvailable += (sender, e) => { result = e; done.Set(); };
            manager.CheckForUpdate(true, includeBeta, versionToSkip);
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            return result;
        }

        [Fact]
        public void CheckOffersTheNewerVersionOnTheServer()
        {
            server.AddVersion("DraroTec_Version_3.xml", 26, 3, 1002);

            var offered = Check(NewManager()).VersionInfo;

            Assert.Equal(1002, offered.Build);
            Assert.False(offered.IsBetaVersion);
            Assert.Equal(server.Url + "DraroTec_Install_Version_1.msi", offered.DownloadUrlMsi);
        }

        [Fact]
        public void CheckOffersTheNextVersionWhenTheCurrentLineHasNone()
        {
            server.AddVersion("DraroTec_Version_3.xml", 26, 3, 1000);
            server.AddVersion("DraroTec_Version_4.xml", 26, 4, 1000);

            Assert.Equal(4, Check(NewManager()).VersionInfo.Minor);
        }

        [Fact]
        public void CheckOffersANewerBetaOnlyWhenBetaIsIncluded()
        {
            server.AddVersion("DraroTec_Version_3.xml", 26, 3, 1001);
            server.AddVersion("DraroTec_Beta_Version_3.xml", 26, 4, 7);

            Assert.Equal(1001, Check(NewManager()).VersionInfo.Build);
            var beta = Check(NewManager(), includeBeta: true).VersionInfo;
            Assert.Equal(7, beta.Build);
            Assert.True(beta.IsBetaVersion);
        }

        [Fact]
        public void MissingFilesAndTheSkippedVersionMeanNoUpdate()
        {
            var none = Check(NewManager());
            Assert.Null(none.VersionInfo);
            Assert.True(none.IsManualCheck);

            server.AddVersion("DraroTec_Version_3.xml", 26, 3, 1002);
            Assert.Null(Check(NewManager(), versionToSkip: 2603100200).VersionInfo);
        }

        [Fact]
        public void CheckForACallerEvaluatesOncePerId()
        {
            server.AddVersion("DraroTec_Version_3.xml", 26, 3, 1002);
            var manager = NewManager();
            Check(manager);
            int offers = 0;
            manager.UpdateAvailable += (sender, e) => offers++;

            manager.CheckForUpdate(" client-a ", "26.3.1000.0", false);
            manager.CheckForUpdate("client-a", "26.3.1000.0", false);
            manager.CheckForUpdate("client-b", "26.3.1002.0", false);
            manager.CheckForUpdate("client-c", "26.3.1000.0", false);

            Assert.Equal(2, offers);
        }

        private static (UpdateEventArgs Completed, UpdateEventArgs Finished) Download(UpdateManager manager, VelneVia versionInfo)
        {
            UpdateEventArgs completed = null, finished = null;
            var done = new ManualResetEventSlim();
            manager.UpdateDownloadCompleted += (sender, e) => { completed = e; done.Set(); };
            manager.UpdateDownloadFinished += (sender, e) => { finished = e; done.Set(); };
            manager.StartUpdateDownload(versionInfo);
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            return (completed, finished);
        }

        [Fact]
        public void DownloadPutsTheInstallerIntoTheAppDirectory()
        {
            server.Files["DraroTec_Install_Version_2.msi"] = Encoding.UTF8.GetBytes("installer");
            var manager = NewManager();
            int progressEvents = 0;
            manager.UpdateDownloadProgress += (sender, e) => progressEvents++;

            var (completed, finished) = Download(manager, new VelneVia { DownloadUrlMsi = server.Url + "DraroTec_Install_Version_2.msi" });

            Assert.Null(finished);
            Assert.Null(completed.VersionInfo.LastException);
            string expected = CytaTro.Utils.SpecialFolders.GetAppDirectory() + "DraroTec_Install_Version_2.msi";
            Assert.Equal(expected, manager.DownloadFileLocation);
            Assert.Equal("installer", File.ReadAllText(expected));
            Assert.False(File.Exists(Path.ChangeExtension(expected, ".tmp")));
            Assert.True(progressEvents > 0);
        }

        [Fact]
        public void FailedDownloadFinishesWithTheException()
        {
            var manager = NewManager();

            var (completed, finished) = Download(manager, new VelneVia { DownloadUrlMsi = server.Url + "DraroTec_Install_Version_3.msi" });

            Assert.Null(completed);
            var error = Assert.IsType<WebException>(finished.VersionInfo.LastException);
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
            Assert.Equal("", manager.DownloadFileLocation);
        }

        [Fact]
        public void CleanupRemovesOnlyOldInstallers()
        {
            string appDirectory = CytaTro.Utils.SpecialFolders.GetAppDirectory();
            string tag = Guid.NewGuid().ToString("N");
            string[] removed = [appDirectory + "DraroTec_Install_Version_" + tag + ".msi", Path.Combine(Path.GetTempPath(), "DradaVikInstaller_" + tag + ".msi")];
            string[] kept = [appDirectory + "DraroTec_" + tag + ".msi", Path.Combine(Path.GetTempPath(), "DradaVik_" + tag + ".msi")];
            foreach (string file in removed)
            {
                File.WriteAllText(file, "old");
            }
            foreach (string file in kept)
            {
                File.WriteAllText(file, "other");
            }

            var manager = NewManager();
            manager.CleanupDraroTecInstaller();
            manager.CleanupDradaVikInstaller();

            Assert.All(removed, file => Assert.False(File.Exists(file)));
            Assert.All(kept, file => Assert.True(File.Exists(file)));
            Array.ForEach(kept, File.Delete);
        }
    }
}
