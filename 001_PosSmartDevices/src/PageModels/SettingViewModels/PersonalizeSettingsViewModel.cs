/*
 * Backs a personalization settings page: each setting is read from
 * InMemoryDataRepository.Properties at construction, and every change is written back through
 * Update as a string. The constructor assigns through the public setters, so construction itself
 * writes each loaded value back and applies the auto-lock duration to AutoLockTimer. Rounding
 * information is read straight from the current POS card rather than stored here. The language is
 * chosen by list index, stored, and applied through LocalizeManager.
 */
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Common;

using Xamarin.Forms;
using PosSmartDevices.Resources;
using PosSmartDevices.Controls;

namespace PosSmartDevices.PageModels.SettingViewModels
{
    public class PersonalizeSettingsViewModel : ViewModelBase
    {
        private readonly IPropertiesDictionary _properties;
        private int _numberPrecsion;
        private bool _isArabicNumbers;
        private bool _isShowZero;
        private int _precisionRoundingType;
        private int _autoLockDuration;
        private bool _isReducingPaymentStages;
        private bool _isSearchOnlyInSelectedMatGroup;
        private string _language;

        public PersonalizeSettingsViewModel()
        {
            _properties = InMemoryDataRepository.Properties;
            // Assigning through the setters writes each loaded value back to the store;
            // PrecisionRoundingType is not assigned here, so its field stays 0.
            NumberPrecsion = _properties.NumberPrecsion;
            IsArabicNumbers = _properties.IsArabicNumbers;
            IsShowZero = _properties.IsShowZero;
            AutoLockDuration = _properties.AutoLockDuration;
            IsReducingPaymentStages = _properties.IsReducingPaymentStages;
            IsSearchOnlyInSelectedMatGroup = _properties.IsSearchOnlyInSelectedMatGroup;
            Language = _properties.Language;
        }

        public int NumberPrecsion
        {
            get { return _numberPrecsion; }
            set
            {
                SetProperty(ref _numberPrecsion, value);
                _properties.Update(Constants.NumberPrecsion, value.ToString());
            }
        }

        public bool IsArabicNumbers
        {
            // Outside right-to-left layouts this is always true whatever was stored; the stored
            // flag only matters when IsRtl is true.
            get { return !Configuration.IsRtl() || _isArabicNumbers; ; }
            set
            {
                SetProperty(ref _isArabicNumbers, value);
                _properties.Update(Constants.IsArabicNumbers, value.ToString());
            }
        }

        public bool IsShowZero
        {
            get { return _isShowZero; }
            set
            {
                SetProperty(ref _isShowZero, value);
                _properties.Update(Constants.IsShowZero, value.ToString());
            }
        }
        public string AutoLockDurationStr
        {
            // Zero gives an empty string; a duration of 5 gives "5 " followed by the localized
            // minute word.
            get => AutoLockDuration == 0 ? string.Empty : AutoLockDuration.ToString()+" "+ AppResources.Minute;
        }
        public bool AutoLockNotevisibility
        {
            // True only when the duration is 0, the same case in which AutoLockDurationStr is
            // empty.
            get => AutoLockDuration == 0 ? true : false;
        }
        public int PrecisionRoundingType
        {
            get { return _precisionRoundingType; }
            set
            {
                var posCard = InMemoryDataRepository.CurrentPosCard;
                // The assigned value is not used; the field takes the POS card's RoundingType, and
                // the precision message height and text are announced because both depend on it.
                SetProperty(ref _precisionRoundingType, posCard.RoundingType);
                OnPropertyChanged(nameof(PrecisionInfoMsgHieght));
                OnPropertyChanged(nameof(PrecisionInfoMsg));
            }
        }
        public LayoutOptions HorizontalTextDirection
        {
            get => Configuration.IsRtl() ? LayoutOptions.EndAndExpand : LayoutOptions.StartAndExpand;
        }
        public GridLength PrecisionInfoMsgHieght
        {
            // Collapses the message row when the card's rounding type is 0 and gives it a star
            // share otherwise, read from the card on each get.
            get => InMemoryDataRepository.CurrentPosCard.RoundingType == 0 ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
        }

        public string PrecisionInfoMsg
        {
            get => GetPrecisionInfoMsg();
        }

        private string GetPrecisionInfoMsg()
        {
            var posCard = InMemoryDataRepository.CurrentPosCard;
            // Type 1 formats the message with the card's precision and the rounding-up text, type
            // 2 with the rounding-down text; any other type gives an empty string.
            switch (posCard.RoundingType)
            {
                case 1:
                    var res = string.Format(AppResources.PrecisionInfoMsg, posCard.RoundingPrecision, AppResources.RoundingPrecisionUp);
                    return res;
                case 2:
                    return string.Format(AppResources.PrecisionInfoMsg, posCard.RoundingPrecision, AppResources.RoundingPrecisionDown);
            }
            return string.Empty;
        }

        public int AutoLockDuration
        {
            get { return _autoLockDuration; }
            set
            {
                SetProperty(ref _autoLockDuration, value);
                OnPropertyChanged(nameof(AutoLockDurationStr));
                OnPropertyChanged(nameof(AutoLockNotevisibility));
                _properties.Update(Constants.AutoLockDuration, value.ToString());
                // Every assignment, including the constructor's, sets the timer interval to the
                // new value and calls Start.
                AutoLockTimer.SetInterval(value);
                AutoLockTimer.Start();


            }
        }

        public bool IsReducingPaymentStages
        {
            get { return _isReducingPaymentStages; }
            set
            {
                SetProperty(ref _isReducingPaymentStages, value);
                _properties.Update(Constants.IsReducingPaymentStages, value.ToString());
            }
        }

        public bool IsSearchOnlyInSelectedMatGroup
        {
            get { return _isSearchOnlyInSelectedMatGroup; }
            set
            {
                SetProperty(ref _isSearchOnlyInSelectedMatGroup, value);
                _properties.Update(Constants.IsSearchOnlyInSelectedMatGroup, value.ToString());
                // SearchMsg depends on this flag, so it is announced after the value is stored.
                OnPropertyChanged(nameof(SearchMsg));

            }
        }
        public string SearchMsg
        {
            get => IsSearchOnlyInSelectedMatGroup ? AppResources.SearchInSelectedGroup : AppResources.SearchInAllGroups;
        }

        public string Language
        {
            get { return _language; }
            set
            {
                SetProperty(ref _language, value);
                _properties.Update(Constants.Language, value.ToString());
            }
        }
        public string LanguageMsg
        {
            get => AppResources.ChangeLanguageMsg;
        }
        public void SetLocaleLanguage(int index)
        {
            // The code is stored through the Language setter before the locale changes, so the
            // persisted value and the active locale agree.
            Language = GetLanguageCode(index);
            LocalizeManager.ChangeLocale(Language);
        }
        public string GetLanguageCode(int selectedIndex)
        {
            // Index 0 maps to English, 1 to Arabic, and any other index, including negatives, to
            // the default code.
            switch (selectedIndex)
            {
                case 0:
                    return Constants.EnglishLanguageCode;

                case 1:
                    return Constants.ArabicLanguageCode;
            }
            return Constants.DefaultLanguageCode;
        }
    }

}
