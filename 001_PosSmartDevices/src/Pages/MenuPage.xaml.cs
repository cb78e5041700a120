/*
 * Builds the navigation menu: a list of seven MenuItemPageModel entries bound to ListViewMenu,
 * each with an icon, a localized title and, for Register only, a target page type. Initialize is
 * the single entry point. It fills Menu on first use and refreshes every title, so the log-out
 * entry shows the current user. It then adds or removes the Orders entry according to that user's
 * ViewOrdersTab permission before binding. The helper switches map each MenuType to its icon,
 * title, list position and page type, and the positions must stay in step with the order LoadMenu
 * uses.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.Common;
using FFImageLoading.Forms;

namespace PosSmartDevices.Pages
{
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Shared between LoadMenu, which creates it, and SetMenuItemVisiblityState, which inserts
        /// and removes entries; being observable, those changes reach the bound list without
        /// rebinding.
        /// </summary>
        public ObservableCollection<MenuItemPageModel> Menu { get; set; }
        
        public MenuPage()
        {
            InitializeComponent();

            Title = AppResources.AlteRoPOS;

            Initialize();
        }

        /// <summary>
        /// Hands ListViewMenu back through listView, after Initialize has applied the titles and
        /// the Orders permission.
        /// </summary>
        public MenuPage(out ListView listView)
        {
            InitializeComponent();

            Title = AppResources.AlteRoPOS;

            Initialize();

            listView = ListViewMenu;
        }

        /// <summary>
        /// Can be called again, for example after another employee logs in: the list is only built
        /// when null or empty, but titles and the Orders entry are recomputed on each call.
        /// CurrentUser must be set, because its permission check dereferences it.
        /// </summary>
        public void Initialize()
        {
            if (Menu == null || Menu.Count == 0)
                LoadMenu();

            PosEmployee currentEmployee = InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser;

            // Titles are refreshed on every call because the log-out title embeds the current
            // user's ToString text.
            foreach (var menuItem in Menu)
                menuItem.PageTitle = GetMenuItemTitle(menuItem.MenuType);

            SetMenuItemVisiblityState(MenuType.Orders, currentEmployee.IsHasPermission(EmployeePermissionType.ViewOrdersTab));

            ListViewMenu.ItemsSource = Menu;
        }

        /// <summary>
        /// Adds entries in the same order as GetMenuItemOrderIndex reports, so an entry that is
        /// removed and re-inserted returns to its original slot.
        /// </summary>
        private void LoadMenu()
        {
            Menu = new ObservableCollection<MenuItemPageModel>();

            Menu.Add(CreateMenuItem(MenuType.LogOut));
            Menu.Add(CreateMenuItem(MenuType.Products));
            Menu.Add(CreateMenuItem(MenuType.Orders));
            Menu.Add(CreateMenuItem(MenuType.SpecialOffers));
            Menu.Add(CreateMenuItem(MenuType.Register));
            Menu.Add(CreateMenuItem(MenuType.Reports));
            Menu.Add(CreateMenuItem(MenuType.Settings));
        }

        private MenuItemPageModel CreateMenuItem(MenuType type)
        {
            try
            {
                return new MenuItemPageModel()
                {
                    MenuType = type,
                    Icon = GetMenuItemIcon(type),
                    TargetType = GetMenuItemPageType(type),
                    PageTitle = GetMenuItemTitle(type)
                };
            }
            catch (Exception)
            {
                throw;
            }
            
           
        }

        /// <summary>
        /// Makes the entry's presence match VisiblityState. If the entry is already present and
        /// visible, or already absent and hidden, Menu is unchanged. A missing visible entry is
        /// rebuilt and inserted at its fixed index, and a present hidden entry is removed. Example:
        /// with Orders hidden the list is LogOut, Products, SpecialOffers, and so on; granting the
        /// permission inserts Orders at index 2, right after Products.
        /// </summary>
        private void SetMenuItemVisiblityState(MenuType menuType, bool VisiblityState)
        {
            MenuItemPageModel menuItem = Menu.FirstOrDefault(mi => mi.MenuType == menuType);

            if (VisiblityState && menuItem != null)
                return;
            if (VisiblityState && menuItem == null)
                Menu.Insert(GetMenuItemOrderIndex(menuType), CreateMenuItem(menuType));
            if (!VisiblityState && menuItem == null)
                return;
            if (!VisiblityState && menuItem != null)
            {
                Menu.Remove(menuItem);
                menuItem = null;
            }
                
        }

        private ImageSource GetMenuItemIcon(MenuType menuType)
        {
            switch (menuType)
            {
                case MenuType.LogOut:
                    return ImageResourceExtension.GetImageSource("Circledusermale.png");
                case MenuType.Products:
                    return ImageResourceExtension.GetImageSource("Products.png");
                case MenuType.Orders:
                    return ImageResourceExtension.GetImageSource("Order_Icon.png");
                case MenuType.SpecialOffers:
                    return ImageResourceExtension.GetImageSource("SpecialOffers.png");
                case MenuType.Register:
                    return ImageResourceExtension.GetImageSource("Shifts.png");
                case MenuType.Settings:
                    return ImageResourceExtension.GetImageSource("settings.png");
                case MenuType.Reports:
                    return ImageResourceExtension.GetImageSource("Report.png");
                default:
                    return (ImageSource)string.Empty;
            }
        }

        private string GetMenuItemTitle(MenuType menuType)
        {
            switch (menuType)
            {
                case MenuType.LogOut:
                    // Reads CurrentUser at call time, so the title names whoever is logged in when
                    // it is built.
                    PosEmployee user = InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser;
                    return string.Format("{0} ({1})", AppResources.LogOut, user.ToString());
                case MenuType.Products:
                    return AppResources.Products;
                case MenuType.Orders:
                    return AppResources.Orders;
                case MenuType.SpecialOffers:
                    return AppResources.SpecialOffers;
                case MenuType.Register:
                    // AppResources.Shifts is used as a format string; its {0} receives "&" in
                    // left-to-right layouts and an empty string when Configuration.IsRtl() is
                    // true.
                    return string.Format(AppResources.Shifts, Configuration.IsRtl() ? string.Empty : "&");
                case MenuType.Settings:
                    return AppResources.Settings;
                case MenuType.Reports:
                    return AppResources.Reports;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gives the position SetMenuItemVisiblityState inserts an entry at; it mirrors LoadMenu's
        /// order and returns -1 for any other type.
        /// </summary>
        private int GetMenuItemOrderIndex(MenuType menuType)
        {
            switch (menuType)
            {
                case MenuType.LogOut:
                    return 0;
                case MenuType.Products:
                    return 1;
                case MenuType.Orders:
                    return 2;
                case MenuType.SpecialOffers:
                    return 3;
                case MenuType.Register:
                    return 4;
                case MenuType.Reports:
                    return 5;
                case MenuType.Settings:
                    return 6;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Only Register maps to a page type; every other entry gets a null TargetType.
        /// </summary>
        Type GetMenuItemPageType(MenuType menuType)
        {
            switch (menuType)
            {
                case MenuType.Register:
                    return typeof(RegisterPage);
                default:
                    return null;
            }
        }
    }
}
