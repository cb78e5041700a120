/*
 * Shows the current POS card's localized name and, when feedback is requested, resolves the
 * platform IFeedback service through DependencyService and asks it to show feedback. Only iOS and
 * Android do this; UWP does nothing.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Interfaces;
using System;
using Xamarin.Forms;

namespace PosSmartDevices.Pages.SettingViews
{
    public partial class AboutView : ContentView
    {
        public AboutView()
        {
            InitializeComponent();
            POSName.Text = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.POSNameLocale;
        }

        void OnFeedback(object sender, EventArgs e)
        {

            // Any platform not named in this switch falls through it with no action, just like
            // UWP.
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    var ios = DependencyService.Get<IFeedback>();
                    ios.ShowFedback();
                    break;
                case "Android":
                    var android = DependencyService.Get<IFeedback>();
                    android.ShowFedback();
                    break;
                case "UWP":
                    break;
            }
        }
    }
}
