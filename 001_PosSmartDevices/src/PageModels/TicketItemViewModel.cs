/*
 * Turns one stored ticket line (TicketItemModel) into a bindable row that keeps the line's money
 * figures current. Setters for quantity, price, discount, addition and present quantity write to
 * the model and then rerun a fixed chain: total, price without tax, discount amount, addition
 * amount, tax through ITaxCalculator, net price and net price with tax; ITextFormatter and local
 * helpers then rebuild the display texts. Most edits raise OnSpecialOffersCanceled so the owner
 * can drop applied offers. A TaxState object is shared with the tax calculator, and its change
 * notifications copy the line's share of ticket-level discount and addition back into the model.
 * On order tickets, a quantity change first compares the stored price and tax ratio with current
 * data and asks the user before applying them.
 */
using PosSmartDevices.Tax;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.ComponentModel;
using PosSmartDevices.Utilities;
using Plugin.Toasts;
using PosSmartDevices.SpecialOffers;
using PosSmartDevices.Common;
using PosSmartDevices.Services;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Resources;
using PosSmartDevices.MarkupExtensions;

namespace PosSmartDevices.PageModels
{
	public class TicketItemViewModel : ViewCellViewModel, IModel
	{
		/// <summary>
		/// Both events start with empty handlers, so they can be invoked without a null check;
		/// RaiseOnTicketItemDeleted passes this item to deletion subscribers.
		/// </summary>
		public event Action<TicketItemViewModel> OnTicketItemDeleted = a => { };
		/// <summary>
		/// The flag is always true for quantity, price, price type, unit and manual-price changes;
		/// for discount, addition and present-quantity changes it depends on whether the ticket or
		/// other lines carry an offer.
		/// </summary>
		public event Action<bool> OnSpecialOffersCanceled = a => { };

		public bool isDeleteCalled = false;

		readonly ITaxCalculator _taxCalculator;
		readonly ITextFormatter _textFormatter;
		readonly IToastNotificator _toastNotificator;
		readonly IRuntimePlatformChecker _runtimePlatformChecker;
		readonly BillType _billType;
		/// <summary>
		/// These derived amounts live only on this view model, not on TicketItemModel, and
		/// CalculateValues rebuilds them from the model's fields.
		/// </summary>
		double _presentValue;
		double _priceWithoutTax;
		double _valueToAdd;
		double _valueToDiscount;
		double _netPrice;
		double _netPriceWithTax;
		string _netPriceWithTaxText;
		double _tax;
		double _specialOfferQty;
		string _taxText;
		string _qtyText;
		string _valueOrPerDiscount;
		string _valueOrPerAdd;
		FormattedString _discountText;
		FormattedString _additionText;
		string _unitText;
		string _unitName;
		bool _canChangeUnit;
		string _priceText;
		string _priceTypeText;
		string _serialNumbersCount;
		int _selectedPrice;
		int _selectedUnit;
		bool _isReadOnly;
		float _exchangedQty;
		double _qtyToReturn;
		/// <summary>
		/// Backing field of AvailableQty, written by the QtyToReturn setter.
		/// </summary>
		public double _availableQty;

		/// <summary>
		/// Detaches this line before it is discarded: it removes the TaxState handler, disposes the
		/// price helper and empties the serial list. Material is then set to null on the model, so
		/// any member that reads Material throws afterwards.
		/// </summary>
		public void EventsUnSubscribe()
		{
			if (TaxState != null)
				TaxState.PropertyChanged -= OnTaxStateChanged;
			if (PriceUnitHelper != null)
			{
				PriceUnitHelper.Dispose();
				PriceUnitHelper = null;
			}
			if (SerialNumbers != null)
			{
				// SerialNumbers is the model's own list, so clearing it here also empties it on
				// TicketItemModel before the reference is dropped.
				for (int i = 0; i < SerialNumbers.Count; i++)
					SerialNumbers[i] = null;
				SerialNumbers.Clear();
				SerialNumbers = null;
			}
			if (Material != null)
				Material = null;
		}

		/// <summary>
		/// Resolved through the static accessor on every use rather than held in a field.
		/// </summary>
		StationSpecialOfferManager stationSpecialOfferManager => StationSpecialOfferManager.GetStationSpecialOfferManager();

		/// <summary>
		/// Created in the constructor, reset before each tax calculation and filled by the
		/// calculator.
		/// </summary>
		public TaxState TaxState { get; }
		/// <summary>
		/// Built with this line as its argument; supplies the per-unit price lists read by
		/// GetSelectedPrice, and Initialize forwards to it.
		/// </summary>
		public PriceUnitHelper PriceUnitHelper { get; set; }
		public TicketItemModel TicketItemModel { get; set; }
		public TicketViewModel Ticket { get; }
		/// <summary>
		/// Copied from TaxState.OriginalTaxValue in CalculateTax and added into
		/// ValueWithOriginalTax.
		/// </summary>
		public double OriginalTax { get; set; }

		Xamarin.Forms.ImageSource _specialOfferImageSource = ImageResourceExtension.GetImageSource("SpecialOffer.png");
		bool _isNotReadOnly = true;
		bool _isSwitchedItem = false;
		public event Action NumberChangedEvent = () => { };

		/// <summary>
		/// Only taxCalculator, material and textFormatter are checked for null. The model is
		/// assigned first because Material and MatGuid write into it, and both formatters are set
		/// before CalculateValues runs. An existing model gets its values and texts computed at
		/// once. A new model only gets an empty serial list, and its derived values stay zero until
		/// Reset or CalculateValues runs.
		/// </summary>
		public TicketItemViewModel(ITaxCalculator taxCalculator, ITextFormatter textFormatter, TicketViewModel parentTicket, Material material, BillType billType, IToastNotificator toastNotificator, IRuntimePlatformChecker runtimePlatformChecker, TicketItemModel model = null)
		{
			if (taxCalculator == null)
				throw new ArgumentNullException("taxCalculator");
			if (material == null)
				throw new ArgumentNullException("material");
			if (textFormatter == null)
				throw new ArgumentNullException("textFormatter");
			TicketItemModel = model ?? new TicketItemModel();
			_toastNotificator = toastNotificator;
			_runtimePlatformChecker = runtimePlatformChecker;
			Ticket = parentTicket;
			Material = material;
			MatGuid = material.GUID;
			PriceUnitHelper = new PriceUnitHelper(this);
			TaxState = new TaxState();
			TaxState.PropertyChanged += OnTaxStateChanged;
			_taxCalculator = taxCalculator;
			_textFormatter = textFormatter;
			_billType = billType;
			if (model != null)
			{
				CalculateValues();
				UpdateTexts();
			}
			else
			{
				SerialNumbers = new List<SerialNumberModel>();
			}
		}

