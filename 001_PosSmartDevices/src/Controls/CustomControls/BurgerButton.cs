/*
 * A white, borderless menu button whose image reflects the current shift: green when a shift
 * exists and is open, red otherwise. Tapping it toggles whether the App.Master menu is presented.
 * The image is chosen in the constructor, and SetImage re-reads the shift state to refresh it.
 */
using Xamarin.Forms;
using PosSmartDevices.Data;
using System;

namespace PosSmartDevices.Controls.CustomControls
{
    public class BurgerButton : Button
    {
        public BurgerButton()
        {
            Image = (FileImageSource)GetBurgerButton();
            BackgroundColor = Color.White;
            BorderColor = Color.White;
            BorderWidth = 0;
            Clicked += OnBurgerClicked;
            // On iOS a margin of 20 is added on every side; other platforms get none.
            Margin = Device.RuntimePlatform == "iOS" ? new Thickness(20) : new Thickness(0);
            AutomationId = "BurgerButton_RootMenu";
        }

        void OnBurgerClicked(object sender, EventArgs e)
        {
            if (App.Master != null)
                App.Master.IsPresented = !App.Master.IsPresented;
        }

        private string GetBurgerButton()
        {
            // No current shift is treated like a closed one, so the red image is shown.
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift != null)
                return InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.IsOpenedShift ? "MenuGreen.png" : "MenuRed.png";
            else
                return "MenuRed.png";
        }

        public void SetImage()
        {
            Image = (FileImageSource)GetBurgerButton();
        }
    }
}
