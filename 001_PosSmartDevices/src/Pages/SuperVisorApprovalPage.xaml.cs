/*
 * Runs a popup that collects a four-character supervisor PIN, one character per entry, and closes
 * once the view model reports the approval result. Each entry's TextChanged handler moves focus
 * forward when filled and backward when emptied. The fourth handler joins Password0 to Password3
 * into ViewModel.Password. OnAppearing resets the view model's PIN state and attaches all
 * handlers, and OnDisappearing detaches them. The popup is removed either by Cancel or by the view
 * model's OnSupervisorApprovalDone event, which shows an error when no permission was granted.
 */
using System;
using PosSmartDevices.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using PosSmartDevices.Enum;
using Rg.Plugins.Popup.Services;
using System.Linq;
using PosSmartDevices.Resources;

namespace PosSmartDevices.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuperVisorApprovalPage : Pages.Base.PopupPageBase {
        public SuperVisorApprovalPage() {
            InitializeComponent();
            BindingContext = ViewModel = new SuperVisorViewModel();
        }
        public SuperVisorViewModel ViewModel { get; set; }
        /// <summary>
        /// Closes the popup before any error is shown.
        /// </summary>
        async void ViewModel_OnSupervisorApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorHasPermissions) {
            await PopupNavigation.Instance.RemovePageAsync (this, true);
            // An empty dictionary also counts as no permission, so the error appears; for example
            // {A: false, B: true} shows nothing.
            if (!supervisorHasPermissions.Any (p => p.Value))
                ShowErrorMessage (string.Format (AppResources.SupervisorApprovalText, ViewModel.GetCommandText (), string.Empty));
        }
        /// <summary>
        /// Fires for the last PIN character and is where the full password is set.
        /// </summary>
        void FourthPinEntry_TextChangedAsync (object sender, TextChangedEventArgs e) {
            if (fourthPinEntry.Text != null && !string.IsNullOrEmpty (fourthPinEntry.Text) && fourthPinEntry.Text.Length > 0) {
                firstPinEntry.Focus();
                // For example, digits 1, 2, 3 and 4 give "1234"; if any slot is empty, Password
                // becomes empty instead.
                if(!string.IsNullOrEmpty(ViewModel.Password0) && !string.IsNullOrEmpty(ViewModel.Password1) && !string.IsNullOrEmpty(ViewModel.Password2) && !string.IsNullOrEmpty(ViewModel.Password3))
                    ViewModel.Password = $"{ViewModel.Password0}{ViewModel.Password1}{ViewModel.Password2}{ViewModel.Password3}";
				else
                    ViewModel.Password = string.Empty;
            }
            else {
                thirdPinEntry.Focus ();
            }
            // An empty password sends the user back to the first entry to start over.
            if(string.IsNullOrEmpty(ViewModel.Password))
                firstPinEntry.Focus();
            // A full four-character password with no SuperVisor on the view model wipes all
            // entries. Clearing each entry fires its own handler, which moves focus backward. The
            // explicit Focus and Unfocus calls afterward leave only the first entry focused.
            if (ViewModel.SuperVisor == null && ViewModel.Password.Length == 4) {
                fourthPinEntry.Text = string.Empty;
                thirdPinEntry.Text = string.Empty;
                secondPinEntry.Text = string.Empty;
                firstPinEntry.Text = string.Empty;
                firstPinEntry.Focus ();
                secondPinEntry.Unfocus ();
                thirdPinEntry.Unfocus ();
                fourthPinEntry.Unfocus ();
            }
        }
        void ThirdPinEntry_TextChanged (object sender, TextChangedEventArgs e) {
            if (thirdPinEntry.Text != null && !string.IsNullOrEmpty (thirdPinEntry.Text) && thirdPinEntry.Text.Length > 0) {
                fourthPinEntry.Focus ();
            }
            else {
                secondPinEntry.Focus ();
            }
        }
        void SecondPinEntry_TextChanged (object sender, TextChangedEventArgs e) {
            if (secondPinEntry.Text != null && !string.IsNullOrEmpty (secondPinEntry.Text) && secondPinEntry.Text.Length > 0) {
                thirdPinEntry.Focus ();
            }
            else {
                firstPinEntry.Focus ();
            }
        }
        /// <summary>
        /// The first entry has no earlier entry, so it keeps focus when emptied.
        /// </summary>
        void FirstPinEntry_TextChanged (object sender, TextChangedEventArgs e) {
            if (firstPinEntry.Text != null && !string.IsNullOrEmpty (firstPinEntry.Text) && firstPinEntry.Text.Length > 0) {
                secondPinEntry.Focus ();
            }
            else {
                firstPinEntry.Focus ();
            }
        }
        async void CancelClicked (object sender, EventArgs e) {
            // Cleared before the popup is removed, so callers reading HasPermission see a refusal.
            ViewModel.HasPermission = false;
            await PopupNavigation.Instance.RemovePageAsync (this, true);
        }
        protected override void OnAppearing () {
            base.OnAppearing ();
            ViewModel.Password0 = string.Empty;
            ViewModel.Password1 = string.Empty;
            ViewModel.Password2 = string.Empty;
            ViewModel.Password3 = string.Empty;
            ViewModel.Password = string.Empty;
            // Resets the view model's count so each time the popup opens it starts from zero.
            ViewModel.RecognitionSuperVisorCount = 0;
            OnPropertyChanged ("IsSuperVisorKnown");
            OnPropertyChanged ("SuperVisorName");
            OnPropertyChanged ("SuperVisorNameTextColor");
            OnPropertyChanged ("SuperVisor");
            OnPropertyChanged ("SuperVisorFound");
            firstPinEntry.Focus ();
            // Handlers are attached here and removed in OnDisappearing, so each appearance holds
            // one subscription per entry and one for the approval event.
            firstPinEntry.TextChanged += FirstPinEntry_TextChanged;
            secondPinEntry.TextChanged += SecondPinEntry_TextChanged;
            thirdPinEntry.TextChanged += ThirdPinEntry_TextChanged;
            fourthPinEntry.TextChanged += FourthPinEntry_TextChangedAsync;
            ViewModel.OnSupervisorApprovalDone += ViewModel_OnSupervisorApprovalDone;
        }
        protected override void OnAppearingAnimationEnd() {
            base.OnAppearingAnimationEnd();
            // On UWP only, runs the first entry's focus logic again once the opening animation has
            // finished.
            if(Device.RuntimePlatform.Equals ("UWP")) {
                FirstPinEntry_TextChanged(this, new TextChangedEventArgs(string.Empty, string.Empty));
            }
        }
        protected override void OnDisappearing () {
            base.OnDisappearing ();
            firstPinEntry.TextChanged -= FirstPinEntry_TextChanged;
            secondPinEntry.TextChanged -= SecondPinEntry_TextChanged;
            thirdPinEntry.TextChanged -= ThirdPinEntry_TextChanged;
            fourthPinEntry.TextChanged -= FourthPinEntry_TextChangedAsync;
            ViewModel.OnSupervisorApprovalDone -= ViewModel_OnSupervisorApprovalDone;
        }
    }
}
