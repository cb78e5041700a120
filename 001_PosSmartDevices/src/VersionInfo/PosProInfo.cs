/*
 * String constants for the version, API compatibility, about-page texts and an API token; as
 * consts, they are compiled into each assembly that uses them.
 */
namespace PosSmartDevices.VersionInfo
{
    public static class PosProInfo
    {
        public const string POS_PRO_VERSION = "1.0.0.312";
        public const string POS_PRO_API_COMPATIBLE_VERSION = "1.0";
        public const string COMPANY_NAME = "dalsalor©";
        #region About Page
        public const string COPYRIGHT_TEXT = "Copyright dalsalor© 1992-2019. All Rights Reserved.";
        public const string PRODUCT_NAME_TEXT = "AlteRo POS PRO";
        public const string APIToken = "YOUR_API_TOKEN";
        #endregion
    }
}
