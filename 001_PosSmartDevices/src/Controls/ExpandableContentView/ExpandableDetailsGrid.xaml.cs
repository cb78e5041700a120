/*
 * Details body of an expandable special-offer row. Bindable properties carry the offer's note,
 * extra note, slide text, offer type and ticket flag, and OnPropertyChanged copies them into the
 * labels of the XAML half of this partial class. Material labels are hidden for ticket items, and
 * the grant label appears only for Bundle and BOGSE offers. Tapping a material label opens a popup
 * of offer materials for the bound SpecialOfferViewModel, with a tap lock around the push.
 */
using Xamarin.Forms;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.SpecialOfferViewModels;
using PosSmartDevices.Extenstions;
using Rg.Plugins.Popup.Extensions;
using PosSmartDevices.Resources;
using PosSmartDevices.Pages.SpecialOffers;

namespace PosSmartDevices.Controls.ExpandableContentView
{
    public partial class ExpandableDetailsGrid : Grid, ITapLock
    {
        public static readonly BindableProperty NoteOfferTextProperty = BindableProperty.Create(nameof(NoteOfferText),
            typeof(string), typeof(ExpandableDetailsGrid), default(string));

        public static readonly BindableProperty ExtraNoteOfferTextProperty = BindableProperty.Create(nameof(ExtraNoteOfferText),
            typeof(string), typeof(ExpandableDetailsGrid), default(string));

        public static readonly BindableProperty IsTicketItemProperty = BindableProperty.Create(nameof(IsTicketItem),
            typeof(bool), typeof(ExpandableDetailsGrid), default(bool));

        public static readonly BindableProperty TypeOfferProperty = BindableProperty.Create(nameof(TypeOffer),
            typeof(SpecialOfferType), typeof(ExpandableDetailsGrid), SpecialOfferType.None);

        public static readonly BindableProperty AppliedSlideTextProperty = BindableProperty.Create(nameof(AppliedSlideText),
            typeof(string), typeof(ExpandableDetailsGrid), default(string));

        public ExpandableDetailsGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// State for the ITapLock contract, used by the AcquireTapLock and ReleaseTapLock calls in
        /// OnMaterialLabelClicked.
        /// </summary>
        public TapLockVars TapLockVars { get; set; }
        public string NoteOfferText
        {
            get { return (string)GetValue(NoteOfferTextProperty); }
            set { SetValue(NoteOfferTextProperty, value); }
        }

        public string ExtraNoteOfferText
        {
            get { return (string)GetValue(ExtraNoteOfferTextProperty); }
            set { SetValue(ExtraNoteOfferTextProperty, value); }
        }

        public bool IsTicketItem
        {
            get { return (bool)GetValue(IsTicketItemProperty); }
            set { SetValue(IsTicketItemProperty, value); }
        }

        public SpecialOfferType TypeOffer
        {
            get { return (SpecialOfferType)GetValue(TypeOfferProperty); }
            set { SetValue(TypeOfferProperty, value); }
        }

        public string AppliedSlideText
        {
            get { return (string)GetValue(AppliedSlideTextProperty); }
            set { SetValue(AppliedSlideTextProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Each branch updates only the labels that depend on the changed property, so some
            // results depend on the order in which the bindings are set.
            if (propertyName == NoteOfferTextProperty.PropertyName)
            {
                noteLabel.Text = NoteOfferText;
            }

            // IsTicketItem and TypeOffer are read here, so they must already be set; for a Slides
            // ticket item the slide text is added on a new line after the note, otherwise the
            // plain note is shown again.
            if (propertyName == AppliedSlideTextProperty.PropertyName)
            {
                if (IsTicketItem && TypeOffer == SpecialOfferType.Slides)
                    noteLabel.Text += $" \n{AppliedSlideText}";
                else
                    noteLabel.Text = NoteOfferText;

            }

            // Visibility of the extra note is decided only when its text changes, using
            // IsTicketItem as it is at that moment.
            if (propertyName == ExtraNoteOfferTextProperty.PropertyName)
            {
                extraNoteLabel.IsVisible = !IsTicketItem;
                extraNoteLabel.Text = ExtraNoteOfferText;
            }

            // Example: TypeOffer Bundle with IsTicketItem false shows both material labels, and
            // the purchase label reads SpecialOffersMaterials; setting IsTicketItem true hides
            // both.
            if (propertyName == TypeOfferProperty.PropertyName ||
                propertyName == IsTicketItemProperty.PropertyName)
            {
                purchaseMaterialLabel.IsVisible = !IsTicketItem;
                grantMaterialLabel.IsVisible = !IsTicketItem && (TypeOffer == SpecialOfferType.Bundle || TypeOffer == SpecialOfferType.BOGSE);
                purchaseMaterialLabel.Text = GetSpecialOfferText();
            }
        }

        /// <summary>
        /// Maps the offer type to the purchase label's resource text; None and any unlisted type
        /// give an empty string. OnMaterialLabelClicked later compares this text to decide the
        /// popup's grouping.
        /// </summary>
        private string GetSpecialOfferText()
        {
            switch (TypeOffer)
            {
                case SpecialOfferType.Discount:
                    return AppResources.SpecialOffersMaterials;
                case SpecialOfferType.BOGO:
                    return AppResources.DiscountAndOfferMaterials;
                case SpecialOfferType.BOGSE:
                    return AppResources.SpecialOffersMaterials;
                case SpecialOfferType.Bundle:
                    return AppResources.SpecialOffersMaterials;
                case SpecialOfferType.SGP:
                    return AppResources.DiscountMaterials;
                case SpecialOfferType.Slides:
                    return AppResources.DiscountAndOfferMaterials;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns without doing anything unless the binding context is a SpecialOfferViewModel and
        /// the sender is a Label.
        /// </summary>
        private async void OnMaterialLabelClicked(object sender, System.EventArgs e)
        {
            var specialOfferMaterialsToShow = BindingContext as SpecialOfferViewModel;
            if (specialOfferMaterialsToShow == null)
                return;

            var matLabel = sender as Label;

            if (matLabel is null)
                return;

            // The label's text, not which label was tapped, sets IsOfferGroup: the three
            // offer-material texts set it to true, while any other text, such as SGP's
            // DiscountMaterials, sets it to false.
            if (matLabel.Text == AppResources.SpecialOffersMaterials || matLabel.Text == AppResources.DiscountAndOfferMaterials || matLabel.Text == AppResources.PurchaseAndOfferMaterials)
                specialOfferMaterialsToShow.IsOfferGroup = true;
            else
                specialOfferMaterialsToShow.IsOfferGroup = false;

            if (specialOfferMaterialsToShow != null)
            {
                // If the lock cannot be acquired the tap is ignored; on success it is released
                // only after the popup push has finished.
                if (this.AcquireTapLock(3))
                {
                    await Navigation.PushPopupAsync(new SpecialOffersMaterialsPage(specialOfferMaterialsToShow), true);
                    this.ReleaseTapLock();
                }
            }
        }
    }
}
