/*
 * Picks the list cell template for ShiftDiegst detail rows: external-operation items get one view
 * cell, other detail items get another, and anything else gets no template. Both templates are
 * built once in the constructor and reused for every item.
 */
using PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates;
using PosSmartDevices.PageModels;
using Xamarin.Forms;

namespace PosSmartDevices.Utilities
{
    public class ShiftDiegstDetailDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _shiftDiegstDetailDataTemplate;
        private readonly DataTemplate _shiftDiegstExternalOperationsDataTemplate;


        public ShiftDiegstDetailDataTemplateSelector()
        {
            _shiftDiegstDetailDataTemplate = new DataTemplate(typeof(ShiftDiegstDetailViewCell));
            _shiftDiegstExternalOperationsDataTemplate = new DataTemplate(typeof(ShiftDiegstExternalOperationsDetailViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Checked first so that an external-operations item gets its own template even if it
            // is also a ShiftDiegstDetailItem.
            if (item is ShiftDiegstExternalOperationsDetailItem)
                return _shiftDiegstExternalOperationsDataTemplate;
            return item is ShiftDiegstDetailItem
                ? _shiftDiegstDetailDataTemplate
                : null;
        }
    }
}
