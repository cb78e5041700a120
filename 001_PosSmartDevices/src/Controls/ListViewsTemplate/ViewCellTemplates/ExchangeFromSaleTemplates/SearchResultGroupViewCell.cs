/*
 * Builds the dark-blue group header for exchange-from-sale search results. It holds a 24-unit
 * state icon in an auto-width column and the bold period date in the remaining width. Tapping the
 * icon hands control to the bound SearchResultViewModel through RaiseOnHeaderTapped. Both the icon
 * and the date text come from bindings, StateIcon and PeriodDateText.
 */
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Utilities;

using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates.ExchangeFromSaleTemplates
{
	public class SearchResultGroupViewCell : ViewCell
	{
		public SearchResultGroupViewCell ()
		{
			Grid grid = new Grid
			{				
				HeightRequest = 40,
				Padding = 2,
				Margin = new Thickness (0, 2, 0, 2),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				ColumnSpacing = 0,
				BackgroundColor = ApplicationResourceDictionary.DarkBlue
            };


			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			// The auto column sizes to the 24-wide icon; the date column takes whatever width is
			// left.
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1.0, GridUnitType.Auto) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1.0, GridUnitType.Star) });
					
			Image imgState = new Image
			{						
				HorizontalOptions = LayoutOptions.Start,				
                VerticalOptions = LayoutOptions.Center,
				Margin= new Thickness(0),
                BackgroundColor= Color.Transparent,
                WidthRequest = 24,
                HeightRequest = 24,
			};

			imgState.SetBinding (Image.SourceProperty, "StateIcon");
			// The tap recognizer sits on the icon only, so taps on the date text do not reach
			// OnHeaderTapped.
			TapGestureRecognizer tapGestureRecForExpand = new TapGestureRecognizer();
			tapGestureRecForExpand.Command = new Command(OnHeaderTapped);
			imgState.GestureRecognizers.Add(tapGestureRecForExpand);

			Label labelDateValue = new Label
            {             
                FontSize = ApplicationResourceDictionary.ListItemFontSize,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0),
                LineBreakMode = LineBreakMode.NoWrap
            };
            labelDateValue.SetBinding(Label.TextProperty, "PeriodDateText", BindingMode.TwoWay);

            grid.Children.Add(imgState, 0, 0);
            grid.Children.Add(labelDateValue, 1, 0);

            View = grid;
        }

		void OnHeaderTapped(object obj)
		{
			// Any other binding context type, or none at all, makes the tap do nothing.
			var expandableViewModel = BindingContext as PageModels.ExchangeFromSaleViewModels.SearchResultViewModel;
			if (expandableViewModel != null)
			{
				expandableViewModel.RaiseOnHeaderTapped ();
			}
		}
		/// <summary>
		/// Adds nothing beyond the base behaviour.
		/// </summary>
		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();
		}

        void ListView_ItemTapped (object sender, ItemTappedEventArgs e)
		{
			// Returns early on null args; otherwise sender must be a ListView because the cast
			// throws for anything else, and clearing SelectedItem drops the row highlight.
			if (e == null)
				return; 
			((ListView)sender).SelectedItem = null; // De-select the row
		}
	}
}