		/// <summary>
		/// For manual pricing (IsManualPrice == 1) it returns the stored Price. Otherwise it reads
		/// the price keyed by PriceType from the list for the current unit; a UnitType outside
		/// Unit1–Unit3 yields 0. CheckItemPrice uses it to detect price-list changes.
		/// </summary>
		public double GetSelectedPrice()
		{
			if (IsManualPrice == 1)
				return Price;
			var result = 0d;
			switch (UnitType)
			{
				case MaterialUnit.Unit1:
					result = PriceUnitHelper.PriceListForFirstUnit.FirstOrDefault(p => p.Key == PriceType).Value;
					break;
				case MaterialUnit.Unit2:
					result = PriceUnitHelper.PriceListForSecondUnit.FirstOrDefault(p => p.Key == PriceType).Value;
					break;
				case MaterialUnit.Unit3:
					result = PriceUnitHelper.PriceListForThirdUnit.FirstOrDefault(p => p.Key == PriceType).Value;
					break;
			}
			return result;
		}
		/// <summary>
		/// Chooses the tax calculator from the bill type and resolves the text formatter through
		/// DependencyService before calling the constructor.
		/// </summary>
		public static TicketItemViewModel Create(TicketViewModel parentTicket, Material material, BillType billType, IToastNotificator toastNotificator, IRuntimePlatformChecker runtimePlatformChecker, TicketItemModel model = null)
		{
			var ticketItem = new TicketItemViewModel(TaxCalulatorFactory.Create(billType), DependencyService.Get<ITextFormatter>(), parentTicket, material, billType, toastNotificator, runtimePlatformChecker, model);
			return ticketItem;
		}

		/// <summary>
		/// Forwards to the model; the attributes map it as the SQLite primary key in column "GUID".
		/// </summary>
		[SQLite.PrimaryKey,  SQLite.Column("GUID")]
		public Guid GUID
		{
			get { return TicketItemModel.Guid; }
			set { TicketItemModel.Guid = value; }
		}

		/// <summary>
		/// Marked unique for SQLite; the value itself lives on the model.
		/// </summary>
		[SQLite.Unique]
		public int? Number
		{
			get { return TicketItemModel.Number; }
			set { TicketItemModel.Number = value; }
		}

		public Guid TicketGuid
		{
			get { return TicketItemModel.TicketGUID; }
			set { TicketItemModel.TicketGUID = value; }
		}

		public Guid? MatGuid
		{
			get { return TicketItemModel.MatGUID; }
			set { TicketItemModel.MatGUID = value; }
		}

		public Material Material
		{
			get { return TicketItemModel.Material; }
			set { TicketItemModel.Material = value; }
		}

		/// <summary>
		/// Raises IsSpecialOfferImageVisible as well, because the offer icon is shown only while
		/// this GUID is set.
		/// </summary>
		public Guid SpecialOfferGUID
		{
			get { return TicketItemModel.SpecialOfferGUID; }
			set
			{
				TicketItemModel.SpecialOfferGUID = value;
				OnPropertyChanged(nameof(IsSpecialOfferImageVisible));
			}
		}

		public Guid SpecialOfferSlideGUID
		{
			get { return TicketItemModel.SpecialOfferSlideGUID; }
			set { TicketItemModel.SpecialOfferSlideGUID = value; }
		}

		public int NumberOfSpecialOfferApplied
		{
			get { return TicketItemModel.NumberOfSpecialOfferApplied; }
			set { TicketItemModel.NumberOfSpecialOfferApplied = value; }
		}

		/// <summary>
		/// When the model tracks changes, replacing the list reports the old and new lists to the
		/// model's change notification.
		/// </summary>
		public List<SerialNumberModel> SerialNumbers
		{
			get { return TicketItemModel.SerialNumbers; }

			set
			{
				var old = TicketItemModel.SerialNumbers;
				TicketItemModel.SerialNumbers = value;
				if (TicketItemModel.TrackChange)
					TicketItemModel.NotifyOnChangeEvent(nameof(SerialNumbers), old, value);
			}
		}
		public List<SerialNumberItemViewModel> SelectedSerialNumbers { get; set; }
		/// <summary>
		/// Negative and unchanged quantities are ignored. For a real change,
		/// CheckItemChangesFromLastSync runs with the old quantity first, so a cancelled prompt can
		/// restore it; then the dependent values are refreshed.
		/// </summary>
		public float Qty
		{
			get { return TicketItemModel.Qty; }

			set
			{
				if (value < 0 || TicketItemModel.Qty == value)
					return;
				if (value != TicketItemModel.Qty)
				{
					CheckItemChangesFromLastSync(TicketItemModel.Qty);
				}
				RefreshValuesDependOnQty(value);
			}
		}

		/// <summary>
		/// Serial-numbered materials are floored to whole units, for example 2.7 becomes 2. When
		/// the new quantity falls below PresentQty, PresentQty is reset to 0 so it never exceeds
		/// Qty. The taxable Value is set before CalculateValues, because that chain does not
		/// recompute Value itself.
		/// </summary>
		void RefreshValuesDependOnQty(float newQty)
		{
			if (Material.SNFlag.HasValue && Material.SNFlag.Value)
				newQty = (float)Math.Floor(newQty);
			TicketItemModel.Qty = newQty;
			if (newQty < PresentQty)
				PresentQty = 0;

			OnSpecialOffersCanceled.Invoke(true);

			CalculateTaxableValue();
			CalcualteItemTotal();
			UpdateQtyText();
			UpdateDiscountText();
			UpdateAdditionText();
			CalculateValues();
			OnPropertyChanged(nameof(Qty));
		}


