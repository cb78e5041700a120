/*
 * Sets up the app's master-detail shell and picks the first screen from the current shift. An open
 * shift (one present with no close date) leads to MaterialView, and any other state leads to
 * RegisterPage. The constructor stores itself in App.Master and a new NavigationPage in
 * App.Navigator. ResetRootPage later reuses both with the same shift test to rebuild the stack.
 * Opening the menu pane reinitializes the menu page.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Pages.Base;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootPage : MasterDetailPage
    {
        readonly InMemoryDataRepository _inMemoryRepository;
        public RootPage()
        {
            _inMemoryRepository = InMemoryDataRepository.GetInMemoryDataRepository();
            InitializeComponent();
            MasterBehavior = MasterBehavior.SplitOnPortrait;
            // OnPropertyChanged checks App.Master for null, so property changes raised before this
            // assignment, such as those during InitializeComponent, skip the menu logic.
            App.Master = this;
            // 1 checks if shift does not exist or has been closed it navigates to new shift page
            var currentShift = _inMemoryRepository.CurrentShift;
            if (currentShift != null && currentShift.CloseDate == null)
            {
                var navigationPage = new NavigationPage(new ContentPageBase());
                App.Navigator = navigationPage;
                Detail = navigationPage;
                // The push is not awaited in the constructor. The chosen page lands on top of an
                // empty ContentPageBase root.
                App.Navigator.PushAsync(new MaterialView());
            }
            else
            {
                var navigationPage = new NavigationPage(new ContentPageBase());
                App.Navigator = navigationPage;
                Detail = navigationPage;
                App.Navigator.PushAsync(new RegisterPage());
            }
        }

        /// <summary>
        /// Scans the stack from the root upward and returns the first MaterialView it finds, or
        /// null when none is present.
        /// </summary>
        MaterialView GetCurrentMaterialView()
        {
            for (int i = 0; i < App.Navigator.Navigation.NavigationStack.Count; i++)
            {
                var page = App.Navigator.Navigation.NavigationStack[i];
                if (page is MaterialView)
                    return page as MaterialView;
            }

            return null;
        }

        public void ResetRootPage()
        {
            // With no open shift, RegisterPage is pushed on top of whatever the stack already
            // holds, without popping anything.
            var currentShift = _inMemoryRepository.CurrentShift;
            if (currentShift != null && currentShift.CloseDate == null)
            {
                // On Android, everything above the root is replaced by a new MaterialView. Other
                // platforms reuse an existing instance when one is found. None of these navigation
                // calls are awaited.
                if (Device.RuntimePlatform == Device.Android)
                {
                    App.Navigator.PopToRootAsync();
                    //in case of Android we are setting a new instance of MaterialView on reset.
                    App.Navigator.PushAsync(new MaterialView());
                }
                else
                {
                    var materialView = GetCurrentMaterialView();

                    if (materialView == null)
                    {
                        App.Navigator.PushAsync(new MaterialView());
                    }
                    else
                    {
                        // The found MaterialView is popped along with everything above the root,
                        // and then the same instance is pushed back.
                        App.Navigator.PopToRootAsync();
                        App.Navigator.PushAsync(materialView);
                    }
                }
            }
            else
                App.Navigator.PushAsync(new RegisterPage());
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (App.Master != null)
            {
                switch (propertyName)
                {
                    // Only IsPresented is handled, and the menu is reinitialized only when the
                    // pane opens, not when it closes.
                    case "IsPresented":
                        {
                            if (App.Master.IsPresented)
                            {
                                menuPage.Initialize();
                            }
                        }
                        break;
                }
            }
        }
    }
}
