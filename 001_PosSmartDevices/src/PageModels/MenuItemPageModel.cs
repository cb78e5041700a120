/*
 * Bindable row model for one navigation menu entry. It holds an icon, a title that raises change
 * notifications, a menu kind and the page Type the entry leads to.
 */
using Newtonsoft.Json;
using PosSmartDevices.Controls;
using PosSmartDevices.Enum;
using PosSmartDevices.Services;
using System;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public class MenuItemPageModel : ViewCellViewModel
    {
        public ImageSource Icon { get; set; }

        private string _pageTitle = string.Empty;
        public string PageTitle
        {
            get => _pageTitle;
            set { SetProperty(ref _pageTitle, value); OnPropertyChanged(nameof(PageTitle)); }
        }
        public MenuType MenuType { get; set; }

        public Type TargetType { get; set; }
    }
}