		/// <summary>
		/// Changing the price type only refreshes the price labels; Price keeps its value until it
		/// is set separately.
		/// </summary>
		public MaterialPrice PriceType
		{
			get { return (MaterialPrice)TicketItemModel.PriceType; }

			set
			{
				if (TicketItemModel.PriceType == (int)value)
					return;
				TicketItemModel.PriceType = (int)value;
				UpdatePriceText();
				OnSpecialOffersCanceled.Invoke(true);
				OnPropertyChanged(nameof(PriceType));
			}
		}
		/// <summary>
		/// Recalculates the price without tax first, then the taxable Value, then the full chain,
		/// so the discount and tax amounts see the new price.
		/// </summary>
		public double Price
		{
			get { return TicketItemModel.Price; }

			set
			{
				if (TicketItemModel.Price == value)
					return;
				TicketItemModel.Price = value;
				CalculatePriceWithoutTax();
				CalculateTaxableValue();
				CalculateValues();
				UpdateDiscountText();
				UpdateAdditionText();
				UpdatePriceText();
				OnSpecialOffersCanceled.Invoke(true);
				OnPropertyChanged(nameof(Price));
			}
		}

		/// <summary>
		/// Values above Qty are ignored without notice. PresentValue becomes PriceWithoutTax ×
		/// PresentQty, for example 10 × 2 = 20, and that amount is counted into ValueToDiscount.
		/// </summary>
		public float PresentQty
		{
			get { return TicketItemModel.PresentQty; }

			set
			{
				if (value > Qty || TicketItemModel.PresentQty == value)
					return;
				TicketItemModel.PresentQty = value;
				CalculatePresentValue();
				CalculateValues();
				UpdateDiscountText();
				// The flag is true when the ticket carries an offer, or when this line has none
				// and another line is related to an SGP offer.
				OnSpecialOffersCanceled.Invoke(Ticket.SpecialOfferGUID.IsNotNullOrEmpty() || (SpecialOfferGUID.IsNullOrEmpty() && Ticket.AnyTicketItemRelatedToSGPOffer()));
				OnPropertyChanged(nameof(PresentQty));
			}
		}

		/// <summary>
		/// After a type switch, a discount out of range for the new type is reset to 0. For
		/// example, a value discount of 150 switched to Percentage exceeds 100 and becomes 0.
		/// </summary>
		public DiscountType DiscountType
		{
			get { return TicketItemModel.IsDiscountPercentage ? DiscountType.Percentage : DiscountType.Value; }

			set
			{
				if (TicketItemModel.IsDiscountPercentage ==
					(value == DiscountType.Percentage))
					return;
				TicketItemModel.IsDiscountPercentage = (value == DiscountType.Percentage);
				CalculateValueToDiscount();
				CalculateValues();
				UpdateDiscountText();
				UpdateDiscountTypeText();
				if ((DiscountType == DiscountType.Value && DiscountValue > Value) || (DiscountType == DiscountType.Percentage && DiscountValue > 100)) { DiscountValue = 0; }
				OnSpecialOffersCanceled.Invoke(Ticket.SpecialOfferGUID.IsNotNullOrEmpty() || (SpecialOfferGUID.IsNullOrEmpty() && Ticket.AnyTicketItemRelatedToSGPOffer()));
				OnPropertyChanged(nameof(DiscountType));
			}
		}
		/// <summary>
		/// A value is accepted only when Value &gt; 0 and it fits the type: a fixed amount must not
		/// exceed Value, and a percentage must not exceed 100. Anything else is stored as 0; for
		/// example, a fixed 60 on a Value of 50 stores 0. An unchanged result still raises
		/// DiscountLabel.
		/// </summary>
		public double DiscountValue
		{
			get { return TicketItemModel.DiscountValue; }

			set
			{
				double newValue = 0;
				var isPercentage = DiscountType == DiscountType.Percentage;

				if (Value > 0 && ((!isPercentage && Value.IsGreaterThanOrEqual(value)) || (isPercentage && value.IsLessThanOrEqual(100))))
					newValue = value;

				if (TicketItemModel.DiscountValue == newValue)
				{
					OnPropertyChanged(nameof(DiscountLabel));
					return;
				}
				TicketItemModel.DiscountValue = newValue;
				CalculateValueToDiscount();
				CalculateValues();
				UpdateDiscountText();
				var relatedToSpecial = Ticket.SpecialOfferGUID.IsNotNullOrEmpty()
					|| (SpecialOfferGUID.IsNullOrEmpty() && Ticket.AnyTicketItemRelatedToSGPOffer());
				OnSpecialOffersCanceled.Invoke(relatedToSpecial);

				OnPropertyChanged(nameof(DiscountValue));
				OnPropertyChanged(nameof(DiscountLabel));
			}
		}

		/// <summary>
		/// Unlike the discount setters, the cancel flag here checks the ticket's offer or any line
		/// related to an SGP offer, and does not look at this line's own offer.
		/// </summary>
		public DiscountType AdditionType
		{
			get { return TicketItemModel.IsAdditionPercentage ? DiscountType.Percentage : DiscountType.Value; }

			set
			{
				if (TicketItemModel.IsAdditionPercentage ==
					(value == DiscountType.Percentage))
					return;
				TicketItemModel.IsAdditionPercentage = (value == DiscountType.Percentage);
				CalculateValueToAdd();
				CalculateValues();
				UpdateAdditionTypeText();
				UpdateAdditionText();
				OnSpecialOffersCanceled.Invoke(Ticket.SpecialOfferGUID.IsNotNullOrEmpty() || Ticket.AnyTicketItemRelatedToSGPOffer());
				OnPropertyChanged(nameof(AdditionType));
			}
		}
		/// <summary>
		/// Negative inputs, or any input while Value is 0 or less, are stored as 0. Neither a fixed
		/// amount nor a percentage has an upper bound.
		/// </summary>
		public double AdditionValue
		{
			get { return TicketItemModel.AdditionValue; }

			set
			{
				var newValue = 0d;

				if (value.IsGreaterThanOrEqual(0) && Value > 0)
					newValue = value;

				if (TicketItemModel.AdditionValue == newValue)
					return;

				TicketItemModel.AdditionValue = newValue;
				CalculateValueToAdd();
				CalculateValues();
				UpdateAdditionTypeText();
				UpdateAdditionText();
				OnSpecialOffersCanceled.Invoke(Ticket.SpecialOfferGUID.IsNotNullOrEmpty() || Ticket.AnyTicketItemRelatedToSGPOffer());
				OnPropertyChanged(nameof(AdditionValue));
				OnPropertyChanged(nameof(AdditionLabel));
			}
		}
		/// <summary>
		/// Value is the taxable amount from the tax calculator. Changing it recomputes the addition
		/// and discount amounts and then warns when they no longer fit; it does not clamp the
		/// discount itself.
		/// </summary>
		public double Value
		{
			get { return TicketItemModel.Value; }

			set
			{
				if (TicketItemModel.Value == value)
					return;
				TicketItemModel.Value = value;
				CalculateValueToAdd();
				CalculateValueToDiscount();
				CheckNewValueToDiscount();
				OnPropertyChanged(nameof(Value));
				OnPropertyChanged(nameof(ValueWithOriginalTax));
			}
		}

