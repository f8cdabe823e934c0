namespace SimpleFramework
{
    public class AppConst
    {
        public const string CaptureFileName = "ScreenCapture.png";

        /// <summary>
        /// The server list's URL, to which the time is added; null keeps the address in GameStartUI.
        /// </summary>
        public static string ServerListUrl = null;

        /// <summary>
        /// The channel's login check URL; null keeps the address in GameManager.LoginCheck.
        /// </summary>
        public static string LoginCheckUrl = null;
    }
}
