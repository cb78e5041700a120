/*
 * Holds one material as a bindable SQLite row that also carries JSON attributes, with up to three
 * units (Unity, Unit2, Unit3), each with its own barcode and price fields. Display strings such as
 * LocalizedName, LocalizedCrossSaleQuestion and CompositionNameLocale are worked out again on
 * every read from the raw name fields and Common.Configuration.IsRtl(), so their setters ignore
 * the value assigned to them. GetPriceList, GetUnitList, GetUnitText and GetUnitName turn the
 * numbered fields into dictionaries or padded text keyed by MaterialUnit, and DefUnit decides
 * which unit is marked as the default. MaterialCellViewItem is a separate bindable row for a list
 * cell, and its Quantity follows its serial-number list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Resources;
using SQLite;
using PosSmartDevices.PageModels;
using PosSmartDevices.Common;
using Xamarin.Forms;

namespace PosSmartDevices.Models
{
    public class Material : ImageLoaderModel
    {
        public string Code { get; set; }
        string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                // LocalizedName is computed from Name through ToString, so a bound view is told to
                // re-read it whenever Name changes.
                SetProperty(ref _name, value);
                OnPropertyChanged("LocalizedName");
            }
        }
        string _latinName;
        public string LatinName
        {
            get { return _latinName; }
            set
            {
                // LatinName is the other input of ToString, so it raises the same LocalizedName
                // notification as Name.
                SetProperty(ref _latinName, value);
                OnPropertyChanged("LocalizedName");
            }
        }
        string _localizedName;
        /// <summary>
        /// The getter always returns ToString(), and the setter throws away the assigned value and
        /// stores ToString() instead, so assigning this property (as Clone does) never changes what
        /// is displayed.
        /// </summary>
        public string LocalizedName
        {
            get { return ToString(); }
            set { SetProperty(ref _localizedName, ToString()); }
        }

        public string RoundLocalizedName
        {
            // Passes 20 to GetRoundLocalizedString when running on UWP and 25 on every other
            // platform; the input is the current LocalizedName.
            get { return LocalizedName.GetRoundLocalizedString(Device.RuntimePlatform == Device.UWP ? 20 : 25); }
        }
        public string BarCode { get; set; }
        public string Unity { get; set; }
        public double Whole { get; set; }
        public double Half { get; set; }
        public double Retail { get; set; }
        public double EndUser { get; set; }
        public double Export { get; set; }
        public double Vendor { get; set; }
        public double MaxPrice { get; set; }
        public double AvgPrice { get; set; }
        public double LastPrice { get; set; }
        public int SellType { get; set; }
        public double BonusOne { get; set; }
        public int Type { get; set; }

        //Sec-Unit
        public string Unit2 { get; set; }
        public double Unit2Fact { get; set; }
        //Third-Unit
        public string Unit3 { get; set; }
        public double Unit3Fact { get; set; }
        public bool? Unit2FactFlag { get; set; }
        public bool? Unit3FactFlag { get; set; }
        //End
        public string BarCode2 { get; set; }
        public string BarCode3 { get; set; }

        public double Whole2 { get; set; }
        public double Half2 { get; set; }
        public double Retail2 { get; set; }
        public double EndUser2 { get; set; }
        public double Export2 { get; set; }
        public double Vendor2 { get; set; }
        public double MaxPrice2 { get; set; }
        public double LastPrice2 { get; set; }

        public double Whole3 { get; set; }
        public double Half3 { get; set; }
        public double Retail3 { get; set; }
        public double EndUser3 { get; set; }
        public double Export3 { get; set; }
        public double Vendor3 { get; set; }
        public double MaxPrice3 { get; set; }
        public double LastPrice3 { get; set; }
        //End


        public string Dim { get; set; }
        public string Origin { get; set; }
        public string Pos { get; set; }
        public string Company { get; set; }
        public string Color { get; set; }
        public string Provenance { get; set; }
        public string Quality { get; set; }
        public string Model { get; set; }
        [PrimaryKey]
        public Guid GUID { get; set; }
        public Guid GroupGUID { get; set; }
        public Guid? PictureGUID { get; set; }
        /// <summary>
        /// Read as 1, 2 or 3 to select Unity, Unit2 or Unit3; GetActualDefaultUnit maps any other
        /// value to DefaultUnit, and GetUnitList then adds "*" to no unit.
        /// </summary>
        public int DefUnit { get; set; }
        public Guid? OldGUID { get; set; }
        public Guid? NewGUID { get; set; }
        public bool? Assemble { get; set; }
        public bool? HasCrossSaleMaterials { get; set; }
        public bool? HasUpSaleMaterials { get; set; }
        public int TaxCoding { get; set; }
        public string CrossSaleQuestion { get; set; }
        public string CrossSaleLatinQuestion { get; set; }
        string _localizedCrossSaleQuestion;
        public string LocalizedCrossSaleQuestion
        {
            // Like LocalizedName, this is computed on read, and the setter stores the computed
            // text rather than the assigned value.
            get { return ToLocalizedCrossSaleQuestion(); }
            set
            {
                SetProperty(ref _localizedCrossSaleQuestion, ToLocalizedCrossSaleQuestion());
            }
        }

        /// <summary>
        /// In RTL mode this returns CrossSaleQuestion; otherwise it returns CrossSaleLatinQuestion
        /// unless that equals the empty string. Only the exact empty string falls back, so a null
        /// or whitespace latin question is returned as it is, unlike ToString, which uses
        /// IsNullOrWhiteSpace.
        /// </summary>
        public string ToLocalizedCrossSaleQuestion()
        {
            return Common.Configuration.IsRtl() ? CrossSaleQuestion : CrossSaleLatinQuestion == string.Empty ? CrossSaleQuestion : CrossSaleLatinQuestion;
        }

        public bool? SNFlag { get; set; }
        public bool? ForceInSN { get; set; }
        public bool? ForceOutSN { get; set; }

        double _taxRatio;
        /// <summary>
        /// Unlike most plain auto-properties here, TaxRatio goes through SetProperty so bindings
        /// can follow changes to it.
        /// </summary>
        public double TaxRatio { get { return _taxRatio; } set { SetProperty(ref _taxRatio, value); } }

        public bool HasSegments { get; set; }

        /// <summary>
        /// Guid.Empty means no parent, and GetCompositionNameLocale then returns the empty string
        /// whatever CompositionName holds.
        /// </summary>
        public Guid Parent { get; set; }

        public bool IsCompositionUpdated { get; set; }

        public bool InheritsParentSpecs { get; set; }

        public string CompositionName { get; set; }

        public string CompositionLatinName { get; set; }


        string _compositionNameLocale;
        public string CompositionNameLocale 
        {
            get
            {
                return GetCompositionNameLocale();
            }
            set
            {
                SetProperty(ref _compositionNameLocale, GetCompositionNameLocale());
            }

        }

        /// <summary>
        /// Only a material with a non-empty Parent gets a composition name. In RTL mode that is
        /// CompositionName; otherwise it is CompositionLatinName, falling back to CompositionName
        /// when the latin one is null or whitespace.
        /// </summary>
        public string GetCompositionNameLocale()
        {
            if (Parent != Guid.Empty)
                return Common.Configuration.IsRtl() ? CompositionName : string.IsNullOrWhiteSpace(CompositionLatinName) ? CompositionName : CompositionLatinName;
            else
                return string.Empty;
        }
        /// <summary>
        /// Marked Ignore so it is not a SQLite column and JsonIgnore so it is not serialized; it
        /// builds a relative path from GUID on each read.
        /// </summary>
        [JsonIgnore, Ignore]
        public override string ImageUrl { get => string.Format("api/Materials/GetImage/?id={0}",GUID.ToString()); }

        /// <summary>
        /// Returns a format template with three placeholders, {0} id, {1} PageSize and {2}
        /// PageIndex, which the caller fills with string.Format.
        /// </summary>
        public override string GetImageListUrl()
        {
            return "api/Materials/GetImage/?id={0}&PageSize={1}&PageIndex={2}";
        }

        [JsonIgnore, Ignore]
        public override string TargetModelFolder { get => "Materials"; }

        /// <summary>
        /// Only JsonIgnore is applied, so this value is still stored as a SQLite column but is not
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public double OfferPercentage { get; set; }

        [JsonIgnore]
        public bool IsOfferPercentage { get; set; }

        /// <summary>
        /// Zero or negative values give the empty string. For example, OfferPercentage 10 gives
        /// "10%" when IsOfferPercentage is true and "10" when it is false.
        /// </summary>
        [JsonIgnore,Ignore]
        public string OfferPercentageText
        {
            get
            {
                return (OfferPercentage > 0 ? (IsOfferPercentage? $"{OfferPercentage}%" : $"{OfferPercentage}") : string.Empty) ?? "";
            }
        }

        /// <summary>
        /// This is the single source of the localized name: Name in RTL mode, otherwise LatinName
        /// unless it is null or whitespace, in which case Name is used.
        /// </summary>
        public override string ToString()
        {
            return Common.Configuration.IsRtl() ? Name : string.IsNullOrWhiteSpace(LatinName) ? Name : LatinName;
        }

        /// <summary>
        /// Picks the price fields of the requested unit (no suffix, 2 or 3) and adds only the
        /// non-zero ones. For example, Unit2 with Whole2 5 and Retail2 0 gives just {Whole: 5}.
        /// MaxPrice, AvgPrice and LastPrice are never included.
        /// </summary>
        public Dictionary<MaterialPrice, double> GetPriceList(MaterialUnit unit)
        {
            Dictionary<MaterialPrice, double> priceList = new Dictionary<MaterialPrice, double>();

            switch (unit)
            {
                case MaterialUnit.Unit1:
                    // Each case adds a given MaterialPrice key at most once to a fresh dictionary,
                    // so Add cannot hit a duplicate key.
                    if (Whole != 0) priceList.Add(MaterialPrice.Whole, Whole);
                    if (Half != 0) priceList.Add(MaterialPrice.Half, Half);
                    if (Vendor != 0) priceList.Add(MaterialPrice.Vendor, Vendor);
                    if (Export != 0) priceList.Add(MaterialPrice.Export, Export);
                    if (Retail != 0) priceList.Add(MaterialPrice.Retail, Retail);
                    if (EndUser != 0) priceList.Add(MaterialPrice.EndUser, EndUser);
                    break;
                case MaterialUnit.Unit2:
                    if (Whole2 != 0) priceList.Add(MaterialPrice.Whole, Whole2);
                    if (Half2 != 0) priceList.Add(MaterialPrice.Half, Half2);
                    if (Vendor2 != 0) priceList.Add(MaterialPrice.Vendor, Vendor2);
                    if (Export2 != 0) priceList.Add(MaterialPrice.Export, Export2);
                    if (Retail2 != 0) priceList.Add(MaterialPrice.Retail, Retail2);
                    if (EndUser2 != 0) priceList.Add(MaterialPrice.EndUser, EndUser2);
                    break;
                case MaterialUnit.Unit3:
                    if (Whole3 != 0) priceList.Add(MaterialPrice.Whole, Whole3);
                    if (Half3 != 0) priceList.Add(MaterialPrice.Half, Half3);
                    if (Vendor3 != 0) priceList.Add(MaterialPrice.Vendor, Vendor3);
                    if (Export3 != 0) priceList.Add(MaterialPrice.Export, Export3);
                    if (Retail3 != 0) priceList.Add(MaterialPrice.Retail, Retail3);
                    if (EndUser3 != 0) priceList.Add(MaterialPrice.EndUser, EndUser3);
                    break;
                // DefaultUnit and any other value fall through to here and return an empty
                // dictionary.
                default:
                    break;
            }
            return priceList;
        }

        /// <summary>
        /// Turns the stored integer DefUnit into the enum; for example, DefUnit 0 or 4 returns
        /// MaterialUnit.DefaultUnit.
        /// </summary>
        public MaterialUnit GetActualDefaultUnit()
        {
            switch (DefUnit)
            {
                case 1:
                    return MaterialUnit.Unit1;
                case 2:
                    return MaterialUnit.Unit2;
                case 3:
                    return MaterialUnit.Unit3;
                default:
                    return MaterialUnit.DefaultUnit;
            }
        }

        /// <summary>
        /// Adds a unit only when its name is not reported null or empty by IsNullOrEmpty, and adds
        /// "*" to the default unit's name. For example, DefUnit 2, Unity "pc", Unit2 "box" and an
        /// empty Unit3 give {Unit1: "pc", Unit2: "box*"}.
        /// </summary>
        public Dictionary<MaterialUnit, string> GetUnitList()
        {
            Dictionary<MaterialUnit, string> unitList = new Dictionary<MaterialUnit, string>();
            if (!Unity.IsNullOrEmpty()) unitList.Add(MaterialUnit.Unit1, DefUnit == 1 ? Unity + "*" : Unity);
            if (!Unit2.IsNullOrEmpty()) unitList.Add(MaterialUnit.Unit2, DefUnit == 2 ? Unit2 + "*" : Unit2);
            if (!Unit3.IsNullOrEmpty()) unitList.Add(MaterialUnit.Unit3, DefUnit == 3 ? Unit3 + "*" : Unit3);
            return unitList;
        }

        /// <summary>
        /// Builds "name factor" for a drop-down. The unit name, including any "*", is padded on the
        /// right to 5 characters, and the factor string from GetUnitFactorStr is padded on the left
        /// to 5. If the material has no named units, the result is the empty string.
        /// </summary>
        public string GetUnitText(MaterialUnit unitType)
        {
            string unitsDropDown = string.Empty;
            Dictionary<MaterialUnit, string> unitList = GetUnitList();
            string unitFactorStr = GetUnitFactorStr(unitType);
            string name = string.Empty; 
            if (unitList.Count > 0)
            {
                var val = unitList.FirstOrDefault(x => x.Key == unitType);
                // A unit that is missing from the list makes FirstOrDefault return the default
                // pair, which this check detects, so the name stays empty while the factor is
                // still printed.
                if(!val.Equals(default(KeyValuePair<MaterialUnit, string>)))
                   name = val.Value.PadRight(5);
                string unitFactor = unitFactorStr.PadLeft(5);
                unitsDropDown = string.Format("{0} {1}",name ,unitFactor);
            }
            return unitsDropDown;
        }

        public string GetUnitName(MaterialUnit unitType)
        {
            Dictionary<MaterialUnit, string> unitList = GetUnitList();
            if (unitList.Count > 0)
            {
                // A unit that is missing from a non-empty list yields the default pair, whose
                // Value is null; only an empty list returns string.Empty.
                return unitList.FirstOrDefault(x => x.Key == unitType).Value;
            }
            return string.Empty;
        }

        public string GetUnitFactorStr(MaterialUnit unitType)
        {
            // Unit1 has no factor text. Unit2 shows Unit2Fact in parentheses, and every other
            // value, including DefaultUnit, shows Unit3Fact.
            string unitFactor = unitType == MaterialUnit.Unit1 ? string.Empty : unitType == MaterialUnit.Unit2 ? "(" + Unit2Fact.ToQty() + ")" : "(" + Unit3Fact.ToQty() + ")";
            return unitFactor;
        }

        /// <summary>
        /// Copies each listed property into a new instance, including GUID and the base members
        /// Number and BackgroundImage, so the copy has the same primary key. A newly added property
        /// is only copied if it is added to this initializer. The computed names are worked out
        /// again on read, so their place in the initializer has no effect.
        /// </summary>
        public Material Clone()
        {

            return new Material
            {
                //System Props
                GUID = GUID,
                GroupGUID = GroupGUID,
                NewGUID = NewGUID,
                OldGUID = OldGUID,
                Type = Type,
                Number = Number,
                SellType = SellType,
                BackgroundImage = BackgroundImage,
                BarCode = BarCode,
                BarCode2 = BarCode2,
                BarCode3 = BarCode3,
                AvgPrice = AvgPrice,
                Assemble = Assemble,
                Code = Code,
                Color = Color,
                Company = Company,
                TaxCoding = TaxCoding,
                CrossSaleLatinQuestion = CrossSaleLatinQuestion,
                CrossSaleQuestion = CrossSaleQuestion,
                HasCrossSaleMaterials = HasCrossSaleMaterials,
                Half = Half,
                Half2 = Half2,
                Half3 = Half3,
                Whole = Whole,
                Whole2 = Whole2,
                Whole3 = Whole3,
                Export = Export,
                Export2 = Export2,
                Export3 = Export3,
                EndUser = EndUser,
                EndUser2 = EndUser2,
                EndUser3 = EndUser3,
                Retail = Retail,
                Retail2 = Retail2,
                Retail3 = Retail3,
                Vendor = Vendor,
                Vendor2 = Vendor2,
                Vendor3 = Vendor3,

                DefUnit = DefUnit,
                Dim = Dim,
                ForceInSN = ForceInSN,
                ForceOutSN = ForceOutSN,
                SNFlag = SNFlag,

                Origin = Origin,
                PictureGUID = PictureGUID,
                Name = Name,
                LocalizedCrossSaleQuestion = LocalizedCrossSaleQuestion,
                LocalizedName = LocalizedName,
                LastPrice = LastPrice,
                LastPrice2 = LastPrice2,
                LastPrice3 = LastPrice3,
                LatinName = LatinName,

                Unity = Unity,
                Unit2 = Unit2,
                Unit3 = Unit3,
                Unit2Fact = Unit2Fact,
                Unit3Fact = Unit3Fact,
                Unit2FactFlag = Unit2FactFlag,
                Unit3FactFlag = Unit3FactFlag,

                TaxRatio = TaxRatio,
                MaxPrice = MaxPrice,
                MaxPrice2 = MaxPrice2,
                MaxPrice3 = MaxPrice3,
                

                Model = Model,
                HasUpSaleMaterials = HasUpSaleMaterials,
                IsOfferPercentage = IsOfferPercentage,
                Provenance = Provenance,
                Quality = Quality,
                OfferPercentage = OfferPercentage,
                BonusOne = BonusOne,

                Pos = Pos,
                HasSegments = HasSegments,
                Parent = Parent,
                IsCompositionUpdated = IsCompositionUpdated,
                InheritsParentSpecs = InheritsParentSpecs,
                CompositionName = CompositionName,
                CompositionLatinName = CompositionLatinName

            };
        }
    }

    /// <summary>
    /// A bindable cell model that keeps its own copies of name, image, unit and quantity, not a
    /// reference to a Material.
    /// </summary>
    public class MaterialCellViewItem : Common.BindableBase
    {
        public Guid GUID { get; set; }
        string _localizedName = string.Empty;
        public string LocalizedName
        {
            get { return _localizedName; }
            set { SetProperty(ref _localizedName, value); }
        }
        string _backgroundImage = string.Empty;
        public string BackgroundImage
        {
            get { return _backgroundImage; }
            set { SetProperty(ref _backgroundImage, value); }
        }
        MaterialUnit _unit = MaterialUnit.DefaultUnit;
        public MaterialUnit Unit
        {
            get { return _unit; }
            set { SetProperty(ref _unit, value); }
        }
        int _quantity = 0;
        public int Quantity
        {
            get { return _quantity; }
            set { SetProperty(ref _quantity, value); }
        }

        string localizedCompositionNameLocale = string.Empty;
        public string LocalizedCompositionName
        {
            get { return localizedCompositionNameLocale; }
            set
            {
                SetProperty(ref localizedCompositionNameLocale, value);
            }
        }

        /// <summary>
        /// Only the exact empty string collapses the row to height 0; any other value, including
        /// null, gets a quarter-star share.
        /// </summary>
        public GridLength LocalizedCompositionRowHight => LocalizedCompositionName == string.Empty? new GridLength(0): new GridLength(0.25, GridUnitType.Star);

        public bool HasSerialNumbers { get; set; }

        public bool WithoutSerialNumbers => !HasSerialNumbers;

        public Command OnNumberChanged { get; set; }

        public Command OnSerialNumberClicked { get; set; }

        /// <summary>
        /// Shows the AppResources.SerialNumbers text while the list is null or empty, and shows the
        /// count once entries exist.
        /// </summary>
        public string SerialNumberText => SerialNumbers == null || SerialNumbers.Count ==0 ? AppResources.SerialNumbers : SerialNumbers.Count.ToString();

        private List<SerialNumberItemViewModel> _serialNumbers; 
        public List<SerialNumberItemViewModel> SerialNumbers { 
            get
            {
               return _serialNumbers;
            }
            set
            {
                // Assigning a list also refreshes SerialNumberText and sets Quantity to the number
                // of entries, for example three serial numbers give Quantity 3. A null assignment
                // throws at Count, so callers must pass a list.
                SetProperty(ref _serialNumbers, value);
                OnPropertyChanged("SerialNumberText");
                Quantity = _serialNumbers.Count;
            }
        }

    }

}
