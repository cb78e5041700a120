using System;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using PosSmartDevices.Pages.TicketItemsOperations;
using PosSmartDevices.ValueConverters;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using PosSmartDevices.PageModels;
using PosSmartDevices.Utilities;
using ImageCircle.Forms.Plugin.Abstractions;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    /// <summary>
    /// This class represent a view cell template for ticket items
    /// </summary>
    public class TicketItemViewCell : ViewCell
    {
        /// <summary>
        /// A constructor that definea a new ticket item view cell template
        /// </summary>
        /// <param name="Init">A value that indicates whether the cell layout will be created or not</param>
        public TicketItemViewCell(bool Init = true)
        {

            // Passing false leaves View unset, so the caller must give the cell a view itself
            // before it is shown.
            if (Init)
            {
                //Create the component of the cell
                var cellLayout = GetCellLayout();
                //Define a main layout as a view for the cell
                View = cellLayout;

            }

        }


        /// <summary>
        /// This function creates a view for the cell layout
        /// </summary>
        /// <returns>A view for the cell layout</returns>
        public Grid GetCellLayout()
        {
            //Resources
            var GrayBorder = ApplicationResourceDictionary.GrayBorder;
            var darkBlue = ApplicationResourceDictionary.DarkBlue;
            var defaultFont = ApplicationResourceDictionary.DefaultFont;
            var listItemFontSize = ApplicationResourceDictionary.ListItemFontSize;

            //Create the components of the cell template

            var materialNameLabel = CreateMaterialNameLabel(defaultFont, listItemFontSize);

            var unitLabel = CreateUnitLabel(defaultFont);

            var compositionNameLabel = CreateCopmositionNameLabel(defaultFont);

            var priceGrid = CreatePriceGrid(listItemFontSize);

            var materialImageAbsolute = CreateMaterialImageLayout(GrayBorder, darkBlue, listItemFontSize);

            var deleteImage = CreateDeleteItemImage();

            var clickLayout = CreateClickLayout();


            var cellLayout = CreateMainCellLayout(materialImageAbsolute, materialNameLabel, unitLabel, compositionNameLabel, priceGrid, clickLayout, deleteImage);
            return cellLayout;
        }

        /// <summary>
        /// This function contructs the main cell layout template 
        /// </summary>
        /// <param name="materialImageAbsolute">An absolute layout for the circular material image</param>
        /// <param name="materialNameLabel">A label os the material's name</param>
        /// <param name="unitLabel">A label for the unit of the material</param>
        /// <param name="compositionNameLabel">A label for the composition's name of the material</param>
        /// <param name="priceGrid">A grid containe the price of the material</param>
        /// <param name="clickLayout">A layout to handle te click events</param>
        /// <param name="deleteImage">The delete image of the ticket item</param>
        /// <returns>A grid view that represent the ticket item view cell template</returns>
        private Grid CreateMainCellLayout(AbsoluteLayout materialImageAbsolute, Label materialNameLabel, Label unitLabel, Label compositionNameLabel, Grid priceGrid, CachedImage clickLayout,CachedImage deleteImage)
        {
            //construct a grid that represents the main cell view template 
            var cellLayout = new Grid
            {
                ColumnSpacing = 4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 90
            };
            //Get the column definations for the main cell view
            CellLayoutGirdColumnDefinitions(cellLayout);

            //Get the row definations for the main cell view
            CellLayoutGirdRowDefinitions(cellLayout);
           
            //Add the components to the grids
            cellLayout.Children.Add(materialImageAbsolute, 0, 0);
            // The image and quantity badge span all three rows, so the picture keeps its column
            // whatever heights the bound rows take.
            Grid.SetRowSpan(materialImageAbsolute, 3);
            cellLayout.Children.Add(materialNameLabel, 1, 0);
            cellLayout.Children.Add(unitLabel, 1, 1);
            cellLayout.Children.Add(compositionNameLabel, 1, 2);
            Grid.SetColumnSpan(compositionNameLabel, 2);

            cellLayout.Children.Add(priceGrid, 2, 0);
            // The price grid spans all three rows and has its own two-row layout for the offer
            // price and the struck-through price.
            Grid.SetRowSpan(priceGrid, 3);

            // The delete icon spans only the first two rows, so the composition row below it stays
            // free; the composition label spans columns 1 and 2 and never reaches column 3.
            cellLayout.Children.Add(deleteImage, 3, 0);
            Grid.SetRowSpan(deleteImage, 2);

            // The tap overlay is added after the labels, image and price so it sits on top of them
            // in columns 0 to 2 and catches taps anywhere there; column 3 is left out so taps on
            // the delete icon reach its own recognizer instead of opening the actions popup.
            cellLayout.Children.Add(clickLayout, 0, 0);
            Grid.SetRowSpan(clickLayout, 3);
            Grid.SetColumnSpan(clickLayout, 3);

            //Set the binding on the background
            cellLayout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor", BindingMode.TwoWay);
            return cellLayout;
        }


        /// <summary>
        /// This function defines the grid column for the main cell layout
        /// </summary>
        /// <param name="cellLayout">A grid for the main layout of the cell</param>
        private void CellLayoutGirdColumnDefinitions(Grid cellLayout)
        {
            // Star widths share what is left after the margin and spacing in the ratio 0.7 : 1 :
            // 1.2 : 0.2, so with 310 units left the image column gets about 70, the name column
            // 100, the price column 120 and the delete column 20.
            cellLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.7, GridUnitType.Star)
            });
            cellLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            cellLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.2, GridUnitType.Star)
            });

            cellLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.2, GridUnitType.Star)
            });

            // The fifth column is a fixed 10-unit margin on the right; no child is placed in it.
            cellLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(10, GridUnitType.Absolute)
            });

        }

        /// <summary>
        /// This function defines the grid rows for the main cell layout
        /// </summary>
        /// <param name="cellLayout">A grid for the main layout of the cell</param>
        private void CellLayoutGirdRowDefinitions(Grid cellLayout)
        {
            var rowDefinitions1 = new RowDefinition();
            var rowDefinitions2 = new RowDefinition();
            var rowDefinitions3 = new RowDefinition();
            // Each row height is bound to the item's view model, so the view model decides how the
            // 90-unit cell height is split between name, unit and composition rows; these bindings
            // resolve against the cell's binding context.
            rowDefinitions1.SetBinding(RowDefinition.HeightProperty, "MaterialNameUnitRow");
            rowDefinitions2.SetBinding(RowDefinition.HeightProperty, "UnitRow");
            rowDefinitions3.SetBinding(RowDefinition.HeightProperty, "CompositionNameUnitRow");
            cellLayout.RowDefinitions.Add(rowDefinitions1);
            cellLayout.RowDefinitions.Add(rowDefinitions2);
            cellLayout.RowDefinitions.Add(rowDefinitions3);
        }


        /// <summary>
        /// This function construct a material image absolute layout
        /// </summary>
        /// <param name="lightGray">A light gray color </param>
        /// <param name="darkBlue">A dark blue color </param>
        /// <param name="fontSize">Y font size for the quantity label</param>
        /// <returns>An absolute layout for the image of the material</returns>
        private AbsoluteLayout CreateMaterialImageLayout(Color lightGray, Color darkBlue, double fontSize)
        {
            //Create a new absolute layout for the material image
            var materialImageAbsolute = new AbsoluteLayout();

            // This is a binding path, not an image file; both image variants bind their source to
            // the material's background image.
            const string imageSource = "Material.BackgroundImage";
            //Create a new image for the material image
            if (Device.RuntimePlatform.Equals(Device.UWP))
            {
                CircleImage materialImage = CreateCircleImage(lightGray, imageSource);

                // On UWP a fixed 70 by 70 circle image is placed with proportional position and
                // its own size; on other platforms the cached image gets a circle transformation
                // and takes 70 percent of the layout in both directions.
                materialImageAbsolute.Children.Add(materialImage, new Rectangle(0.3, 0.2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            }
            else
            {
                var materialImage = CreateCircleCachedImage(imageSource);

                materialImageAbsolute.Children.Add(materialImage, new Rectangle(0, 0.2, 0.7, 0.7), AbsoluteLayoutFlags.All);
            }
            //create a new label for the quantity label
            Label quantityLabel = CreateQuantityLabel(fontSize);


            //construct a new view of a circle
            CircleView circleView = CreateCircleView(darkBlue);

            //Attach the component to the absolute layout
            materialImageAbsolute.Children.Add(circleView, new Rectangle(1, 0, 0.5, 0.5), AbsoluteLayoutFlags.All);
            // The quantity label is added after the circle and with the same bounds, so the number
            // is drawn centred on the badge in the top right quarter of the image area.
            materialImageAbsolute.Children.Add(quantityLabel, new Rectangle(1, 0, 0.5, 0.5), AbsoluteLayoutFlags.All);

            return materialImageAbsolute;
        }

        private CircleView CreateCircleView(Color darkBlue)
        {
            //construct a new view of a circle
            CircleView circleView = new CircleView{VerticalOptions = Device.RuntimePlatform == Device.iOS ? LayoutOptions.Center : LayoutOptions.CenterAndExpand, HorizontalOptions = Device.RuntimePlatform == Device.iOS ? LayoutOptions.Center : LayoutOptions.CenterAndExpand, Color = darkBlue };
            // On iOS the badge gets a fixed 35 by 35 size, a background color and a radius, and is
            // centred without expanding; other platforms keep only the circle color and expanding
            // options.
            if (Device.RuntimePlatform == Device.iOS)
            {
                circleView.BackgroundColor = darkBlue;
                circleView.HeightRequest = 35;
                circleView.WidthRequest = 35;
                circleView.Radius = 5;
            }
            return circleView;
        }

        /// <summary>
        /// This function creates a new label for the quantity label of the material
        /// </summary>
        /// <param name="fontSize">The required size for the label</param>
        /// <returns>A label for the quantity of the material</returns>
        private Label CreateQuantityLabel(double fontSize)
        {
            //construct a new label for the quantity of the material
            var quantityLabel = new Label { TextColor = Color.White, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, LineBreakMode = LineBreakMode.NoWrap, HorizontalTextAlignment = TextAlignment.Center, FontSize = fontSize };

            //attach the binding context to the quantity label
            quantityLabel.SetBinding(Label.TextProperty, new Binding("QtyText"));
            return quantityLabel;
        }

        /// <summary>
        /// This function creates a circular cached image view
        /// </summary>
        /// <param name="imageSource">the image source</param>
        /// <returns>A circular cached image view</returns>
        private CachedImage CreateCircleCachedImage(string imageSource)
        {
            //Create a new image for the material image
            var circleImage = new CachedImage
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 0, 0, 0),
                InputTransparent = false,
                DownsampleToViewSize = true,
                CacheType = FFImageLoading.Cache.CacheType.Memory,
                BitmapOptimizations = true
            };
            // The transformation crops the picture to a circle with a 10-unit border in the given
            // color, because a plain cached image has no circle shape of its own.
            circleImage.Transformations.Add(new CircleTransformation(10, "#CFD7DD"));

            //Attach the binding context of the image
            circleImage.SetBinding(CachedImage.SourceProperty, imageSource);
            return circleImage;
        }

        /// <summary>
        /// This function creates a new circular image
        /// </summary>
        /// <param name="lightGray">the border color for the image</param>
        /// <param name="imageSource">the image source</param>
        /// <returns>A new circuler image</returns>
        private CircleImage CreateCircleImage(Color lightGray, string imageSource)
        {
           
            //Creating a circular image
            var materialImage = new CircleImage { WidthRequest = 70, HeightRequest = 70, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BorderColor = lightGray, BorderThickness = 1f, Margin = new Thickness(0, 3, 0, 3), Aspect = Aspect.AspectFit };
            //Attaching the binding context of the image
            materialImage.SetBinding(Image.SourceProperty, imageSource);
            return materialImage;
        }


        /// <summary>
        /// This function creates a new grid layout for the price of a the material
        /// </summary>
        /// <param name="fontSize">the font size for the price labels</param>
        /// <returns>A grid layout that contains the price of the material</returns>
        private Grid CreatePriceGrid(double fontSize)
        {
            //Create the components of the price grid
            var specialOfferImage = CreateSpecialOfferImage();

            var priceLabel = CreatePriceLabel(fontSize);

            var priceWithoutOffersLabel = CreatePriceWithoutOffersLabel(fontSize);

            var prcieStrikeLineBoxView = CreatePriceStrikeLineBoxView();

            //Construct the layout of the price label
            var priceGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, ColumnSpacing = 1 };
            //add row definations for the grid
            priceGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            priceGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            //add column grid 
            priceGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.3, GridUnitType.Star)
            });
            priceGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            //Add the componets to the grid 
            priceGrid.Children.Add(specialOfferImage, 0, 0);
            Grid.SetRowSpan(specialOfferImage, 2);
            priceGrid.Children.Add(priceLabel, 1, 0);
            priceGrid.Children.Add(priceWithoutOffersLabel, 1, 1);
            
            // The strike line goes into the same cell as the original price so it is drawn over
            // that text; it is added after the label so it lies above it, and it shares the same
            // visibility binding so neither shows without the other.
            priceGrid.Children.Add(prcieStrikeLineBoxView, 1, 1);



            return priceGrid;
        }

        /// <summary>
        /// This function creates a new image that represents te delete image of the tocket item
        /// </summary>
        /// <returns>A new delete image for the ticket item</returns>
        private CachedImage CreateDeleteItemImage()
        {
            //Create a new image for the delete image
            var deleteItemImage = new CachedImage
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            //Attact the tap event handler 
            TapGestureRecognizer tapGestureDeleteItem = new TapGestureRecognizer();
            tapGestureDeleteItem.NumberOfTapsRequired = 1;
            tapGestureDeleteItem.Tapped += TapGesture_Tapped;
            deleteItemImage.GestureRecognizers.Add(tapGestureDeleteItem);
            //Attach the binding contex
            deleteItemImage.SetBinding(VisualElement.IsVisibleProperty, "IsNotReadOnly");
            deleteItemImage.SetBinding(CachedImage.SourceProperty, "DeleteItemImageSource");
            return deleteItemImage;
        }

        private void TapGesture_Tapped(object sender, EventArgs e)
        {
            TicketItemViewModel deletedTicketItem = null;
            // A tap that arrives while the cell has no binding context, or one of another type, is
            // ignored and nothing is deleted.
            if ((sender as CachedImage).BindingContext != null)
            {
                if ((sender as CachedImage).BindingContext is TicketItemViewModel)
                {
                    deletedTicketItem = (sender as CachedImage).BindingContext as TicketItemViewModel;
                    // The flag is set to true only on UWP and iOS and to false on every other
                    // platform, before the deletion is raised, so whatever handles the event can
                    // see which path it came from.
                    deletedTicketItem.isDeleteCalled = (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.iOS) ? true : false;
                    deletedTicketItem.RaiseOnTicketItemDeleted();
                }
            }
        }

        /// <summary>
        /// This function creates a new box view line strike for the price no offers label
        /// </summary>
        /// <returns>A box view line strike</returns>
        private BoxView CreatePriceStrikeLineBoxView()
        {

            //Configure a new strike line for the price label without offers
            var prcieStrikeLineBoxView = new BoxView { HeightRequest = 2, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Opacity = 0.7, BackgroundColor = Color.DarkRed, Color = Color.Gray };

            // Binding visibility two-way lets the view write back to the item's offer flag; the
            // image, the original price and the strike line all follow the same flag.
            prcieStrikeLineBoxView.SetBinding(VisualElement.IsVisibleProperty, "IsSpecialOfferImageVisible", BindingMode.TwoWay);
            return prcieStrikeLineBoxView;
        }

        /// <summary>
        /// This function creates a label that has a line strike for specify the non offers price
        /// </summary>
        /// <param name="fontSize">The font size of the label</param>
        /// <returns>A label that has a line strike to specify the price</returns>
        private Label CreatePriceWithoutOffersLabel(double fontSize)
        {
            //config the new label for no offers price
            var priceWithoutOffersLabel = new Label() { FontSize = fontSize, TextColor = Color.Gray, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, LineBreakMode = LineBreakMode.CharacterWrap, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            //add the text attached property
            priceWithoutOffersLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSpecialOfferImageVisible", BindingMode.TwoWay);
            // The crossed-out value is the price with original tax, formatted by the price
            // converter, while the upper label shows the net price text.
            priceWithoutOffersLabel.SetBinding(Label.TextProperty, "ValueWithOriginalTax", converter: new ValueToPriceConverter());
            return priceWithoutOffersLabel;
        }

        /// <summary>
        /// This function creates a new price material label 
        /// </summary>
        /// <param name="fontSize">The font size for the price label</param>
        /// <returns>a label for the price material of the item</returns>
        private Label CreatePriceLabel(double fontSize)
        {
            //config the new label 
            var priceLabel = new Label { FontSize = fontSize, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.EndAndExpand, LineBreakMode = LineBreakMode.CharacterWrap, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            //add the text attached property
            priceLabel.SetBinding(Label.TextColorProperty, "TextColor");
            priceLabel.SetBinding(Label.TextProperty, "NetPriceWithTaxText");
            return priceLabel;
        }

        /// <summary>
        /// This function creates a new image for the special offer of the ticket item
        /// </summary>
        /// <returns>An image for the special offer of the ticket item</returns>
        private CachedImage CreateSpecialOfferImage()
        {
            //config the special offer layout
            var specialOfferImageLayout = new CachedImage
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(2, 10, 2, 0),
                InputTransparent = false,
                DownsampleToViewSize = true,
                CacheType = FFImageLoading.Cache.CacheType.Memory,
                BitmapOptimizations = true
            };
            //add the isVisible attached property
            specialOfferImageLayout.SetBinding(VisualElement.IsVisibleProperty, "IsSpecialOfferImageVisible", BindingMode.TwoWay);
            //add the bitmap file attached property
            specialOfferImageLayout.SetBinding(CachedImage.SourceProperty, "SpecialOfferImageSource");
            return specialOfferImageLayout;
        }

        /// <summary>
        /// This function creates a new composition label for the description of the material
        /// </summary>
        /// <param name="fontFamily">The font family for the label</param>
        /// <returns>A label for the composition name of the material</returns>
        private Label CreateCopmositionNameLabel(string fontFamily)
        {
            //Config the label for the composition name of the material
            var compositionNameLabel = new Label { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap, FontFamily = fontFamily, TextColor = Color.Green };
            //add the attached propty for the text color
            compositionNameLabel.SetBinding(Label.TextColorProperty, "SecondaryTextColor");
            //add the attached property for the text
            compositionNameLabel.SetBinding(Label.TextProperty, new Binding("Material.CompositionNameLocale"));
            return compositionNameLabel;
        }

        /// <summary>
        /// This function creates a new label for the unit of the material
        /// </summary>
        /// <param name="fontFamily">The font family for the label</param>
        /// <returns>A label for the unit of the material</returns>
        private Label CreateUnitLabel(string fontFamily)
        {
            //Config the unit label
            var unitLabel = new Label { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.StartAndExpand, FontFamily = fontFamily, TextColor = Color.Gray, VerticalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
            //attch the binding contexts to the label
            unitLabel.SetBinding(Label.TextColorProperty, "ThirdTextColor");
            unitLabel.SetBinding(Label.TextProperty, new Binding("UnitText"));
            return unitLabel;
        }

        /// <summary>
        /// This function creates a new label for the material name
        /// </summary>
        /// <param name="fontFamily">The font family for the label</param>
        /// <param name="fontSize">The font size for the label</param>
        /// <returns>A label for the name of the material</returns>
        private Label CreateMaterialNameLabel(string fontFamily, double fontSize)
        {
            //Config the material name label
            var materialNameLabel = new Label { VerticalOptions = LayoutOptions.EndAndExpand, HorizontalOptions = LayoutOptions.StartAndExpand, LineBreakMode = LineBreakMode.WordWrap, FontFamily = fontFamily, FontSize = fontSize };
            //Attching the bindings to the label
            materialNameLabel.SetBinding(Label.TextColorProperty, "TextColor");
            materialNameLabel.SetBinding(Label.TextProperty, new Binding("Material.RoundLocalizedName"));
            return materialNameLabel;
        }

        /// <summary>
        /// A function to create a clickable layout to handle the events of ticket items
        /// </summary>
        /// <returns>A layout to handle the events of the ticket item</returns>
        private CachedImage CreateClickLayout()
        {
            //create a new click layout
            var clickLayout = new CachedImage
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            //Attach the tap event handler 
            TapGestureRecognizer tapGestureClickLayout = new TapGestureRecognizer();
            tapGestureClickLayout.NumberOfTapsRequired = 1;
            tapGestureClickLayout.Tapped += ClickLayout_Tapped;
            clickLayout.GestureRecognizers.Add(tapGestureClickLayout);

            return clickLayout;
        }

        private async void ClickLayout_Tapped(object sender, EventArgs e)
        {
            TicketItemViewModel clickedTicketItem;
            // Taps on a cell whose context is null or not a ticket item do nothing, so no popup
            // opens without an item to act on.
            if ((sender as CachedImage).BindingContext != null)
                {
                    if ((sender as CachedImage).BindingContext is TicketItemViewModel)
                    {
                        clickedTicketItem = (sender as CachedImage).BindingContext as TicketItemViewModel;
                        // The popup receives the tapped item itself, so the actions in it work on
                        // that ticket item.
                        var ticket = new TicketItemOperations(clickedTicketItem);
                        // This is an async void event handler, so an exception thrown while
                        // pushing the popup is not returned to the caller of the tap.
                        await PopupNavigation.Instance.PushAsync(ticket);
                    }
                }
        }
    }
}