		/// <summary>
		/// Warns only when a nonzero discount exceeds Value and the ticket is neither in State 2
		/// nor a return or exchange from sale. Windows shows an alert dialog, other platforms show
		/// a six-second error toast.
		/// </summary>
		void CheckNewValueToDiscount()
		{
			var showMessage = DiscountValue != 0
				&& DiscountValue > Value
				&& (Ticket.State != 2 && Ticket.RelationType != TicketRelationType.ReturnFromSale && Ticket.RelationType != TicketRelationType.ExchangeFromSale);
			if (!_runtimePlatformChecker.IsWindows() && showMessage)
				_toastNotificator.Notify(Plugin.Toasts.ToastNotificationType.Error, AppResources.DiscountTicket, AppResources.TicketDiscountMsg, TimeSpan.FromSeconds(6), null);
			if (_runtimePlatformChecker.IsWindows() && showMessage)
				AlertManager.DisplayAlert(AppResources.Warning, AppResources.TicketDiscountMsg, AppResources.Ok);

		}

		public double ValueWithOriginalTax
		{
			get => Value + OriginalTax + ValueToAdd;
		}

		/// <summary>
		/// The setter recomputes the discount, because ValueToDiscount includes PresentValue.
		/// </summary>
		public double PresentValue
		{
			get { return _presentValue; }

			set
			{
				if (_presentValue == value)
					return;
				_presentValue = value;
				CalculateValueToDiscount();
				OnPropertyChanged(nameof(PresentValue));
			}
		}

		/// <summary>
		/// The setter recomputes PresentValue, which is priced from this figure.
		/// </summary>
		public double PriceWithoutTax
		{
			get { return _priceWithoutTax; }

			set
			{
				if (_priceWithoutTax == value)
					return;
				_priceWithoutTax = value;
				CalculatePresentValue();
				OnPropertyChanged(nameof(PriceWithoutTax));
			}
		}
		/// <summary>
		/// Both amount setters end in CalculateNetPrice, so NetPrice follows any change to either
		/// one.
		/// </summary>
		public double ValueToAdd
		{
			get { return _valueToAdd; }

			set
			{
				if (_valueToAdd == value)
					return;
				_valueToAdd = value;
				CalculateNetPrice();
				OnPropertyChanged(nameof(ValueToAdd));
			}
		}
		public double ValueToDiscount
		{
			get { return _valueToDiscount; }

			set
			{
				if (_valueToDiscount == value)
					return;
				_valueToDiscount = value;
				CalculateNetPrice();
				OnPropertyChanged(nameof(ValueToDiscount));
			}
		}
		/// <summary>
		/// Holds Value − ValueToDiscount + ValueToAdd, as set by CalculateNetPrice.
		/// </summary>
		public double NetPrice
		{
			get { return _netPrice; }

			set { SetProperty(ref _netPrice, value); }
		}

		public string NetPriceText => NetPrice.ToPrice();

		/// <summary>
		/// ReturnedValue divides this by Qty to get a per-unit amount.
		/// </summary>
		public double NetPriceWithoutAdditions => Value - ValueToDiscount;

		/// <summary>
		/// Built from Price × Qty rather than Value; for example, price 10, qty 3, discount 5 and
		/// tax 4 give 30 − 5 + 4 = 29.
		/// </summary>
		public double NetPriceWithoutAdditionsAndTax => Price * Qty - ValueToDiscount + Tax;

		public string NetPriceWithoutAdditionsText => NetPriceWithoutAdditionsAndTax.ToPrice();

		/// <summary>
		/// Its text is rebuilt on every assignment, including when the value does not change.
		/// </summary>
		public double NetPriceWithTax
		{
			get { return _netPriceWithTax; }

			set
			{
				SetProperty(ref _netPriceWithTax, value);
				UpdateNetPriceWithTaxText();
			}
		}

		public string NetPriceWithTaxText
		{
			get { return _netPriceWithTaxText; }

			set { SetProperty(ref _netPriceWithTaxText, value); }
		}

		/// <summary>
		/// Plain Qty × Price, before any discount, addition or tax; CalcualteItemTotal sets it and
		/// raises TotalText.
		/// </summary>
		public double Total { get; set; }
		public double Tax
		{
			get { return _tax; }

			set { SetProperty(ref _tax, value); }
		}

		public string GCCTaxCode => GetGCCTaxCode();

		public string TaxLabel => _taxCalculator.GetTaxText(this);

		/// <summary>
		/// The getter reads the model, while the setter writes both the local field and the model
		/// and raises PriceUnderOffer.
		/// </summary>
		public double SpecialOfferQty
		{
			get { return TicketItemModel.SpecialOfferQty; }

			set
			{
				SetProperty(ref _specialOfferQty, value);
				TicketItemModel.SpecialOfferQty = value;
				OnPropertyChanged(nameof(PriceUnderOffer));
			}
		}

		/// <summary>
		/// Written straight to the model with no notification; QtyToReturn subtracts it from Qty to
		/// limit returns.
		/// </summary>
		public double ReturnedQty
		{
			get { return TicketItemModel.ReturnedQty; }

			set
			{
				TicketItemModel.ReturnedQty = value;
			}
		}
		public SpecialOfferType SpecialOfferType { get; set; }
		/// <summary>
		/// Basis for percentage discounts while a special offer is applied; for example, 2 offer
		/// units at 15 give 30.
		/// </summary>
		public double PriceUnderOffer => SpecialOfferQty * PriceWithoutTax;
		public bool HasSerialNumbers => Material.SNFlag.HasValue && Material.SNFlag.Value;
		/// <summary>
		/// Also requires a material with a non-empty GUID, so a line without a real material counts
		/// as neither kind.
		/// </summary>
		public bool WithoutSerialNumbers => Material != null && Material.GUID != Guid.Empty && !HasSerialNumbers;
		public string SerialNumbersText => QtyToReturn == 0 ? AppResources.SerialNumbers : QtyToReturn.ToString();
		/// <summary>
		/// For example, AvailableQty 3 and QtyToReturn 1 allow opening. With AvailableQty 0,
		/// opening is allowed only if serials are already selected.
		/// </summary>
		public bool CanOpenSerialNumbers => (QtyToReturn < AvailableQty && AvailableQty != 0) || (SelectedSerialNumbers != null && SelectedSerialNumbers.Count > 0);
		public double ValueWithDiscount => Value - ValueToDiscount;
		public double ValueWithAddition => Value + ValueToAdd;

