namespace EvnoTec.ZaldeLix.AcInfoCenterConn
{
    /// <summary>
    /// Application loader status: downloading start, downloading complete, downloading error, application loaded successfully, application loaded failed
    /// </summary>
    public class AppLoaderBalloonHelper
    {
        #region class enum
        /// <summary>
        /// Each value names one balloon state; the order follows the download and load steps.
        /// </summary>
        public enum AppLoaderStatus
        {
            DownloadStart,
            DownloadComplete,
            DownloadError,
            ApplicationLoaded,
            ApplicationFailed
        }
        #endregion
    }
}
