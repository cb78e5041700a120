/*
 * Holds the string keys the rest of the app uses to look up shared colors, fonts and styles by
 * name. The key passed along is each field's value, not its field name, and the two can differ, as
 * with GreenTextLabel and GrayTextLabel. The fields are static but neither readonly nor const, so
 * an assignment anywhere changes the key that every later reader sees.
 */
namespace PosSmartDevices.Common
{
    public static class ApplicationResourceKeys
    {
        /// <summary>
        /// The keys for named colors are lower camel case, while later groups switch to Pascal
        /// case, so each key must be copied exactly as written.
        /// </summary>
        public static string DarkBlue = "darkBlue";
        public static string LightBlue = "lightBlue";
        public static string ExtraDarkBlue = "extraDarkBlue";
        public static string MediumLightBlue = "mediumLightBlue";
        public static string OrangeTheme = "orangeTheme";
        

        public static string GrayBackground = "grayBackground";
        public static string ExtraGrayBackground = "extraGrayBackground";
        public static string DisableEntryBackgroundColor = "disableEntryBackgroundColor";
        public static string ExtraLightGrayBackground = "extraLightGrayBackground";


        public static string LightGrayBorder = "lightGrayBorder";
        public static string GrayBorder = "grayBorder";

        public static string LightGray = "lightGray";

        public static string LightOrange = "lightOrange";
        public static string ExtraLightBlue = "extraLightBlue";

        public static string SegoeFont = "segoe";
        public static string HelveticaNeueMedium = "helveticaNeueMedium";

        public static string ListItemTextColor = "listItemTextColor";
        public static string ListItemBackgroundColor = "listItemBackgroundColor";


        public static string SelectedListItemTextColor = "selectedListItemTextColor";
        public static string SelectedListItemBackgroundColor = "selectedListItemBackgroundColor";

        public static string ListViewSeparatorColor = "listViewSeparatorColor";
        public static string DoubleExtraLightGray = "doubleExtraLightGray";


        /// <summary>
        /// These keys are Pascal case, and GrayTextLabel's key is UnitLabelColor, so a lookup built
        /// from the field name's wording would not find the entry.
        /// </summary>
        public static string GreenTextLabel = "GreenTextColor";
        public static string GrayTextLabel = "UnitLabelColor";
        public static string DarkGrayTextColor = "DarkGrayTextColor";


        public static string RadioButtonCheckedColor = "RadioButtonCheckedColor";
        public static string RadioButtonUnCheckedColor = "RadioButtonUnCheckedColor";

        public static string SyncSuccessBacgroundColor = "SyncSuccessBacgroundColor";
        public static string SyncSuccessTextColor = "SyncSuccessTextColor";

        public static string SyncErrorBacgroundColor = "SyncErrorBacgroundColor";
        public static string SyncErrorTextColor = "SyncErrorTextColor";


        /// <summary>
        /// These are keys for whole styles rather than for single colors or fonts.
        /// </summary>
        public static string MediumButtonTextStyle = "mediumButtonTextStyle";
        public static string WhiteBackgroundButtonStyle = "whiteBackgroundButtonStyle";
        public static string DarkBlueButtonStyle = "darkBlueButtonStyle";
        public static string syncFusionCheckboxTextStyle = "syncFusionCheckboxTextStyle";


        // Popup Page Kwys
        public static string PopupPageBackgroundColor = "popupPageBackgroundColor";
        /// <summary>
        /// These are colors for popup pages; OkButtonStyle and CloseButtonStyle below are the
        /// matching style keys.
        /// </summary>
        public static string PopupFrameBackgroundColor = "popupFrameBackgroundColor";
        public static string EntryBorderColor = "entryBorderColor";
        public static string EntryBackgroundColor = "entryBackgroundColor";
        public static string OkButtonBackgroundColor = "okButtonBackgroundColor";
        public static string CloseButtonBackgroundColor = "closeButtonBackgroundColor";
        public static string CloseButtonTextColor = "closeButtonTextColor";
        public static string LabelTextColor = "labelTextColor";
        public static string ValueLabelTextColor = "valueLabelTextColor";


        public static string OkButtonStyle = "okButtonStyle";
        public static string CloseButtonStyle = "closeButtonStyle";

    }
}
