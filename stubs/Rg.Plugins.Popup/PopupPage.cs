// Stand-in for Rg.Plugins.Popup's PopupPage: a ContentPage shown over the app by PopupNavigation.
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        /// <summary>
        /// A tap outside the popup's content. The popup closes when OnBackgroundClicked returns
        /// true; returns whether it closed.
        /// </summary>
        public bool SendBackgroundClick()
        {
            if (!OnBackgroundClicked())
                return false;

            PopupNavigation.Instance.RemovePageAsync(this);
            return true;
        }

        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }

        /// <summary>
        /// Runs once the popup is shown, after OnAppearing.
        /// </summary>
        protected virtual void OnAppearingAnimationEnd()
        {
        }

        internal void SendAppearingAnimationEnd()
        {
            OnAppearingAnimationEnd();
        }
    }
}
