/*
 * Holds the display state of one serial-number row: the serial number, checkbox state and
 * visibility, and whether the delete action is shown. Both events start with an empty handler, so
 * the Raise methods can fire them without a null check. Views use those methods to report a delete
 * or a checkbox change to a parent model that has subscribed.
 */
using System;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Helper;
using PosSmartDevices.Models;
using PosSmartDevices.Pages;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public class SerialNumberItemViewModel : ViewCellViewModel
    {
        #region Private-Variables

        private SerialNumberModel _serialNumber;
        private bool _checked = true;
        private bool _canCheck = true;
        /// <summary>
        /// Defaults: the row is checked, checkable, has its checkbox hidden and shows delete. With
        /// these defaults Selected is true.
        /// </summary>
        private bool _checkBoxVisible = false;
        private bool _deleteSerialNumberVisible = true;


        #endregion

        #region Properties

        public event Action<string> OnSerialNumberDeleted = (a) => { };
        public event Action<object, EventArgs<bool>> CheckBoxChanged = (a, c) => { };


        public void RaiseOnSerialNumberDeleted(string sn) => OnSerialNumberDeleted(sn);

        public SerialNumberModel SerialNumber
        {
            get { return _serialNumber; }
            set { SetProperty(ref _serialNumber, value); }
        }

        public bool Checked
        {
            get { return _checked; }
            set { SetProperty(ref _checked, value); }
        }
        public bool CanCheck
        {
            get { return _canCheck; }
            set { SetProperty(ref _canCheck, value); }
        }
        public bool CheckBoxVisible
        {
            get { return _checkBoxVisible; }
            set { SetProperty(ref _checkBoxVisible, value); }
        }
        public bool DeleteSerialNumberVisible
        {
            get { return _deleteSerialNumberVisible; }
            set { SetProperty(ref _deleteSerialNumberVisible, value); }
        }
        /// <summary>
        /// A row counts as selected when it is checked and still checkable, or whenever its
        /// checkbox is hidden. For example, checkbox visible, Checked true and CanCheck false gives
        /// false, because that serial is locked.
        /// </summary>
        public bool Selected => (Checked && CanCheck) || !CheckBoxVisible;

        public void RaiseOnCheckBoxChanged(object sender, EventArgs<bool> e) => CheckBoxChanged(sender, e);

        #endregion

        #region Constructors
        public SerialNumberItemViewModel()
        {
        }

        #endregion
    }
}
