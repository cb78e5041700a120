using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.SettingViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SynchronizationSettingsView : ContentView
    {
        /// <summary>
        /// Identifiers for each kind of data the settings panel can synchronize; each value is the
        /// constant's name without the "Id" suffix, so keep that pattern when adding one.
        /// </summary>
        const string SynchronizeGroupsId = "SynchronizeGroups";
        const string SynchronizeNewMaterialId = "SynchronizeNewMaterial";
        const string SynchronizeModifiedMaterialId = "SynchronizeModifiedMaterial";
        const string SynchronizeMaterialImageId = "SynchronizeMaterialImage";
        const string SynchronizeCustomersId = "SynchronizeCustomers";
        const string SynchronizeAccountsId = "SynchronizeAccounts";
        const string SynchronizeExchangeId = "SynchronizeExchange";
        const string SynchronizeSpecialOffersId = "SynchronizeSpecialOffers";
        const string SynchronizePrintId = "SynchronizePrint";
    }
}
