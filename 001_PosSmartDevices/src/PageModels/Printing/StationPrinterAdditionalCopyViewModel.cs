/*
 * Wraps one station printer additional-copy record for display in a list cell. The constructor
 * copies each field of the given record into view-model properties. Each setter raises a change
 * notice and then writes the value into a private StationPrinterAdditionalCopy, so that object
 * follows every edit. GetStationPrinterAdditionalCopy hands that object back when the owning
 * printer setting view model collects its settings. The three header texts are read-only views of
 * the header model and are notified again whenever the model is replaced.
 */
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.Models.Printing;
using PosSmartDevices.Utilities;
using System;

namespace PosSmartDevices.PageModels.Printing
{
    public class StationPrinterAdditionalCopyViewModel : ViewCellViewModel
    {
        #region Fields

        private Guid _Guid;
        private Guid? _stationPrinterSettingsGUID;
        private Guid? _additionalCopyPrintSettingHeaderGUID;
        private bool _isUsed;
        private int _copyPrintSettingHeaderCount;
        private AdditionalCopyPrintSettingHeader _additionalCopyPrintSettingHeaderModel;

        #endregion Fields

        #region Properties & Commands

        /// <summary>
        /// A separate instance built in the constructor, not the record passed in; edits made
        /// through this view model's properties change only this object and leave the caller's
        /// record as it was.
        /// </summary>
        StationPrinterAdditionalCopy _stationPrinterAdditionalCopy { get; set; }
        private readonly InMemoryDataRepository _inMemoryDataRepository =
                InMemoryDataRepository.GetInMemoryDataRepository();
        #endregion Properties & Commands

        #region Constructors

        public StationPrinterAdditionalCopyViewModel(StationPrinterAdditionalCopy stationPrinterAdditionalCopy)
        {
            // Must be created before any property below is assigned, because each setter writes
            // into it and would throw a NullReferenceException on a null target.
            _stationPrinterAdditionalCopy = new StationPrinterAdditionalCopy();

            GUID = stationPrinterAdditionalCopy.GUID;
            CopyPrintSettingHeaderCount = stationPrinterAdditionalCopy.CopyPrintSettingHeaderCount;
            AdditionalCopyPrintSettingHeaderGUID = stationPrinterAdditionalCopy.AdditionalCopyPrintSettingHeaderGUID;
            StationPrinterSettingsGUID = stationPrinterAdditionalCopy.StationPrinterSettingsGUID;
            IsUsed = stationPrinterAdditionalCopy.IsUsed;
            AdditionalCopyPrintSettingHeaderModel = stationPrinterAdditionalCopy.AdditionalCopyPrintSettingHeaderModel;
        }

        #endregion Constructors

        #region Methods
        public Guid GUID
        {
            get { return _Guid; }
            set
            {
                SetProperty(ref _Guid, value);
                _stationPrinterAdditionalCopy.GUID = _Guid;
            }
        }
        public Guid? StationPrinterSettingsGUID
        {
            get { return _stationPrinterSettingsGUID; }
            set
            {
                SetProperty(ref _stationPrinterSettingsGUID, value); 
                _stationPrinterAdditionalCopy.StationPrinterSettingsGUID = _stationPrinterSettingsGUID;
            }
        }
        public Guid? AdditionalCopyPrintSettingHeaderGUID
        {
            get { return _additionalCopyPrintSettingHeaderGUID; }
            set
            {
                SetProperty(ref _additionalCopyPrintSettingHeaderGUID, value);
                _stationPrinterAdditionalCopy.AdditionalCopyPrintSettingHeaderGUID = _additionalCopyPrintSettingHeaderGUID;
            }
        }

        public bool IsUsed
        {
            get { return _isUsed; }
            set
            {
                SetProperty(ref _isUsed, value);
                _stationPrinterAdditionalCopy.IsUsed = _isUsed;
            }
        }
        public int CopyPrintSettingHeaderCount
        {
            get { return _copyPrintSettingHeaderCount; }
            set
            {
                SetProperty(ref _copyPrintSettingHeaderCount, value);
                _stationPrinterAdditionalCopy.CopyPrintSettingHeaderCount = _copyPrintSettingHeaderCount;
            }
        }
        /// <summary>
        /// Replacing the header model also raises notices for the three header text properties,
        /// because they are computed from it and have no backing fields of their own.
        /// </summary>
        public AdditionalCopyPrintSettingHeader AdditionalCopyPrintSettingHeaderModel
        {
            get { return _additionalCopyPrintSettingHeaderModel; }
            set
            {
                SetProperty(ref _additionalCopyPrintSettingHeaderModel, value);
                _stationPrinterAdditionalCopy.AdditionalCopyPrintSettingHeaderModel = _additionalCopyPrintSettingHeaderModel;
                OnPropertyChanged(nameof(HeaderText1));
                OnPropertyChanged(nameof(HeaderText2));
                OnPropertyChanged(nameof(HeaderText3));

            }
        }

        /// <summary>
        /// Falls back to an empty string when no header model is set, so a bound label shows blank
        /// text instead of reading a member of null.
        /// </summary>
        public string HeaderText1
        {
            get => AdditionalCopyPrintSettingHeaderModel != null ? AdditionalCopyPrintSettingHeaderModel.HeaderText1 : string.Empty;
        }

        public string HeaderText2
        {
            get => AdditionalCopyPrintSettingHeaderModel != null ? AdditionalCopyPrintSettingHeaderModel.HeaderText2 : string.Empty;
        }

        public string HeaderText3
        {
            get => AdditionalCopyPrintSettingHeaderModel != null ? AdditionalCopyPrintSettingHeaderModel.HeaderText3 : string.Empty;
        }

        /// <summary>
        /// Restores this cell's default list colours from the shared resource dictionary.
        /// </summary>
        public override void Reset()
        {
            BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
            TextColor = ApplicationResourceDictionary.ListItemTextColor;
            SecondaryTextColor = ApplicationResourceDictionary.LightBlue;
        }

        /// <summary>
        /// Returns the internal object itself, not a copy, so property changes made on this view
        /// model afterwards still show in what the caller holds.
        /// </summary>
        public StationPrinterAdditionalCopy GetStationPrinterAdditionalCopy()
        {
           return _stationPrinterAdditionalCopy;
        }
        #endregion Methods
    }
}