		public string TaxText
		{
			get { return _taxText; }

			set { SetProperty(ref _taxText, value); }
		}

		public string QtyText
		{
			get { return _qtyText; }

			set { SetProperty(ref _qtyText, value); }
		}

		public string ValueOrPerDiscount
		{
			get { return _valueOrPerDiscount; }

			set { SetProperty(ref _valueOrPerDiscount, value); }
		}

		public string ValueOrPerAdd
		{
			get { return _valueOrPerAdd; }

			set { SetProperty(ref _valueOrPerAdd, value); }

		}

		public FormattedString DiscountText
		{
			get { return _discountText; }

			set { SetProperty(ref _discountText, value); }
		}

		public FormattedString AdditionText
		{
			get { return _additionText; }

			set { SetProperty(ref _additionText, value); }
		}

		public string UnitText
		{
			get { return _unitText; }

			set { SetProperty(ref _unitText, value); }
		}

		public string UnitName
		{
			get { return _unitName; }

			set { SetProperty(ref _unitName, value); }
		}

		/// <summary>
		/// The getter reads the model, while the setter also raises a notification through the
		/// local field; IsSwitchedItem follows the same pattern.
		/// </summary>
		public bool CanChangeUnit
		{
			get { return TicketItemModel.CanChangeUnit; }

			set
			{
				SetProperty(ref _canChangeUnit, value);
				TicketItemModel.CanChangeUnit = value;
			}
		}

		public string PriceText
		{
			get { return _priceText; }

			set { SetProperty(ref _priceText, value); }
		}

		public string PriceTypeText
		{
			get { return _priceTypeText; }

			set { SetProperty(ref _priceTypeText, value); }
		}

		public string TotalText => Total.ToPrice();

		/// <summary>
		/// Both accessors derive the text from the serial list, for example 3 serials give "3
		/// &gt;". The setter ignores the assigned value and is used to raise a change notification.
		/// </summary>
		public string SerialNumbersCount
		{
			get => SerialNumbers == null ? string.Empty : SerialNumbers.Count.ToString() + " >";
			set => SetProperty(ref _serialNumbersCount, SerialNumbers == null ? string.Empty : SerialNumbers.Count.ToString() + " >");
		}

		/// <summary>
		/// Adds the supervisor marker when an operation permission of type 1 for
		/// ChangeTicketItemDiscount exists for this line's GUID; AdditionLabel does the same for
		/// additions.
		/// </summary>
		public FormattedString DiscountLabel
		{
			get
			{
				if (OperationPermissionsService.IsExist(TicketItemModel.Guid, 1, EmployeePermissionType.ChangeTicketItemDiscount.ToString()))
					return AppResources.Discount.GetFormattedString(AppResources.SuperVisor);
				return AppResources.Discount.GetFormattedString(string.Empty);
			}
		}

		public FormattedString AdditionLabel
		{
			get
			{
				if (OperationPermissionsService.IsExist(TicketItemModel.Guid, 1, EmployeePermissionType.ChangeTicketItemAddition.ToString()))
					return AppResources.Addition.GetFormattedString(AppResources.SuperVisor);
				return AppResources.Addition.GetFormattedString(string.Empty);
			}
		}

		public FormattedString UnitPriceLable
		{
			get
			{
				if (IsUnitPriceApproval())
					return AppResources.UnitPriceLabel.GetFormattedString(AppResources.SuperVisor);
				return AppResources.UnitPriceLabel.GetFormattedString(string.Empty);
			}
		}

		/// <summary>
		/// True when any operation-type-1 permission stored for this line names the unit change or
		/// any of the listed price changes.
		/// </summary>
		bool IsUnitPriceApproval()
		{
			var operationPermissions = OperationPermissionsService.GetOperationPermissions(TicketItemModel.Guid);
			return operationPermissions.FirstOrDefault(operationPermission =>
				operationPermission.OperationType == 1
				&& (operationPermission.PermissionName == EmployeePermissionType.ChagneUnit.ToString()
				|| operationPermission.PermissionName == EmployeePermissionType.ChangeWholePrice.ToString()
				|| operationPermission.PermissionName == EmployeePermissionType.ChangeVendorPrice.ToString()
				|| operationPermission.PermissionName == EmployeePermissionType.ChangeExportPrice.ToString()
				|| operationPermission.PermissionName == EmployeePermissionType.ChangeEndUserPrice.ToString()
				|| operationPermission.PermissionName == EmployeePermissionType.ChangeHalfPrice.ToString()
				|| operationPermission.PermissionName == EmployeePermissionType.ChangeRetailPrice.ToString()
				|| operationPermission.PermissionName == EmployeePermissionType.ChangeManualPrice.ToString())) != null;
		}

		/// <summary>
		/// A value of 1 means a manual price, which GetSelectedPrice returns unchanged. The setter
		/// only refreshes labels and cancels offers, without recalculating.
		/// </summary>
		public int IsManualPrice
		{
			get { return TicketItemModel.IsManualPrice; }
			set
			{
				if (TicketItemModel.IsManualPrice == value)
					return;
				TicketItemModel.IsManualPrice = value;
				UpdatePriceText();
				OnSpecialOffersCanceled.Invoke(true);
				OnPropertyChanged(nameof(IsManualPrice));
			}
		}
		/// <summary>
		/// Changing the unit refreshes the unit texts and the supervisor label; prices are not
		/// recalculated here.
		/// </summary>
		public MaterialUnit UnitType
		{
			get { return (MaterialUnit)TicketItemModel.UnitType; }

			set
			{
				if (TicketItemModel.UnitType == (int)value)
					return;
				TicketItemModel.UnitType = (int)value;
				UpdateUnitText();
				OnSpecialOffersCanceled.Invoke(true);
				OnPropertyChanged(nameof(UnitType));
			}
		}

		public int SelectedPrice
		{
			get { return _selectedPrice; }

			set { SetProperty(ref _selectedPrice, value); }
		}

		public int SelectedUnit
		{
			get { return _selectedUnit; }

			set { SetProperty(ref _selectedUnit, value); }
		}

