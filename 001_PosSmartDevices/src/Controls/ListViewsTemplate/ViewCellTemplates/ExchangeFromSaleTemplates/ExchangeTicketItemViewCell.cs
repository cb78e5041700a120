/*
 * Builds one list row for an item on a sold ticket during an exchange: a seven-column grid that
 * shows the item's image, name, unit, available quantity and price, bound to a ticket item view
 * model. The constructor creates every view and binding. When the row gets its binding context,
 * the cell caches that view model and hands its OnNumberChanged to the quantity control. Column 6
 * holds both a number control and a serial numbers button, and bound visibility decides which one
 * shows. The serial numbers popup calls back with the chosen serials, which are written to the
 * ticket item, set the return quantity and close the popup.
 */
using System;
using System.Linq;
using FFImageLoading.Forms;
using PosSmartDevices.Pages;
using PosSmartDevices.Utilities;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates.ExchangeFromSaleTemplates
{
    public class ExchangeTicketItemViewCell : ViewCell
    {
        /// <summary>
        /// Set only in OnCurrentBindingContextChanged, so it stays null until a TicketItemViewModel
        /// arrives as binding context; the event handlers check it before use.
        /// </summary>
        private PageModels.TicketItemViewModel viewModel;
        /// <summary>
        /// Kept as a field so the binding-context handler can wire the view model's OnNumberChanged
        /// into it after construction.
        /// </summary>
        private CustomControls.NumberOperationsControl materialQuantity;
        /// <summary>
        /// Holds the popup that was opened so OnDoneSerialNumbers can remove that same instance.
        /// </summary>
        private SerialNumbersPage _serialNumbersPage;

        public ExchangeTicketItemViewCell()
        {
            var lineColor = ApplicationResourceDictionary.GrayBorder;
            var generalFont = ApplicationResourceDictionary.DefaultFont;
            var fontSize = ApplicationResourceDictionary.ListItemFontSize;
            var mediumFontSize = ApplicationResourceDictionary.MediumFontSize;
            var smallFontSize = ApplicationResourceDictionary.SmallFontSize;
            var listItemTextColor = ApplicationResourceDictionary.ListItemTextColor;
            var mainLayout = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 3,
                BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor,
            };

            // Row 0 takes the remaining height, row 1 sizes to its content (the composition
            // label), and row 2 is one unit high for the separator line.
            mainLayout.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            mainLayout.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            mainLayout.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Absolute)
            });



            // Star weights are 1, 1.3, 1.3, 1.1, 1, 0.5 and 1.5, a total of 7.7, so column 6
            // (quantity or serials) gets about 1.5 / 7.7 ≈ 19% of the width left after spacing. No
            // child is placed in column 5, so it only adds space.
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1.3, GridUnitType.Star)
            });
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1.3, GridUnitType.Star)
            });
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1.1, GridUnitType.Star)
            });
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(.5, GridUnitType.Star)
            });
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1.5, GridUnitType.Star)
            });
            // UWP shows a bordered CircleImage, and other platforms use an FFImageLoading
            // CachedImage; both bind to Material.BackgroundImage and span rows 0–1 of column 0.
            if (Device.RuntimePlatform == "UWP")
            {
                var materialImage = new ImageCircle.Forms.Plugin.Abstractions.CircleImage
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 15, 0),
                    Aspect = Aspect.AspectFit,
                    BorderColor = ApplicationResourceDictionary.GrayBorder,
                    BorderThickness = 1,
                };

                materialImage.SetBinding(Image.SourceProperty, "Material.BackgroundImage");
                mainLayout.Children.Add(materialImage, 0, 0);
                Xamarin.Forms.Grid.SetRowSpan(materialImage, 2);
            }
            else
            {
                FFImageLoading.Forms.CachedImage materialImage = new FFImageLoading.Forms.CachedImage
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0,0,15,0),
                };
                // Downsampling to the view size with a memory-only cache keeps decoded bitmaps no
                // larger than the row needs.
                materialImage.InputTransparent = false;
                materialImage.DownsampleToViewSize = true;
                materialImage.CacheType = FFImageLoading.Cache.CacheType.Memory;
                materialImage.BitmapOptimizations = true;
                materialImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "Material.BackgroundImage");
                mainLayout.Children.Add(materialImage, 0, 0);
                Xamarin.Forms.Grid.SetRowSpan(materialImage, 2);
            }

            var materialQuantityCircleLb = new CircleLabel
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 35,
                WidthRequest = 35,
                Radius = 9,
                FontSize = ApplicationResourceDictionary.SmallFontSize,
            };

            // The badge text follows QtyText on the view model.
            materialQuantityCircleLb.SetBinding(CircleLabel.CircleTextProperty, "QtyText", BindingMode.TwoWay);


            // A fixed width with NoWrap keeps long names on one line instead of growing the row.
            var nameLabel = new Label
            {
                FontFamily = generalFont,
                FontSize = fontSize,
                WidthRequest = 160,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3),
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = listItemTextColor,
            };

            nameLabel.SetBinding(Label.TextProperty, "Material.RoundLocalizedName");

            var composition = new Label
            {
                FontFamily = generalFont,
                FontSize = smallFontSize,
                WidthRequest = 160,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3),
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Color.Black,
            };
            composition.SetBinding(Label.TextProperty, "Material.CompositionNameLocale");

            var measurementUnit = new Label
            {
                FontFamily = generalFont,
                FontSize = fontSize,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(3),
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = listItemTextColor,
            };

            measurementUnit.SetBinding(Label.TextProperty, "UnitName");

            var availableQty = new Label
            {
                FontFamily = generalFont,
                FontSize = fontSize,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(3),
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = listItemTextColor,
            };

            availableQty.SetBinding(Label.TextProperty, "AvailableQtyText", BindingMode.TwoWay);

            var materialPrice = new Label
            {
                FontFamily = generalFont,
                FontSize = fontSize,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(3),
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = listItemTextColor,
            };

            materialPrice.SetBinding(Label.TextProperty, "NetPriceWithTaxText");

            // The quantity to return may be zero but never negative.
            materialQuantity = new CustomControls.NumberOperationsControl
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 3,
                Margin = 7,
                Padding = 1,
                ButtonWidthRequest = 40,
                ButtonHeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AllowNegativeNumber = false,
				AllowZero = true,
            };

			// A change made through the control is forwarded to the view model's
			// OnMaterialQtyChangedEvent once a view model is bound.
			materialQuantity.NumberChangeEvent += MaterialQuantity_NumberChangeEvent;

            // TwoWay keeps QtyToReturn and the control in step in both directions, so the value
            // OnDoneSerialNumbers sets also shows here.
            materialQuantity.SetBinding(CustomControls.NumberOperationsControl.NumberProperty, "QtyToReturn", BindingMode.TwoWay);
			// This control and the serial numbers button share column 6. Their visibility comes
			// from two separate properties, WithoutSerialNumbers and HasSerialNumbers, so the view
			// model decides which one appears.
			materialQuantity.SetBinding(VisualElement.IsVisibleProperty, "WithoutSerialNumbers");

			var serialNumbers = new Button
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.White,
				Margin = 7,
				Style = ApplicationResourceDictionary.DarkBlueButtonStyle,
				FontSize = ApplicationResourceDictionary.SmallFontSize,
			};

            serialNumbers.SetBinding(Button.TextProperty, "SerialNumbersText", BindingMode.TwoWay);
            serialNumbers.SetBinding(VisualElement.IsVisibleProperty, "HasSerialNumbers");
            // The button can be visible but disabled when CanOpenSerialNumbers is false.
            serialNumbers.SetBinding(VisualElement.IsEnabledProperty, "CanOpenSerialNumbers");
			serialNumbers.Clicked += ShowSerialNumbersPage;

			// Added after the image in the same cell, so the badge is drawn on top of it in the
			// top-right corner, from its End/Start options.
			mainLayout.Children.Add(materialQuantityCircleLb, 0, 0);
            mainLayout.Children.Add(nameLabel, 1, 0);
            mainLayout.Children.Add(measurementUnit, 2, 0);
            mainLayout.Children.Add(availableQty, 3, 0);
            mainLayout.Children.Add(materialPrice, 4, 0);
			mainLayout.Children.Add(materialQuantity, 6, 0);
			mainLayout.Children.Add(serialNumbers, 6, 0);
			mainLayout.Children.Add(composition, 1, 1);

			// Both span rows 0 and 1, so they sit vertically centred beside the name and
			// composition lines.
			Xamarin.Forms.Grid.SetRowSpan(materialQuantity, 2);
			Xamarin.Forms.Grid.SetRowSpan(serialNumbers, 2);

            // Off iOS, a one-unit Frame in row 2 spans all seven columns as the row separator.
            if (Device.RuntimePlatform != "iOS")
            {
                Frame lineView = new Frame()
                {
                    BackgroundColor = ApplicationResourceDictionary.ListViewSeparatorColor,
                    HeightRequest = 1,
                    HasShadow = false,
                };
                mainLayout.Children.Add(lineView, 0, 2);
                Xamarin.Forms.Grid.SetColumnSpan(lineView, 7);
            }

            // The handler runs when the binding context reaches the grid, which is when the row's
            // item is known.
            mainLayout.BindingContextChanged += this.OnCurrentBindingContextChanged;
            this.View = mainLayout;
        }
		private void MaterialQuantity_NumberChangeEvent()
		{
			// Ignores changes raised before a view model is bound.
			if (viewModel == null)
				return;

			viewModel.OnMaterialQtyChangedEvent();
		}

        /// <summary>
        /// If the context is not a TicketItemViewModel, viewModel becomes null and the command
        /// assigned for the previous item stays on the control.
        /// </summary>
        void OnCurrentBindingContextChanged(object sender ,EventArgs e)
        {
            // Returns if the cell's View has not been assigned.
            if (this.View == null) return;
            this.viewModel = this.View.BindingContext as PageModels.TicketItemViewModel;
            if (this.viewModel != null)
            {
                this.materialQuantity.NumberChangedCommand = this.viewModel.OnNumberChanged;
            }
        }


		/// <summary>
		/// Builds a new popup on each click from the bound item's Material and view model, set up
		/// for a returned-sales ticket opened from an exchange return, with OnDoneSerialNumbers as
		/// the callback.
		/// </summary>
		private async void ShowSerialNumbersPage(object sender, EventArgs e)
		{
            _serialNumbersPage = new Pages.SerialNumbersPage(viewModel.Material, viewModel, OnDoneSerialNumbers, PosSmartDevices.Enum.TicketType.ReturnedSales, PosSmartDevices.Enum.SerialNumbersPageCalledFrom.ExchangeReturn, true);
            await PopupNavigation.Instance.PushAsync(_serialNumbersPage);
		}
        private async void OnDoneSerialNumbers(System.Collections.Generic.List<PageModels.SerialNumberItemViewModel> addedSerialNumbers, Models.Material mat, PageModels.TicketItemViewModel ticketItem)
        {
            // If any argument or the cached view model is null, it returns without closing the
            // popup.
            if (ticketItem == null || addedSerialNumbers == null || viewModel == null)
                return;

            // Suppose the popup returns 5 serials with 2 selected: SelectedSerialNumbers holds
            // those 2, SerialNumbers holds all 5 serial strings, SerialNumbersCount becomes "5",
            // and QtyToReturn becomes 2.
            ticketItem.SelectedSerialNumbers = addedSerialNumbers.Where(s => s.Selected == true).ToList();
            ticketItem.SerialNumbers = addedSerialNumbers.Select(s => s.SerialNumber).ToList();
            ticketItem.SerialNumbersCount = ticketItem.SerialNumbers.Count.ToString();
            // This sets the cell's own view model, not the ticketItem argument, and the TwoWay
            // binding pushes the value back to the number control.
            viewModel.QtyToReturn = ticketItem.SelectedSerialNumbers.Count;
            // Closes the stored popup only after the ticket item has been updated.
            await PopupNavigation.Instance.RemovePageAsync(_serialNumbersPage);
        }
	}
}
