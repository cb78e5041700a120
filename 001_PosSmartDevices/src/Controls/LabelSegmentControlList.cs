/*
 * Builds one LabelSegmentControl row per StationPrinterAdditionalCopyViewModel each time
 * ItemsSource is given a new list. Each row's three labels bind one way, and its segment selection
 * and entry text bind two way, to that item. Adding to or removing from the same List instance
 * raises no change, so the rows are rebuilt only when a different list is assigned.
 */
using System.Collections.Generic;
using PosSmartDevices.PageModels.Printing;
using Xamarin.Forms;

namespace PosSmartDevices.Controls
{
	public class LabelSegmentControlList : StackLayout
	{
		/// <summary>
		/// The default is an empty list, and no property-changed callback runs for it, so an
		/// unbound control has no rows.
		/// </summary>
		public static BindableProperty ItemsSourceProperty = BindableProperty.Create<LabelSegmentControlList, List<StationPrinterAdditionalCopyViewModel>>(
			w => w.ItemsSource,
			new List<StationPrinterAdditionalCopyViewModel>(),
			BindingMode.TwoWay,
			propertyChanged: OnItemsSourceChanged);

		public List<StationPrinterAdditionalCopyViewModel> ItemsSource
		{
			get => (List<StationPrinterAdditionalCopyViewModel>)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public LabelSegmentControlList()
		{
		}

		static void OnItemsSourceChanged(BindableObject bindable, List<StationPrinterAdditionalCopyViewModel> oldValue, List<StationPrinterAdditionalCopyViewModel> newValue)
		{
			// Children are cleared before the null check, so a non-LabelSegmentControlList
			// bindable throws here; a null newValue just leaves the rows cleared.
			var uc = bindable as LabelSegmentControlList;
			uc.Children.Clear();
			if (uc != null && newValue != null)
			{
				foreach (var newItem in newValue)
				{
					var labelSegment = new LabelSegmentControl();
					// Each binding uses the item itself as its Source, so a row reads from its own
					// item and not from the control's BindingContext.
					labelSegment.SetBinding(LabelSegmentControl.Label1TextProperty, new Binding("HeaderText1", BindingMode.Default, null, null, null, newItem));
					labelSegment.SetBinding(LabelSegmentControl.Label2TextProperty, new Binding("HeaderText2", BindingMode.Default, null, null, null, newItem));
					labelSegment.SetBinding(LabelSegmentControl.Label3TextProperty, new Binding("HeaderText3", BindingMode.Default, null, null, null, newItem));
					labelSegment.SetBinding(LabelSegmentControl.SelectedSegmentControlProperty, new Binding("IsUsed", BindingMode.TwoWay, null, null, null, newItem));
					labelSegment.SetBinding(LabelSegmentControl.EntryTextProperty, new Binding("CopyPrintSettingHeaderCount", BindingMode.TwoWay, null, null, null, newItem));
					uc.Children.Add(labelSegment);
				}
			}
		}
	}
}
