/*
 * Code-behind for the personal-details part of the add-customer form. It opens a date picker popup
 * and writes the chosen date to the bound CustomerViewModel's DateOfBirth. The view model is
 * cached from BindingContext in the constructor or, failing that, on the first date selection.
 */
using PosSmartDevices.Controls;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.PageModels.Customers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.Customer.AddCustomerViews
{   
    public partial class PersonalCustomerInfoView : ContentViewBase
    {
        private CustomerViewModel _viewModel;
        private DatePickerPage _dateOfBirthPicker;
        public PersonalCustomerInfoView()
        {
            this.InitializeComponent();
            // Caches only if BindingContext is already a CustomerViewModel right after
            // InitializeComponent.
            if (this.BindingContext != null && this.BindingContext is CustomerViewModel)
                _viewModel = this.BindingContext as CustomerViewModel;
        }
        private void OnDateOfBirthSelected(DateTime selectedDate)
        {
            // Retries the lookup, so a BindingContext set after construction is still picked up.
            if (this.BindingContext != null && _viewModel == null && this.BindingContext is CustomerViewModel)
            {
                _viewModel = this.BindingContext as CustomerViewModel;
            }

            if (_viewModel != null)
            {
                _viewModel.DateOfBirth = selectedDate;
            }
        }
        private void CalenderImage_Tapped(object arg1, EventArgs arg2)
        {
            DateTime selectedDate = DateTime.Today.Date;

            // Until _viewModel has been cached, the picker opens on today's date even if a date of
            // birth is bound.
            if (_viewModel != null)
                selectedDate = _viewModel.DateOfBirth;

            // A fresh picker is built on each tap; ShowPopupPage drops it if a DatePickerPage is
            // already on top.
            _dateOfBirthPicker = new DatePickerPage(selectedDate);
            _dateOfBirthPicker.OkButtonClicked += OnDateOfBirthSelected;
            ShowPopupPage(_dateOfBirthPicker);
        }
    }
}
