/*
 * Recolours list items as the selection changes: each deselected ViewCellViewModel gets the normal
 * list colours back, and each newly selected one gets the selected colours, so cells bound to
 * those properties follow the selection.
 */
using PosSmartDevices.Utilities;
using Syncfusion.ListView.XForms;

namespace PosSmartDevices.Controls
{
    public class CustomListView : SfListView
    {
        public CustomListView()
        {
            SelectionChanged += CustomListView_ItemSelected;
        }

        /// <summary>
        /// Removed items are handled before added ones, so an item in both lists ends up with the
        /// selected colours; items of any other type are skipped.
        /// </summary>
        private void CustomListView_ItemSelected(object sender, ItemSelectionChangedEventArgs e)
        {
            foreach (var item in e.RemovedItems)
            {
                var removedItemViewModel = item as ViewCellViewModel;
                if (removedItemViewModel != null)
                {
                    removedItemViewModel.BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
                    removedItemViewModel.TextColor = ApplicationResourceDictionary.ListItemTextColor;
                }
            }

            foreach (var item in e.AddedItems)
            {
                var addedItemViewModel = item as ViewCellViewModel;
                if (addedItemViewModel != null)
                {
                    addedItemViewModel.BackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
                    addedItemViewModel.TextColor = ApplicationResourceDictionary.SelectedListItemTextColor;
                }
            }
        }
    }
}
