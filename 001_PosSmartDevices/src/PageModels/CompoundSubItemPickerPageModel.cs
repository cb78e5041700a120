/*
 * Bindable state for picking sub-items of a compound item: the selected segment elements and the
 * compound item's name, each raising change notification through SetProperty.
 */
using System.Collections.ObjectModel;

namespace PosSmartDevices.PageModels
{
    public class CompoundSubItemPickerPageModel : Base.ViewModelBase
    {
        /// <summary>
        /// Elements are typed as object, so any segment element type can be bound.
        /// </summary>
        private ObservableCollection<object> _selectedSegmentElement;
        public ObservableCollection<object> SelectedSegmentElement
        {
            get
            {
                return _selectedSegmentElement;
            }
            set
            {
                SetProperty(ref _selectedSegmentElement, value);
            }
        }
        private string _compoundItemName;
        public string CompoundItemName
        {
            get
            {
                return _compoundItemName;
            }
            set
            {
                SetProperty(ref _compoundItemName, value);
            }
        }
    }
    
}
