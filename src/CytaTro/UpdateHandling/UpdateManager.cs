/*
 * Checks online version-info files for stable and beta releases, picks the one to offer, and
 * downloads its installer. The constructor builds four info URLs from the assembly's Minor number
 * plus an optional portable-architecture suffix. CheckForUpdate fetches them in parallel into the
 * Current/Next properties, and EvaluateUpdateResults then reads those properties to raise
 * UpdateAvailable or UpdateNotAvailable. StartUpdateDownload streams the chosen record's MSI to a
 * .tmp file through the WebClient in _webClient, and the completion handler renames it to .msi.
 * DownloadProgress and DownloadFileLocation are the state that start, progress, cancel and
 * completion share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CytaTro.Utils;

namespace CytaTro.UpdateHandling
{
    public class UpdateManager
    {
        public bool UpdateDialogIsOpen
        {
            get;
            set;
        }

        /// <summary>
        /// Empty when idle, after a cancel or after a failed download; holds the .tmp path while
        /// downloading and the final .msi path once the rename succeeds.
        /// </summary>
        public string DownloadFileLocation
        {
            get;
            set;
        }

        /// <summary>
        /// -1 means no download is active (set by the constructor and by cancel) and makes
        /// OnDownloadProgressChanged drop events; during a download it holds the WebClient's 0 to
        /// 100 percentage.
        /// </summary>
        public int DownloadProgress
        {
            get;
            set;
        }

        /// <summary>
        /// The record whose MSI is being downloaded; set to null after a failed or cancelled
        /// download, which makes a later completion event return early.
        /// </summary>
        public VelneVia DownloadVersionInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Each of the four Current/Next properties is written by its own fetch task in
        /// CheckForUpdate and read by EvaluateUpdateResults; they are null until fetched or after
        /// Reset.
        /// </summary>
        public VelneVia CurrentOnlineVersionInfo
        {
            get;
            set;
        }

        public VelneVia CurrentOnlineBetaVersionInfo
        {
            get;
            set;
        }

        public VelneVia NextOnlineVersionInfo
        {
            get;
            set;
        }

        public VelneVia NextOnlineBetaVersionInfo
        {
            get;
            set;
        }

        /// <summary>
        /// The client of the running download, kept so CancelUpdateDownload can cancel it and the
        /// completion handler can detach its handlers.
        /// </summary>
        private WebClient _webClient;

        private readonly Version _assemblyVersion;

        /// <summary>
        /// Derived from the assembly version; a beta build fetches beta info even when the caller
        /// does not ask for beta versions.
        /// </summary>
        private readonly bool _isBetaBuild;

        private readonly string _onlineVersionInfoDownloadUrl;

        private readonly string _nextOnlineVersionInfoDownloadUrl;

        private readonly string _onlineBetaVersionInfoDownloadUrl;

        private readonly string _nextOnlineBetaVersionInfoDownloadUrl;

        public event EventHandler<UpdateEventArgs> UpdateAvailable;

        public event EventHandler<UpdateEventArgs> UpdateNotAvailable;

        public event EventHandler<UpdateEventArgs> UpdateDownloadStarted;

        public event EventHandler<UpdateEventArgs> UpdateDownloadProgress;

        public event EventHandler<UpdateEventArgs> UpdateDownloadCompleted;

        public event EventHandler<UpdateEventArgs> UpdateDownloadFinished;

        /// <summary>
        /// Trimmed caller ids already evaluated by the string overload of CheckForUpdate; entries
        /// are never removed in this class, so each id is evaluated once.
        /// </summary>
        readonly List<string> _updateChecksInProgress = [];

        public UpdateManager(System.Version assemblyVersion, string onlineVersionInfoDownloadUrl, string onlineBetaVersionInfoDownloadUrl, bool isPortableApp = false, string nextOnlineVersionInfoDownloadUrl = null, string nextOnlineBetaVersionInfoDownloadUrl = null)
        {
            _assemblyVersion = assemblyVersion;
            _isBetaBuild = VelneVia.IsBetaBuild(assemblyVersion);
            // Only portable x64 and Arm64 processes get a suffix; every other combination leaves
            // it empty, so installed builds and other architectures share one URL.
            var architectureString = string.Empty;
            switch (isPortableApp)
            {
                case true when RuntimeInformation.ProcessArchitecture == Architecture.Arm64:
                    architectureString = "_Portable_ARM64";
                    break;
                case true when RuntimeInformation.ProcessArchitecture == Architecture.X64:
                    architectureString = "_Portable_x64";
                    break;
            }

            // The info URLs are format strings whose {0} receives Minor plus the suffix; for Minor
            // 7 on a portable x64 process the current URL gets "7_Portable_x64" and the derived
            // next URL gets "8_Portable_x64".
            var versionNumber = assemblyVersion.Minor;
            _onlineVersionInfoDownloadUrl = string.Format(onlineVersionInfoDownloadUrl, versionNumber.ToString() + architectureString);
            // An explicit next URL is not used as a format string; the suffix is inserted before
            // its extension instead, so "info.xml" becomes "info_Portable_x64.xml".
            _nextOnlineVersionInfoDownloadUrl = !string.IsNullOrEmpty(nextOnlineVersionInfoDownloadUrl) ? AppendFileNameSuffix(nextOnlineVersionInfoDownloadUrl, architectureString) : string.Format(onlineVersionInfoDownloadUrl, (versionNumber + 1).ToString() + architectureString);
            _onlineBetaVersionInfoDownloadUrl = string.Format(onlineBetaVersionInfoDownloadUrl, versionNumber.ToString() + architectureString);
            _nextOnlineBetaVersionInfoDownloadUrl = !string.IsNullOrEmpty(nextOnlineBetaVersionInfoDownloadUrl) ? AppendFileNameSuffix(nextOnlineBetaVersionInfoDownloadUrl, architectureString) : string.Format(onlineBetaVersionInfoDownloadUrl, (versionNumber + 1).ToString() + architectureString);
            // -1 marks that no download is running.
            DownloadProgress = -1;
            DownloadFileLocation = string.Empty;
        }

        public void CheckForUpdate(bool manualCheck, bool includeBetaVersion, long versionToSkip, WebProxy webProxy = null, bool raiseEvents = true)
        {
            // Each fetch runs as its own task and writes a different property, so the tasks do not
            // overwrite one another; this method returns before they finish.
            var tasks = new List<Task>();
            tasks.Add(Task.Factory.StartNew(delegate
            {
                FetchCurrentOnlineVersionInfo(new VelneVia
                {
                    ManualCheck = manualCheck,
                    IsBetaVersion = false,
                    VersionToSkip = versionToSkip,
                    WebProxyConfiguration = webProxy,
                    VersionInfoDownloadUrl = _onlineVersionInfoDownloadUrl
                });
            }));
            tasks.Add(Task.Factory.StartNew(delegate
            {
                FetchNextOnlineVersionInfo(new VelneVia
                {
                    ManualCheck = manualCheck,
                    IsBetaVersion = false,
                    VersionToSkip = versionToSkip,
                    WebProxyConfiguration = webProxy,
                    VersionInfoDownloadUrl = _nextOnlineVersionInfoDownloadUrl
                });
            }));
            // Beta info is fetched for beta builds too, but EvaluateUpdateResults only weighs it
            // when includeBetaVersion is true.
            if (includeBetaVersion || _isBetaBuild)
            {
                tasks.Add(Task.Factory.StartNew(delegate
                {
                    FetchCurrentOnlineBetaVersionInfo(new VelneVia
                    {
                        ManualCheck = manualCheck,
                        IsBetaVersion = true,
                        VersionToSkip = versionToSkip,
                        WebProxyConfiguration = webProxy,
                        VersionInfoDownloadUrl = _onlineBetaVersionInfoDownloadUrl
                    });
                }));
                tasks.Add(Task.Factory.StartNew(delegate
                {
                    FetchNextOnlineBetaVersionInfo(new VelneVia
                    {
                        ManualCheck = manualCheck,
                        IsBetaVersion = true,
                        VersionToSkip = versionToSkip,
                        WebProxyConfiguration = webProxy,
                        VersionInfoDownloadUrl = _nextOnlineBetaVersionInfoDownloadUrl
                    });
                }));
            }

            // The evaluation runs as a continuation after all fetches complete, so handlers may be
            // raised on a pool thread rather than the caller's; with raiseEvents false the
            // properties are only filled and nothing is raised.
            if (raiseEvents)
            {
                Task.WhenAll(tasks).ContinueWith(delegate
                {
                    EvaluateUpdateResults(_assemblyVersion, includeBetaVersion, manualCheck);
                });
            }
        }

        /// <summary>
        /// Evaluates the downloaded version information against the given application version once per caller id.
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="appVersionString"></param>
        /// <param name="includeBetaVersion"></param>
        public void CheckForUpdate(string guid, string appVersionString, bool includeBetaVersion)
        {
            // The id is normalized with NullTrim before lookup so stored and compared forms match.
            guid = guid.NullTrim();
            if (_updateChecksInProgress.Contains(guid))
            {
                return;
            }
            // The id is recorded before the version is parsed, so a string that Version.Parse
            // rejects still marks the id as done while the exception reaches the caller.
            _updateChecksInProgress.Add(guid);
            var assemblyVersion = System.Version.Parse(appVersionString);
            // Nothing is fetched here: it evaluates whatever the properties hold from an earlier
            // CheckForUpdate and reports the result as an automatic check.
            EvaluateUpdateResults(assemblyVersion, includeBetaVersion, false);
        }

        // Clears all downloaded version information.
        public void Reset()
        {
            CurrentOnlineVersionInfo = null;
            NextOnlineVersionInfo = null;
            CurrentOnlineBetaVersionInfo = null;
            NextOnlineBetaVersionInfo = null;
        }

        private void FetchCurrentOnlineVersionInfo(VelneVia versionInfo)
        {
            CurrentOnlineVersionInfo = VelneVia.GetOnlineVersionInfo(versionInfo);
        }

        private void FetchCurrentOnlineBetaVersionInfo(VelneVia versionInfo)
        {
            CurrentOnlineBetaVersionInfo = VelneVia.GetOnlineVersionInfo(versionInfo);
        }

        private void FetchNextOnlineVersionInfo(VelneVia versionInfo)
        {
            NextOnlineVersionInfo = VelneVia.GetOnlineVersionInfo(versionInfo);
        }

        private void FetchNextOnlineBetaVersionInfo(VelneVia versionInfo)
        {
            NextOnlineBetaVersionInfo = VelneVia.GetOnlineVersionInfo(versionInfo);
        }

        private void EvaluateUpdateResults(System.Version currentVersion, bool includeBetaVersion, bool isManualCheck)
        {
            // The beta flags stay false unless beta versions are requested, so the branches below
            // fall back to stable results.
            var newBetaVersionAvailable = false;
            var newNextBetaVersionAvailable = false;
            if (includeBetaVersion)
            {
                newBetaVersionAvailable = VelneVia.IsNewVersionOnline(currentVersion, CurrentOnlineBetaVersionInfo);
                newNextBetaVersionAvailable = VelneVia.IsNewVersionOnline(currentVersion, NextOnlineBetaVersionInfo);
            }

            var isNewVersionAvailable = VelneVia.IsNewVersionOnline(currentVersion, CurrentOnlineVersionInfo);
            var isNewNextVersionAvailable = VelneVia.IsNewVersionOnline(currentVersion, NextOnlineVersionInfo);
            if (isNewVersionAvailable && newBetaVersionAvailable)
            {
                UpdateAvailable?.Invoke(this, new UpdateEventArgs(VelneVia.IsBetaVersionNewer(CurrentOnlineVersionInfo, CurrentOnlineBetaVersionInfo) ? CurrentOnlineBetaVersionInfo : CurrentOnlineVersionInfo));
            }
            else if (isNewVersionAvailable)
            {
                UpdateAvailable?.Invoke(this, new UpdateEventArgs(CurrentOnlineVersionInfo));
            }
            else if (newBetaVersionAvailable)
            {
                UpdateAvailable?.Invoke(this, new UpdateEventArgs(CurrentOnlineBetaVersionInfo));
            }
            else
            {
                // Next-version records are weighed only when no current record is newer, using the
                // same stable-versus-beta rule.
                if (isNewNextVersionAvailable && newNextBetaVersionAvailable)
                {
                    UpdateAvailable?.Invoke(this, new UpdateEventArgs(VelneVia.IsBetaVersionNewer(NextOnlineVersionInfo, NextOnlineBetaVersionInfo) ? NextOnlineBetaVersionInfo : NextOnlineVersionInfo));
                    return;
                }
                if (isNewNextVersionAvailable)
                {
                    UpdateAvailable?.Invoke(this, new UpdateEventArgs(NextOnlineVersionInfo));
                    return;
                }
                if (newNextBetaVersionAvailable)
                {
                    UpdateAvailable?.Invoke(this, new UpdateEventArgs(NextOnlineBetaVersionInfo));
                    return;
                }

                // Raised only when none of the four records qualifies; it carries no version
                // record, just whether the check was manual.
                UpdateNotAvailable?.Invoke(this, new UpdateEventArgs
                {
                    IsManualCheck = isManualCheck
                });
            }
        }

        /// <summary>
        /// Starts an async download of the update.
        /// </summary>
        /// <param name="versionInfo"></param>
        public void StartUpdateDownload(VelneVia versionInfo)
        {
            // Progress 0 re-enables the progress events that an earlier cancel disabled.
            DownloadProgress = 0;
            DownloadFileLocation = string.Empty;
            DownloadVersionInfo = versionInfo;
            // A synchronous failure inside StartDownload raises UpdateDownloadFinished before
            // UpdateDownloadStarted is raised here.
            StartDownload();
            UpdateDownloadStarted?.Invoke(this, new UpdateEventArgs(versionInfo));
        }

        /// <summary>
        /// Cancel the current download. You can call StartUpdateDownload to start a new download.
        /// </summary>
        public void CancelUpdateDownload()
        {
            DownloadFileLocation = string.Empty;
            // Setting -1 before cancelling makes any progress events still queued be ignored; the
            // later completion event arrives as cancelled and raises UpdateDownloadFinished with
            // no exception.
            DownloadProgress = -1;
            _webClient?.CancelAsync();
        }

        /// <summary>
        /// Deeltes the DradaVikInstaller_*.msi from the users temp folder.
        /// Can safely be called.
        /// </summary>
        public void CleanupDradaVikInstaller()
        {
            try
            {
                // Failures to read the folder or to delete a single file are swallowed, so a
                // locked file is skipped and the rest are still deleted.
                var files = Directory.GetFiles(SpecialFolders.GetUserTempDirectory().NullTrim(), "DradaVikInstaller_*.msi");
                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Deletes leftover DraroTec_Install_Version_*.msi files from the app directory, returning
        /// quietly when that directory is empty or missing and skipping any file that cannot be
        /// deleted.
        /// </summary>
        public void CleanupDraroTecInstaller()
        {
            try
            {
                var appDataProgramDir = SpecialFolders.GetAppDirectory().NullTrim();
                if (string.IsNullOrEmpty(appDataProgramDir) || !Directory.Exists(appDataProgramDir))
                {
                    return;
                }

                var files = Directory.GetFiles(appDataProgramDir, "DraroTec_Install_Version_*.msi");
                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        private void StartDownload()
        {
            var webClient = _webClient = new WebClient();
            try
            {
                // Handlers are attached before the download starts so no early progress or
                // completion event is missed; OnDownloadFileCompleted detaches them.
                _webClient.DownloadFileCompleted += OnDownloadFileCompleted;
                _webClient.DownloadProgressChanged += OnDownloadProgressChanged;
                string tempFileLocation;
                try
                {
                    var address = new System.Uri(DownloadVersionInfo.DownloadUrlMsi);
                    // The file name comes from the MSI URL's path and is appended directly to the
                    // app directory string; Replace swaps every ".msi" in it, so
                    // "DraroTec_Install_Version_12.msi" downloads to
                    // "DraroTec_Install_Version_12.tmp". OnDownloadFileCompleted rebuilds this
                    // same path, so both must stay in step.
                    tempFileLocation = SpecialFolders.GetAppDirectory().NullTrim() + Path.GetFileName(address.LocalPath);
                    tempFileLocation = tempFileLocation.Replace(".msi", ".tmp");
                    _webClient.DownloadFileAsync(address, tempFileLocation);
                    DownloadFileLocation = tempFileLocation;
                    return;
                }
                catch (Exception lastException)
                {
                    // An invalid URL or a failed start is reported through UpdateDownloadFinished
                    // with the exception on the record, and DownloadFileLocation stays empty.
                    DownloadVersionInfo.LastException = lastException;
                    this.UpdateDownloadFinished?.Invoke(this, new UpdateEventArgs(DownloadVersionInfo));
                    return;
                }
            }
            finally
            {
                if (webClient != null)
                {
                    webClient.Dispose();
                }
            }
        }

        private void OnDownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // After a cancel, late progress events are dropped so DownloadProgress stays at -1.
            if (DownloadProgress == -1)
            {
                return;
            }
            DownloadProgress = e.ProgressPercentage;
            UpdateDownloadProgress?.Invoke(this, new UpdateEventArgs(DownloadVersionInfo));
        }

        private void OnDownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // The handlers are detached first so this client cannot call back into the instance
            // again.
            if (_webClient != null)
            {
                _webClient.DownloadFileCompleted -= OnDownloadFileCompleted;
                _webClient.DownloadProgressChanged -= OnDownloadProgressChanged;
            }
            // A null record means the outcome was already reported, so nothing else is done.
            if (DownloadVersionInfo == null)
            {
                return;
            }
            if (e.Cancelled || e.Error != null)
            {
                // A cancellation leaves LastException null, which lets handlers tell it apart from
                // an error.
                DownloadVersionInfo.LastException = e.Cancelled ? null : e.Error;
                DownloadFileLocation = string.Empty;
                this.UpdateDownloadFinished?.Invoke(this, new UpdateEventArgs(DownloadVersionInfo));
                DownloadVersionInfo = null;
                return;
            }
            // The final .msi path and its .tmp twin are derived exactly as in StartDownload.
            var address = new System.Uri(DownloadVersionInfo.DownloadUrlMsi);
            var fileLocation = SpecialFolders.GetAppDirectory().NullTrim() + Path.GetFileName(address.LocalPath);
            var tempFileLocation = fileLocation.Replace(".msi", ".tmp");
            try
            {
                // An older installer with the same name is deleted first because File.Move does
                // not overwrite an existing target.
                if (File.Exists(fileLocation))
                {
                    File.Delete(fileLocation);
                }
                File.Move(tempFileLocation, fileLocation);
            }
            catch (Exception lastException)
            {
                DownloadVersionInfo.LastException = lastException;
                DownloadFileLocation = string.Empty;
                this.UpdateDownloadFinished?.Invoke(this, new UpdateEventArgs(DownloadVersionInfo));
                DownloadVersionInfo = null;
                return;
            }
            // On success DownloadVersionInfo is kept, and only UpdateDownloadCompleted is raised,
            // not UpdateDownloadFinished.
            DownloadFileLocation = fileLocation;
            DownloadVersionInfo.LastException = null;
            this.UpdateDownloadCompleted?.Invoke(this, new UpdateEventArgs(DownloadVersionInfo));
        }

        /// <summary>
        /// Inserts the suffix before the file extension, or appends it when there is none; an empty
        /// path gives an empty string and an empty suffix returns the path unchanged.
        /// </summary>
        private static string AppendFileNameSuffix(string path, string suffix)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(suffix))
            {
                return path;
            }
            var extension = Path.GetExtension(path);
            suffix = suffix.NullTrim();
            return !string.IsNullOrEmpty(extension) ? path.Substring(0, path.Length - extension.Length) + suffix + extension : path + suffix;
        }
    }
}
