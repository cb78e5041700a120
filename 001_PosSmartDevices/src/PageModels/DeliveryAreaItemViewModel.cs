/*
 * Bindable list cell for one delivery area, holding its Guid, name, selection state and an order
 * count kept as text. Each setter notifies bindings, and new cells start with a white background.
 */
using PosSmartDevices.Controls;
using Xamarin.Forms;
using System;

namespace PosSmartDevices.PageModels
{
    public class DeliveryAreaItemViewModel : ViewCellViewModel
    {
        Guid _guid;
        string _area;
        bool _isSelected;
        string _orderCount;

        public DeliveryAreaItemViewModel()
        {
            BackgroundColor = Color.White;
        }

        #region - Public Properties -

        public Guid Guid
        {
            get { return _guid; }
            set { SetProperty(ref _guid, value); }
        }

        public string Area
        {
            get { return _area; }
            set { SetProperty(ref _area, value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public string OrderCount
        {
            get { return _orderCount; }
            set { SetProperty(ref _orderCount, value); }
        }

        #endregion

    }
}
