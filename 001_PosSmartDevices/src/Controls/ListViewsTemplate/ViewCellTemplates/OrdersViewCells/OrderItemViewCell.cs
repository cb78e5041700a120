/*
 * Builds a list cell for one ticket line, laid out in code. The first row holds a circular product
 * image with a quantity badge over it, the item name, an optional special-offer icon and the unit
 * text. A composition description sits under them, and a one-unit separator line runs along the
 * bottom. The image is a CircleImage on UWP and an FFImageLoading CachedImage with a circle
 * transformation elsewhere. Every value is bound by property path to the cell's BindingContext,
 * including nested paths under Material.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using FFImageLoading.Transformations;
using PosSmartDevices.PageModels;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates.OrdersViewCells
{
    public class OrderItemViewCell : ViewCell
    {
        TicketItemViewModel viewModel;
        public OrderItemViewCell()
        {
            var myBorders = ApplicationResourceDictionary.GrayBorder;
            var mainFont = ApplicationResourceDictionary.DefaultFont;
            var mainFontSize = ApplicationResourceDictionary.ListItemFontSize;
            var largeFontSize = ApplicationResourceDictionary.MediumFontSize;
            var smallFontSize = ApplicationResourceDictionary.SmallFontSize;
            viewModel = BindingContext as TicketItemViewModel;


            // There are two star rows sharing the height equally, plus a fixed one-unit row for
            // the separator. The grid has 3 units of padding at top and bottom and 3 units between
            // rows and columns.
            var gridCell = new Grid
            {
                Padding = new Thickness(0, 3, 0, 3),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 3,
                RowSpacing = 3
            };
            gridCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1,GridUnitType.Star) });
            gridCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });

            // The column weights 0.8, 2, 0.3 and 0.7 total 3.8. A 380-unit width, before spacing,
            // therefore becomes 80 for the image, 200 for the name, 30 for the offer icon and 70
            // for the unit text.
            gridCell.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.8, GridUnitType.Star)
            });
            gridCell.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(2, GridUnitType.Star)
            });
            gridCell.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.3, GridUnitType.Star)
            });
            gridCell.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.7, GridUnitType.Star)
            });

            // BackgroundColorProperty is inherited by Label from VisualElement, so this binding
            // sets the Grid's own background.
            gridCell.SetBinding(Label.BackgroundColorProperty,
                  new Binding("BackgroundColor") { Mode = BindingMode.TwoWay });
            // The platform is compared against the literal "UWP". There, CircleImage draws the
            // circular crop and the one-unit border; on other platforms the CircleTransformation
            // below does it.
            if (Device.RuntimePlatform == "UWP")
            {
                var img = new CircleImage
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 15, 0),
                    Aspect = Aspect.AspectFit,
                    BorderColor = ApplicationResourceDictionary.GrayBorder,
                    BorderThickness = 1
                };
                img.SetBinding(Image.SourceProperty, new Binding("Material.BackgroundImage"));
                gridCell.Children.Add(img, 0, 0);
                Grid.SetRowSpan(img,2);
            }
            else
            {
                // The image is downsampled to about the size it is shown at, and its cache is kept
                // in memory only.
                var cachedImg = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                cachedImg.InputTransparent = false;
                cachedImg.DownsampleToViewSize = true;
                cachedImg.CacheType = FFImageLoading.Cache.CacheType.Memory;
                cachedImg.BitmapOptimizations = true;
                // Crops the image to a circle with a border of width 5 in the given colour.
                cachedImg.Transformations.Add(new CircleTransformation(5, "#CFD7DD"));
                cachedImg.SetBinding(CachedImage.SourceProperty, new Binding("Material.BackgroundImage"));
                gridCell.Children.Add(cachedImg, 0, 0);
                Grid.SetRowSpan(cachedImg,2);
            }
            // The badge requests 35 by 35 and is aligned End and Start, which places it in the top
            // end corner of the image column.
            var lblQty = new CircleLabel
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 35,
                WidthRequest = 35,
                Radius =9,
                FontSize = ApplicationResourceDictionary.SmallFontSize
            };
            lblQty.SetBinding(CircleLabel.CircleTextProperty, new Binding("QtyText", mode: BindingMode.TwoWay));

            var name = new Label
            {
                FontFamily = mainFont,
                FontSize = mainFontSize,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(3),
                LineBreakMode = LineBreakMode.NoWrap
            };
            name.SetBinding(Label.TextColorProperty, "TextColor");
            name.SetBinding(Label.TextProperty, new Binding("Material.RoundLocalizedName"));

            // This icon is visible only while the bound IsSpecialOfferImageVisible is true, and
            // its picture comes from SpecialOfferImageSource.
            var lblSpecialImg = new CachedImage
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 3, 0, 3),
                WidthRequest = 35,
                HeightRequest = 35,
                InputTransparent = false,
                DownsampleToViewSize = true,
                CacheType = FFImageLoading.Cache.CacheType.Memory,
                BitmapOptimizations = true
            };
            lblSpecialImg.SetBinding(Image.IsVisibleProperty, "IsSpecialOfferImageVisible", BindingMode.TwoWay);
            lblSpecialImg.SetBinding(CachedImage.SourceProperty, "SpecialOfferImageSource");
            var priceLabel = new Label
            {
                FontFamily = mainFont,
                FontSize = mainFontSize,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(3),
                LineBreakMode = LineBreakMode.NoWrap
            };
            priceLabel.SetBinding(Label.TextColorProperty, "TextColor");
            priceLabel.SetBinding(Label.TextProperty, new Binding("UnitName"));
            var lblDesc = new Label
            {
                FontFamily = mainFont,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.CharacterWrap,
                TextColor = Color.Green
            };
            // This binding replaces the Green set above once the item supplies SecondaryTextColor.
            lblDesc.SetBinding(Label.TextColorProperty, "SecondaryTextColor");
            lblDesc.SetBinding(Label.TextProperty, new Binding(path: "Material.CompositionNameLocale"));

            var myBordersFootr = new Frame
            {
                BackgroundColor = ApplicationResourceDictionary.ListViewSeparatorColor,
                HeightRequest = 1,
                HasShadow = false
            };

            // The badge goes into the same cell with the same two-row span as the image. Because
            // it is added afterwards, it is drawn on top.
            gridCell.Children.Add(lblQty, 0, 0);
            Grid.SetRowSpan(lblQty, 2);
            gridCell.Children.Add(name, 1, 0);
            gridCell.Children.Add(lblSpecialImg, 2, 0);
            gridCell.Children.Add(priceLabel, 3, 0);
            // The description starts under the name and spans columns 1 to 3, using the width of
            // the name, icon and unit columns. CharacterWrap lets it break mid-word onto further
            // lines.
            gridCell.Children.Add(lblDesc, 1, 1);
            Grid.SetColumnSpan(lblDesc, 3);
            // Unlike the driver cell, this separator is added on every platform and spans all four
            // columns.
            gridCell.Children.Add(myBordersFootr, 0, 2);
            Grid.SetColumnSpan(myBordersFootr, 4);
            
            View = gridCell;
        }
    }
}
