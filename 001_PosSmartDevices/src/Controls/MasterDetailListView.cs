using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.Orders;
using PosSmartDevices.Pages.SpecialOffers;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls
{
	/// <summary>
	/// Side menu list; every entry first trims navigation to the root and any MaterialView, then
	/// pushes the chosen page.
	/// </summary>
	public class MasterDetailListView : ListView
	{
		private readonly InMemoryDataRepository _inMemoryRepository = InMemoryDataRepository.GetInMemoryDataRepository();

		public MasterDetailListView()
		{
			ItemSelected += OnItemSelected;
			SeparatorVisibility = SeparatorVisibility.None;

            // Loads device info once so the IsDataSyncCompleted checks below have a value to read.
            if (_inMemoryRepository.CurrentDeviceInfo == null)
                _inMemoryRepository.GetCurrentDeviceInfo();

        }

		/// <summary>
		/// Finds an existing MaterialView, pops to root and pushes that same instance again,
		/// reusing it instead of creating a new one; returns false if none is on the stack.
		/// </summary>
		private async Task<bool> IsMaterialViewPushedToNavigation()
		{
			for (var i = 0; i < App.Navigator.Navigation.NavigationStack.Count; i++)
			{
				var temp = App.Navigator.Navigation.NavigationStack[i];
				if (temp is MaterialView)
				{
					await App.Navigator.PopToRootAsync();
					await App.Navigator.PushAsync(temp);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Starts at 1 to keep the root page. Removing a page shifts the next one into index i, so
		/// i moves on only past a kept MaterialView.
		/// </summary>
		private void PopAllExceptMaterialView()
		{
			var i = 1;
			while (i < App.Navigator.Navigation.NavigationStack.Count)
			{
				var temp = App.Navigator.Navigation.NavigationStack[i];
				if (temp is MaterialView)
				{
					i++;
				}
				else
				{
					App.Navigator.Navigation.RemovePage(temp);
				}
			}
		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var tools = e.SelectedItem as MenuItemPageModel;
			if (tools == null) return;

			// Highlight is shown only while navigation is awaited; it is reset at the end.
			tools.BackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
			tools.TextColor = ApplicationResourceDictionary.SelectedListItemTextColor;

			switch (((MenuItemPageModel)e.SelectedItem).MenuType)
			{
				case MenuType.LogOut:
					PopAllExceptMaterialView();
					await App.Navigator.PushAsync(new LaunchPage());
					break;
				case MenuType.Products:
					PopAllExceptMaterialView();
					// Until data sync completes, Products, Orders and SpecialOffers all open
					// ConnectionSettings instead.
					if (!_inMemoryRepository.CurrentDeviceInfo.IsDataSyncCompleted)
					{
						await App.Navigator.PushAsync(new ConnectionSettings(null));
					}
					else
					{
						// Without a shift the register page opens so one can be started.
						if (_inMemoryRepository.CurrentShift != null)
						{
							// when on android, a page is added to the navigation every time the view is selected, so when user clicks the back button at top left, 
							// it goes back to MaterialView, instead of closing the page. that's why here every time an exception is happening,
							// as we don't have back buttons on Android. we don't need to navigate user to materialView if he is already there
							if (Device.RuntimePlatform == Device.Android)
							{
								await App.Navigator.PopToRootAsync();
								await App.Navigator.PushAsync(new MaterialView());
							}
							else
							{
								var IsMaterialViewInNavigationStack = await IsMaterialViewPushedToNavigation();
								if (!IsMaterialViewInNavigationStack)
								{
									await App.Navigator.PushAsync(new MaterialView());
								}
							}
						}
						else
						{
							await App.Navigator.PushAsync(new RegisterPage());
						}
					}

					break;
				case MenuType.Orders:
					PopAllExceptMaterialView();

					if (!_inMemoryRepository.CurrentDeviceInfo.IsDataSyncCompleted)
						await App.Navigator.PushAsync(new ConnectionSettings(null));
					else
					{
						// last condition added additionally to handle situation when shift is closed and the main menu still has opened
						if (_inMemoryRepository.CurrentShift != null && _inMemoryRepository.CurrentShift.IsOpenedShift)
							await App.Navigator.PushAsync(new OrdersManagementPage());
						else
							await App.Navigator.PushAsync(new RegisterPage());
					}

					break;
				case MenuType.SpecialOffers:
					PopAllExceptMaterialView();

					if (!_inMemoryRepository.CurrentDeviceInfo.IsDataSyncCompleted)
						await App.Navigator.PushAsync(new ConnectionSettings(null));
					else
					{
						if (_inMemoryRepository.CurrentShift != null)

							await App.Navigator.PushAsync(new SpecialOffersPage());
						else
							await App.Navigator.PushAsync(new RegisterPage());
					}

					break;
				case MenuType.Register:
					PopAllExceptMaterialView();
					await App.Navigator.PushAsync(new RegisterPage());
					break;
				case MenuType.Settings:
					PopAllExceptMaterialView();
					await App.Navigator.PushAsync(new SettingsPage());
					break;
				case MenuType.Reports:
					PopAllExceptMaterialView();
					await App.Navigator.PushAsync(new ReportsPage());
					break;
			}

			tools.BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
			tools.TextColor = ApplicationResourceDictionary.ListItemTextColor;
			// Clearing SelectedItem lets the same entry be picked again; it raises ItemSelected
			// with null, which the early return ignores.
			SelectedItem = null;
			// Closes the side menu after navigating.
			App.Master.IsPresented = false;
		}
	}
}
