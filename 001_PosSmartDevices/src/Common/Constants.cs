/*
 * Holds shared static values. ConnectionStatus keeps one flag, LastServiceStatus, which starts as
 * true. Constants gathers setting names, report and shift codes, data-action codes, language codes
 * and page sizes. Only MAT_PRICE_REASON is a compile-time constant; the rest are static fields
 * that any code can reassign at runtime.
 */
using Xamarin.Forms;

namespace PosSmartDevices.Common
{
    public static class ConnectionStatus
    {
        private static bool _lastServiceStatus;

        /// <summary>
        /// A plain get/set with no locking, so the last writer wins.
        /// </summary>
        public static bool LastServiceStatus
        {
            get
            {
                return _lastServiceStatus;
            }
            set
            {
                _lastServiceStatus = value;
            }
        }

        static ConnectionStatus()
        {
            _lastServiceStatus = true;
        }
    }

    public static class Constants
    {
        public const string MAT_PRICE_REASON = "CheckMatPrice";
        public static string DeviceId = "DeviceId";
        public static string Server = "Server";
        public static string NumberPrecsion = "NumberPrecsion";
        public static string IsShowZero = "IsShowZero";
        public static string IsArabicNumbers = "IsArabicNumbers";
        public static string Port = "Port";
        public static string ServiceConnectionType = "ServiceConnectionType";
        /// <summary>
        /// The value is the shorter PrintFullCopyWithPMUI, so code that reads or writes this entry
        /// must use the value, not the field name.
        /// </summary>
        public static string PrintFullCopyWithPrintManagerUI = "PrintFullCopyWithPMUI";
        public static string IsReducingPaymentStages = "IsReducingPaymentStages";

        public static string IsSearchOnlyInSelectedMatGroup = "IsSearchOnlyInSelectedMatGroup";

        public static string Language = "Language";

        /// <summary>
        /// Page sizes are set separately per platform, with PageSize as the smaller general value
        /// of 200.
        /// </summary>
        public static int PageSizeUWP = 5000;
        public static int PageSizeIOS = 1000;
        public static int PageSizeAndriod = 1000;
        public static int PageSize =200;


        public static string ExchangeRate = "POSSD_ExchangeRate_Enabled";


        public static string Duration = "POSSD_ExchangeRate_Duration";


        public static string TimeType = "POSSD_ExchangeRate_TimeType";

        public static string AutoLockDuration = "AutoLockDuration";


        //EODReportCode
        public static string StationShiftDigestReport = "POSSD_Station_ShiftDigest_Report";

        public static string StationPreviousShiftDigestReport = "POSSD_Station_PreviousShiftDigest_Report";


        public static string StationSalesAnalysisReport = "POSSD_Station_SalesAnalysis_Report";

        public static string StationWorkingHoursReport = "POSSD_Station_WorkingHours_Report";


        public static string StationMaterialsInventory = "POSSD_Station_Inventory_Materials";

        public static string ShiftOpenCode = "ALTEROPOSPRO.OPENSHIFTAPI";
        public static string ShiftCloseCode = "ALTEROPOSPRO.CLOSESHIFTAPI";

        public static string ShiftOpenURL = "";
        public static string ShiftCloseURL = "";

        /// <summary>
        /// DataActionNewModify is the two single codes joined, C then U.
        /// </summary>
        public static string DataActionNew = "C";
        public static string DataActionModify = "U";

        public static string DataActionNewModify = "CU";

        public static string POSAuthURL =  "https://subscriptions.example/";

        public static string LogoutMessage = "Logout";

        public static string CurrentLoginPassword = "CurrentLoginPassword";

        /// <summary>
        /// DefaultLanguageCode and EnglishLanguageCode share the same value. The Arabic code
        /// carries a region suffix, unlike the plain "ar" that Configuration.IsRtl tests.
        /// </summary>
        public static string DefaultLanguageCode = "en";
        public static string EnglishLanguageCode = "en";
        public static string ArabicLanguageCode = "ar-MA";


    }
}
