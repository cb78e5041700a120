/*
 * Builds a vertical list of special offers. It shows a banner image, then a notice label that may
 * be hidden, then one collapsed header grid per source entry, or a no-offers label when there are
 * none. The layout is created once in the constructor and kept in vMainLayout. DataBind empties
 * and refills it and only then assigns it as Content, so the view stays blank until DataBind has
 * run at least once. Assigning DataSource does not redraw anything, so a caller that swaps the
 * list must call DataBind afterwards.
 */
using PosSmartDevices.Utilities;
using System.Collections.Generic;
using PosSmartDevices.MarkupExtensions;
using System;

namespace PosSmartDevices.Controls.ExpandableContentView
{
	public class ExpandableContentView : Xamarin.Forms.ContentView
	{
		/// <summary>
		/// Offer entries to render; may be null, which DataBind treats the same as an empty list.
		/// </summary>
		List<ExpandableContentViewSource> mDataSource;

        /// <summary>
        /// Single container reused by every DataBind call; its children are replaced, but the
        /// container itself never is.
        /// </summary>
        Xamarin.Forms.StackLayout vMainLayout;

		public ExpandableContentView()
		{            
            vMainLayout = new Xamarin.Forms.StackLayout
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                Spacing = 10,
                Margin = new Xamarin.Forms.Thickness(5, 2, 5, 2),
                Orientation = Xamarin.Forms.StackOrientation.Vertical
            };            
		}
		

        /// <summary>
        /// Stores the source and binds at once with the default isViewAllOffers of true, so the
        /// notice label starts hidden.
        /// </summary>
        public ExpandableContentView(List<ExpandableContentViewSource> aSource) : this()
		{
			mDataSource = aSource;
            DataBind();
		}

        public List<ExpandableContentViewSource> DataSource
		{
			get { return mDataSource; }
			set { mDataSource = value; }
		}

        /// <summary>
        /// Each call clears the existing layout and then adds a new banner, notice and offer rows,
        /// so calling it again shows the current list once.
        /// </summary>
        public void DataBind(bool isViewAllOffers = true)
        {                      
            var bannerImage = new Xamarin.Forms.Image
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Start,
                HeightRequest = 175,
                Margin = 1,
                Source = ImageResourceExtension.GetImageSource("SpecialOffers128.png")
            };

            vMainLayout.Children.Clear();
            vMainLayout.Children.Add(bannerImage);

            // The notice is visible only when isViewAllOffers is false; with the default of true
            // it is not shown and takes no space.
            var offerLabel = new Xamarin.Forms.Label
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Start,
                HeightRequest = 50,
                Margin = 1,
                FontSize = ApplicationResourceDictionary.LargeFontSize,
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                TextColor = Xamarin.Forms.Color.Black,
                IsVisible =  !isViewAllOffers,
                Text = PosSmartDevices.Resources.AppResources.SpecialOfferCloseTobeApplied
            };

            vMainLayout.Children.Add(offerLabel);

            if (mDataSource != null && mDataSource.Count > 0)
            {
                foreach (var child in mDataSource)
                {
                    // Each entry starts collapsed. The name gets a leading space, and the colon
                    // follows the type left-to-right but precedes it right-to-left: a Type of
                    // "Sale" becomes "Sale:" or ":Sale".
                    ExpandableHeaderGrid expandableViewCell = new ExpandableHeaderGrid
                    {
                        HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                        VerticalOptions = Xamarin.Forms.LayoutOptions.Start,
                        Margin = new Xamarin.Forms.Thickness(5, 10, 10, 15),
                        Expand = false,
                        Content = child.ContentItems,
                        NameOfferText = " " + child.Name,
                        TypeOfferText = Common.Configuration.IsRtl() ? ":" + child.Type : child.Type + ":"
                    };
                    vMainLayout.Children.Add(expandableViewCell);
                }
            }
            else
            {
                Xamarin.Forms.Label lblNosaleOffers = new Xamarin.Forms.Label
                {
                    Text = PosSmartDevices.Resources.AppResources.NoSpecialOffers,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.StartAndExpand,
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                    FontSize = ApplicationResourceDictionary.LargeFontSize,
                };

                vMainLayout.Children.Add(lblNosaleOffers);
            }

            // Reassigning the same layout on later calls does no harm; the first call is what
            // makes the view show anything.
            Content = vMainLayout;
        }
    }

    public class ExpandableContentViewSource
	{
		public string Name { get; set; }

		public string Type { get; set; }

		public ExpandableDetailsGrid ContentItems { get; set; }
	}
}
