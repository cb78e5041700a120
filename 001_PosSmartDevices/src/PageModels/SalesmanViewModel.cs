/*
 * Wraps a Salesman model for list display and editing. Getters read straight from the wrapped
 * model. Setters first store the value in a private field through SetProperty, which raises the
 * change notification, and then copy it into the model, so edits reach the Salesman object. Reset
 * restores the default row colours.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using System;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public class SalesmanViewModel : ViewCellViewModel
    {
        #region Private-Variables

        private readonly Salesman _salesman;
        private Guid _guid;
        private double _number;
        private string _Name;
        private string _latinName;
        private Guid? _costCenterGuid;
        private string _mobile;
        private string _email;
        private string _localizedName;

        #endregion

        #region Constructors
        public SalesmanViewModel(Salesman salesman)
        {
            // With a null salesman the wrapper keeps no model, and every property getter depends
            // on one.
            if (salesman == null) return;
            _salesman = salesman;
        }
        #endregion

        #region Properties

        public Guid GUID
        {
            get { return _salesman.GUID; }
            set { SetProperty(ref _guid, value); _salesman.GUID = _guid; }
        }
        public double Number
        {
            get { return _salesman.Number.Value; }
            // The double is cast to int before it is stored in the model, which truncates it;
            // setting 3.7 stores 3.
            set { SetProperty(ref _number, value); _salesman.Number = (int)_number; }
        }
        public string Name
        {
            get { return _salesman.Name; }
            // Name and LatinName also raise LocalizedName, because that value is produced by the
            // model's ToString and may depend on either name.
            set { SetProperty(ref _Name, value); _salesman.Name = _Name; OnPropertyChanged("LocalizedName"); }
        }
        public string LatinName
        {
            get { return _salesman.LatinName; }
            set { SetProperty(ref _latinName, value); _salesman.LatinName = _latinName; OnPropertyChanged("LocalizedName"); }
        }
        public Guid? CostCenterGuid
        {
            get { return _salesman.CostCenterGUID; }
            set { SetProperty(ref _costCenterGuid, value); _salesman.CostCenterGUID = _costCenterGuid; }
        }
        public string Mobile
        {
            get { return _salesman.Mobile; }
            set
            {
                SetProperty(ref _mobile, value);
                _salesman.Mobile = _mobile;
            }
        }
        public string Email
        {
            get { return _salesman.Email; }
            set
            {
                SetProperty(ref _email, value);
                _salesman.Email = _email;
            }
        }
        public string LocalizedName
        {
            get
            {
                // The displayed name is whatever the Salesman's ToString returns, so it cannot go
                // out of sync with the model fields.
                return _salesman.ToString();
            }
            set
            {
                SetProperty(ref _localizedName, ToString());
            }
        }

        #endregion
        #region Public-Methods
        public override void Reset()
        {
            BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
            TextColor = ApplicationResourceDictionary.ListItemTextColor;
            SecondaryTextColor = ApplicationResourceDictionary.LightBlue;
        }
        #endregion

    }
}