		void CalculateTaxableValue()
		{
			Value = _taxCalculator.GetTaxableValue(this);
		}

		void CalculatePresentValue()
		{
			PresentValue = PriceWithoutTax * PresentQty;
		}

		void CalculatePriceWithoutTax()
		{
			PriceWithoutTax = _taxCalculator.GetPrice(this);
		}

		void CalculateValueToAdd()
		{
			ValueToAdd = AdditionType == DiscountType.Percentage ? (Value * AdditionValue) / 100 : AdditionValue;
		}

		/// <summary>
		/// Without an offer, a percentage applies only to the part of Value not already given as
		/// present. For example, Value 100, PresentValue 20 and 10% give 80 × 10 / 100 + 20 = 28,
		/// while a fixed 5 gives 25. With an offer, the percentage applies to PriceUnderOffer and
		/// PresentValue is not added.
		/// </summary>
		void CalculateValueToDiscount()
		{
			if (SpecialOfferGUID.IsNullOrEmpty())
			{
				ValueToDiscount = (DiscountType == DiscountType.Percentage ? ((Value - PresentValue) * DiscountValue) / 100 : DiscountValue) + PresentValue;
			}
			else
			{
				ValueToDiscount = DiscountType == DiscountType.Percentage ? PriceUnderOffer * DiscountValue / 100 : DiscountValue;
			}
		}

		/// <summary>
		/// TaxState is cleared first so the calculator fills it fresh; the tax ratio is then
		/// snapshotted from the material onto the model.
		/// </summary>
		void CalculateTax()
		{
			TaxState.Reset();
			TicketItemModel.Tax = _taxCalculator.Calculate(this, _billType, Ticket, TaxState);
			TicketItemModel.TaxRatio = TicketItemModel.Material.TaxRatio;
			OriginalTax = TaxState.OriginalTaxValue;
			Tax = TicketItemModel.Tax;
			UpdateTaxText();
		}

		/// <summary>
		/// When FindDifference reports a negative result, DiscountValue is reset to 0. Through its
		/// setter this recomputes ValueToDiscount and reenters this method before NetPrice is set.
		/// For example, Value 100, discount 28 and addition 10 give 82.
		/// </summary>
		void CalculateNetPrice()
		{
			if (Value.FindDifference(ValueToDiscount) < 0)
				DiscountValue = 0;
			NetPrice = Value - ValueToDiscount + ValueToAdd;
		}

		/// <summary>
		/// On return or exchange tickets from sale where tax is not returned, the line's tax is
		/// left out of the total.
		/// </summary>
		void CalculateNetPriceWithTax()
		{
			if (!Ticket.IsTaxReturned && (Ticket.IsReturnTicketReturnedFromSale || Ticket.IsReturnTicketForExchangeFromSale))
				NetPriceWithTax = NetPrice;
			else
				NetPriceWithTax = NetPrice + Tax;
			UpdateNetPriceWithTaxText();
		}

		void CalcualteItemTotal()
		{
			Total = Qty * Price;
			OnPropertyChanged(nameof(TotalText));
		}

		/// <summary>
		/// The order matters: PriceWithoutTax must be set before the discount, because PresentValue
		/// and PriceUnderOffer come from it. Tax must be computed before NetPriceWithTax adds it.
		/// </summary>
		public void CalculateValues()
		{
			CalcualteItemTotal();
			CalculatePriceWithoutTax();
			CalculateValueToDiscount();
			CalculateValueToAdd();
			CalculateTax();
			CalculateNetPrice();
			CalculateNetPriceWithTax();
			OnPropertyChanged(nameof(ValueWithOriginalTax));
		}

		/// <summary>
		/// Returns the calculator's taxable value without storing it in Value.
		/// </summary>
		public double GetTaxableValue()
		{
			return _taxCalculator.GetTaxableValue(this);
		}

		public void UpdateNet()
		{
			CalculateValues();
		}

		void UpdateDiscountText()
		{
			_textFormatter.UpdateDiscountText(this);
		}

		void UpdateAdditionText()
		{
			_textFormatter.UpdateAdditionText(this);
		}

		void UpdateDiscountTypeText()
		{
			ValueOrPerDiscount = (int)DiscountType == 0 ? AppResources.Value : AppResources.Percentage;
		}

		void UpdateAdditionTypeText()
		{
			ValueOrPerAdd = (int)AdditionType == 0 ? AppResources.Value : AppResources.Percentage;
		}

		void UpdateQtyText()
		{
			QtyText = Qty.ShortCut().ToLocalizedString();
		}

		/// <summary>
		/// The tax text stays blank only when both the bill's tax type and the material's TaxCoding
		/// are 0.
		/// </summary>
		void UpdateTaxText()
		{
			TaxText = ((int)_billType.TaxType == 0 && (Material.TaxCoding) == 0) ? string.Empty : Tax.ToPrice();
		}

		void UpdateUnitText()
		{
			UnitText = Material.GetUnitText(UnitType);
			UnitName = Material.GetUnitName(UnitType);
			OnPropertyChanged(nameof(UnitPriceLable));
		}

		/// <summary>
		/// The price-type label comes from the resource named after the enum member, or the Manual
		/// resource for manual prices.
		/// </summary>
		void UpdatePriceText()
		{
			PriceText = Price.ToPrice() ?? "";
			PriceTypeText = IsManualPrice != 1 ? (AppResources.ResourceManager.GetString(PriceType.ToString()) ?? "") : (AppResources.Manual ?? "");
			OnPropertyChanged(nameof(UnitPriceLable));
		}

		void UpdateNetPriceWithTaxText() => NetPriceWithTaxText = NetPriceWithTax.ToPrice();

