// Stands in for AutoUpdater.NET (AutoUpdaterDotNET), which no package registry serves. Only the
// members the program calls are here. Start reads the update XML
// (<item><version>1.2.3</version><url>...</url></item>) and reports what it found through
// CheckForUpdateEvent; the updater's download window is not rebuilt: ShowUpdateForm only opens
// the download URL.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml;

namespace AutoUpdaterDotNET
{
    /// <summary>
    /// Handles the result of an update check.
    /// </summary>
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    /// <summary>
    /// Handles the request to exit the application so an update can be installed.
    /// </summary>
    public delegate void ApplicationExitEventHandler();

    /// <summary>
    /// Checks an update XML for a version newer than the installed one.
    /// </summary>
    public static class AutoUpdater
    {
        /// <summary>
        /// The version the update XML is compared with.
        /// </summary>
        public static Version InstalledVersion;

        /// <summary>
        /// Kept for the caller; the stand-in has no update window to offer "remind later" in.
        /// </summary>
        public static bool LetUserSelectRemindLater;

        /// <summary>
        /// The User-Agent sent when the update XML is read over HTTP.
        /// </summary>
        public static string HttpUserAgent;

        /// <summary>
        /// Raised by the real updater when the application must exit to install a download. The
        /// stand-in downloads nothing, so it never raises it.
        /// </summary>
#pragma warning disable CS0067 // Never raised: the stand-in downloads nothing.
        public static event ApplicationExitEventHandler ApplicationExitEvent;
#pragma warning restore CS0067

        /// <summary>
        /// Raised on a background thread once the update XML has been read, or has failed to be
        /// read, in which case Error is set.
        /// </summary>
        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        /// <summary>
        /// Reads the update XML at the URL (http, https or file) on a background task, and raises
        /// CheckForUpdateEvent with the result.
        /// </summary>
        public static void Start(string appCast)
        {
            Task.Run(() =>
            {
                UpdateInfoEventArgs args;
                try
                {
                    args = Check(appCast);
                }
                catch (Exception ex)
                {
                    args = new UpdateInfoEventArgs { Error = ex };
                }
                CheckForUpdateEvent?.Invoke(args);
            });
        }

        /// <summary>
        /// Opens the download URL with the system's default handler.
        /// </summary>
        public static void ShowUpdateForm(UpdateInfoEventArgs args)
        {
            Process.Start(args.DownloadURL);
        }

        private static UpdateInfoEventArgs Check(string appCast)
        {
            var request = WebRequest.Create(appCast);
            if (request is HttpWebRequest httpRequest && HttpUserAgent != null)
            {
                httpRequest.UserAgent = HttpUserAgent;
            }

            var document = new XmlDocument();
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                document.Load(stream);
            }

            var versionText = document.SelectSingleNode("/item/version")?.InnerText;
            var url = document.SelectSingleNode("/item/url")?.InnerText;
            if (string.IsNullOrWhiteSpace(versionText) || string.IsNullOrWhiteSpace(url))
            {
                throw new InvalidDataException("The update XML at " + appCast + " lacks item/version or item/url.");
            }

            var currentVersion = new Version(versionText.Trim());
            return new UpdateInfoEventArgs
            {
                CurrentVersion = versionText.Trim(),
                DownloadURL = url.Trim(),
                IsUpdateAvailable = InstalledVersion == null || currentVersion > InstalledVersion,
            };
        }
    }

    /// <summary>
    /// The result of an update check.
    /// </summary>
    public class UpdateInfoEventArgs : EventArgs
    {
        /// <summary>
        /// Set when the update XML could not be read or parsed; the other members are then unset.
        /// </summary>
        public Exception Error { get; internal set; }

        /// <summary>
        /// The download URL from the update XML.
        /// </summary>
        public string DownloadURL { get; set; }

        /// <summary>
        /// The version offered by the update XML.
        /// </summary>
        public string CurrentVersion { get; internal set; }

        /// <summary>
        /// True when the offered version is newer than AutoUpdater.InstalledVersion.
        /// </summary>
        public bool IsUpdateAvailable { get; internal set; }
    }
}