		/// <summary>
		/// Only rebuilds labels; callers such as the constructor and Reset run CalculateValues
		/// first so the figures are current.
		/// </summary>
		public void UpdateTexts()
		{
			UpdateQtyText();
			UpdatePriceText();
			UpdateUnitText();
			UpdateTaxText();
			UpdateNetPriceWithTaxText();
			UpdateDiscountText();
			UpdateAdditionText();
			UpdateDiscountTypeText();
			UpdateAdditionTypeText();
		}
		/// <summary>
		/// TaxCoding 1, 3 and 4 map to short codes; every other coding, including 2, gives an empty
		/// string.
		/// </summary>
		string GetGCCTaxCode()
		{
			switch (Material.TaxCoding)
			{
				case 1:
					return "SR";
				case 3:
					return "ZR";
				case 4:
					return "EX";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// The copy is built on the same TicketItemModel instance, so both objects share its state.
		/// Setters for model-backed fields mostly return early because the values already match,
		/// while derived fields such as NetPrice and ValueToDiscount are copied over directly.
		/// </summary>
		public TicketItemViewModel Copy()
		{
			return new TicketItemViewModel(_taxCalculator, _textFormatter, Ticket, Material, _billType, _toastNotificator, _runtimePlatformChecker, TicketItemModel)
			{
				DiscountType = this.DiscountType,
				DiscountValue = this.DiscountValue,
				AdditionType = this.AdditionType,
				AdditionValue = this.AdditionValue,
				PresentQty = this.PresentQty,
				NetPrice = this.NetPrice,
				NetPriceWithTax = this.NetPriceWithTax,
				PriceType = this.PriceType,
				PriceWithoutTax = this.PriceWithoutTax,
				Material = this.Material,
				UnitType = this.UnitType,
				Value = this.Value,
				Total = this.Total,
				Number = this.Number,
				ValueToDiscount = this.ValueToDiscount,
				ValueToAdd = this.ValueToAdd,
				TicketGuid = this.TicketGuid,
				Qty = this.Qty,
				MatGuid = this.MatGuid,
				SpecialOfferGUID = this.SpecialOfferGUID,
				SerialNumbers = this.SerialNumbers,
				SelectedSerialNumbers = this.SelectedSerialNumbers,
				OriginalTax = this.OriginalTax
			};
		}
		/// <summary>
		/// The tax calculator updates TaxState during CalculateTax, and this handler copies the
		/// line's share of ticket-level addition and discount into the model.
		/// </summary>
		void OnTaxStateChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ItemShareOfTotalAddition")
				TicketItemModel.ItemShareOfTotalAddition = TaxState.ItemShareOfTotalAddition;
			if (e.PropertyName == "ItemShareOfTotalDiscount")
				TicketItemModel.ItemShareOfTotalDiscount = TaxState.ItemShareOfTotalDiscount;
		}

		public void RaiseOnTicketItemDeleted() => OnTicketItemDeleted(this);

		/// <summary>
		/// Reloads both icons, refreshes offer-icon visibility, and recalculates figures and texts
		/// when a model is attached.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			DeleteItemImageSource = ImageResourceExtension.GetImageSource("Minus.png");
			SpecialOfferImageSource = ImageResourceExtension.GetImageSource("SpecialOffer.png");
			OnPropertyChanged(nameof(IsSpecialOfferImageVisible));
			if (TicketItemModel != null)
			{
				CalculateValues();
				UpdateTexts();
			}
		}

		public ImageSource SpecialOfferImageSource
		{

			get { return _specialOfferImageSource; }

			set { SetProperty(ref _specialOfferImageSource, value); }
		}
		public bool IsSpecialOfferImageVisible => SpecialOfferGUID.IsNotNullOrEmpty();

		/// <summary>
		/// Forwards to PriceUnitHelper, which loads prices for the given price type and order flag.
		/// </summary>
		public void Initialize(int priceType, bool isOrder = false)
		{
			PriceUnitHelper.Initialize(priceType, isOrder);
		}

		/// <summary>
		/// Keeps IsNotReadOnly as the inverse so bindings can use either flag.
		/// </summary>
		public bool IsReadOnly
		{
			get { return _isReadOnly; }

			set
			{
				SetProperty(ref _isReadOnly, value);
				IsNotReadOnly = !IsReadOnly;
			}
		}

		public bool IsNotReadOnly
		{
			get { return _isNotReadOnly; }

			set { SetProperty(ref _isNotReadOnly, value); }
		}
		public bool IsSwitchedItem
		{
			get
			{
				return TicketItemModel.IsSwitchedItem;
			}

			set
			{
				SetProperty(ref _isSwitchedItem, value);
				TicketItemModel.IsSwitchedItem = value;
			}
		}

		public float ExchangedQty
		{
			get { return _exchangedQty; }

			set { SetProperty(ref _exchangedQty, value); }
		}
		/// <summary>
		/// The quantity to return is limited by Qty − ReturnedQty. For example, with Qty 5 and
		/// ReturnedQty 2, setting 2 stores 2 and sets AvailableQty to 1. Setting 4 stores the cap
		/// of 3, or 0 if the cap is negative, leaves AvailableQty unchanged and always raises a
		/// notification so the UI shows the corrected amount.
		/// </summary>
		public double QtyToReturn
		{
			get
			{
				return _qtyToReturn;
			}

			set
			{
				var newAvilable = Qty - ReturnedQty - value;
				if (newAvilable >= 0)
				{
					AvailableQty = newAvilable;
					SetProperty(ref _qtyToReturn, value);
				}
				else
				{
					value = Qty - ReturnedQty;
					SetProperty(ref _qtyToReturn, value < 0 ? 0 : value, raisePropertyChangedAlways: true);
				}
				OnPropertyChanged(nameof(AvailableQtyText));
				OnPropertyChanged(nameof(ReturnedValue));
				OnPropertyChanged(nameof(SerialNumbersText));
				OnPropertyChanged(nameof(CanOpenSerialNumbers));
			}
		}

		/// <summary>
		/// Prorates the discounted net by quantity; for example, 90 over 3 units with 2 to return
		/// gives 60.
		/// </summary>
		public double ReturnedValue => NetPriceWithoutAdditions / Qty * QtyToReturn;

		public double AvailableQty
		{
			get { return _availableQty; }

			set
			{
				SetProperty(ref _availableQty, value);
				OnPropertyChanged(nameof(AvailableQtyText));
			}
		}

		public string AvailableQtyText => AvailableQty.ToQty();

		/// <summary>
		/// Child items, whose material has a Parent, get equal rows; top-level items get a wider
		/// name row and a zero-height composition row.
		/// </summary>
		public GridLength MaterialNameUnitRow => CalcMaterialNameRowLength();
		public GridLength UnitRow => CalcUnitRowLength();
		public GridLength CompositionNameUnitRow => CalcCompositionNameRowLength();

		public GridLength CalcMaterialNameRowLength()
		{
			return Material.Parent != Guid.Empty ? new GridLength(1, GridUnitType.Star) : new GridLength(1.7, GridUnitType.Star);
		}
		public GridLength CalcUnitRowLength()
		{
			return Material.Parent != Guid.Empty ? new GridLength(1, GridUnitType.Star) : new GridLength(1.5, GridUnitType.Star);
		}

		public GridLength CalcCompositionNameRowLength()
		{
			return Material.Parent != Guid.Empty ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);
		}

		/// <summary>
		/// The offer queries delegate to the station's special-offer manager for this line or the
		/// given offer GUID.
		/// </summary>
		public Models.SpecialOffers.SpecialOffer GetItemSpecialOffer()
		{
			return stationSpecialOfferManager.GetTicketItemSpecialOffer(this);
		}

		public SpecialOfferType GetSpecialOfferType(Guid offerGuid)
		{
			return stationSpecialOfferManager.GetSpecialOfferType(offerGuid);
		}

		public bool IsNotifyWhenSpecialOfferCloseToBeApplied(Guid offerGuid)
		{
			return stationSpecialOfferManager.IsNotifyWhenSpecialOfferCloseToBeApplied(offerGuid);
		}

		/// <summary>
		/// Builds the offer handler for this line's SpecialOfferType and cancels it with a null
		/// first argument.
		/// </summary>
		public void CancelSpecialOffer()
		{
			var specialOffer = SpecialOfferFactory.Create(SpecialOfferType);
			specialOffer.CancelSpecialOffer(null, this);
		}

		/// <summary>
		/// The prompt states the serial count as the new quantity, and the callback runs only when
		/// the user accepts.
		/// </summary>
		public void ChangeQtyForSerialNumbers(Action changeQtyForSerialNumbers)
		{
			AcceptCancelMessageRequest(AppResources.TheQuantityWillBeChangedTo + SerialNumbers.Count.ToString() + AppResources.AreYouSure, () =>
			{
				changeQtyForSerialNumbers();
			}, AppResources.Yes, AppResources.Cancel, AppResources.Warning, true);
		}

		public void EmptySerialNumbers(Action deleteTicketItem)
		{
			AcceptCancelMessageRequest(AppResources.DeleteItemForLackSerialNumber,
				() =>
				{
					deleteTicketItem();
				}, AppResources.Yes, AppResources.Cancel, AppResources.Warning, true);
		}

		/// <summary>
		/// Assigned by the owner; it is not set in this class.
		/// </summary>
		public Command OnNumberChanged { get; set; }

		public void OnMaterialQtyChangedEvent()
		{
			NumberChangedEvent();
		}

		/// <summary>
		/// For each detected change, the user is asked to confirm. Accepting applies the new price
		/// or tax ratio parsed from its string form, and cancelling puts back the previous quantity
		/// through ChangeItemQty.
		/// </summary>
		void CheckItemChangesFromLastSync(float oldQty)
		{
			List<ModelChanges> itemChanges = ItemChanges();
			if (itemChanges != null)
			{
				foreach (ModelChanges change in itemChanges)
				{
					if (change == null)
						continue;
					if (change.ChangedPropertyName == nameof(Price))
					{
						AcceptCancelMessageRequest(change.WarnMesg,
							() =>
							{
								ChangeItemPrice(double.Parse(change.NewValue));
						},
							AppResources.Yes, AppResources.Cancel, AppResources.Warning, true,
							() =>
							{
								ChangeItemQty(oldQty);
							});
					}
					if (change.ChangedPropertyName == nameof(Models.Material.TaxRatio))
					{
						AcceptCancelMessageRequest(change.WarnMesg,
							() =>
							{
								ChangeItemTax(double.Parse(change.NewValue));
							},
							AppResources.Yes, AppResources.Cancel, AppResources.Warning, true,
							() =>
							{
								ChangeItemQty(oldQty);
							});
					}
				}
			}
		}


		/// <summary>
		/// Checks run only on order tickets; on any other ticket the list is empty. At most two
		/// entries are returned, one for price and one for tax.
		/// </summary>
		public List<ModelChanges> ItemChanges()
		{
			List<ModelChanges> itemChanges = new List<ModelChanges>();
			if (Ticket != null && Ticket.IsOrder)
			{
				var itemPrice = CheckItemPrice();
				if (itemPrice != null)
					itemChanges.Add(itemPrice);
				var itemTax = CheckItemTax();
				if (itemTax != null)
					itemChanges.Add(itemTax);
			}
			return itemChanges;
		}

		/// <summary>
		/// Compares the price from the current price list with the stored Price, and labels the
		/// warning with the price type.
		/// </summary>
		ModelChanges CheckItemPrice()
		{
			var newPrice = GetSelectedPrice();
			if (newPrice != Price)
			{
				var WarnMesg = string.Format(AppResources.ItemPriceWillBeChanged, PriceTypeText ?? "");
				return new ModelChanges() { ChangedPropertyName = nameof(Price), WarnMesg = WarnMesg, NewValue = newPrice.ToString() };
			}
			return null;
		}

		/// <summary>
		/// Reloads the material by GUID and compares its tax ratio with the line's material; it
		/// returns null when the material is no longer found.
		/// </summary>
		ModelChanges CheckItemTax()
		{
			var itemTax = Material.TaxRatio;
			var material = MaterialsService.GetMaterialByGuid(Material.GUID);
			if (material == null)
				return null;
			var newTax = material.TaxRatio;
			if (newTax != itemTax)
			{
				return new ModelChanges() { ChangedPropertyName = nameof(Models.Material.TaxRatio), WarnMesg = AppResources.ChangeTaxWarn, NewValue = newTax.ToString() };
			}
			return null;
		}
		/// <summary>
		/// Goes through the Price setter so the full recalculation and offer cancellation run.
		/// </summary>
		public void ChangeItemPrice(double newPrice)
		{
			Price = newPrice;
		}

		/// <summary>
		/// Changes the TaxRatio on the shared Material object, recalculates, and refreshes both tax
		/// labels.
		/// </summary>
		public void ChangeItemTax(double newTax)
		{
			Material.TaxRatio = newTax;
			CalculateValues();
			OnPropertyChanged(nameof(TaxLabel));
			OnPropertyChanged(nameof(GCCTaxCode));
		}

		/// <summary>
		/// Writes the model directly instead of using the Qty setter, so the sync check and its
		/// prompts are not triggered again while restoring a quantity.
		/// </summary>
		public void ChangeItemQty(float newQty)
		{
			TicketItemModel.Qty = newQty;
			RefreshValuesDependOnQty(newQty);
		}
	}
}
