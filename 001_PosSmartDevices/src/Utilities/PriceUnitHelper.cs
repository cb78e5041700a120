/*
 * Wraps one ticket line and its material to fill in unit and price choices. The constructor loads
 * the material's unit list and one price list per unit. Initialize then sets the line's unit
 * index, price type, price and price index from that data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;

namespace PosSmartDevices.Utilities
{
    public class PriceUnitHelper
    {
        private TicketItemViewModel _ticketItem;
        private Material _material;

        public Dictionary<MaterialUnit, string> UnitList { get; set; }
        public Dictionary<MaterialPrice, double> PriceListForFirstUnit { get; set; }
        public Dictionary<MaterialPrice, double> PriceListForSecondUnit { get; set; }
        public Dictionary<MaterialPrice, double> PriceListForThirdUnit { get; set; }

        public List<MaterialUnit> Units { get; set; } //All Possible units the material can have


        public PriceUnitHelper(TicketItemViewModel ticketItem)
        {
            if (ticketItem == null) throw new ArgumentNullException("ticketItem");
            if (ticketItem.Material == null) throw new ArgumentNullException("ticketItem.Material");

            _ticketItem = ticketItem;
            _material = ticketItem.Material;

            UnitList = new Dictionary<MaterialUnit, string>();
            PriceListForFirstUnit = new Dictionary<MaterialPrice, double>();
            PriceListForSecondUnit = new Dictionary<MaterialPrice, double>();
            PriceListForThirdUnit = new Dictionary<MaterialPrice, double>();

            Units = new List<MaterialUnit>();

            // Loading happens in the constructor, so Initialize can rely on Units and the three
            // price lists already being filled.
            LoadUnitData();
            LoadPriceData();
        }

        /// <summary>
        /// Units must be set before prices because price selection switches on UnitType, which
        /// InitializeTicketItemUnits may change from DefaultUnit to the material's actual default.
        /// </summary>
        public void Initialize(int priceType, bool isOrder = false)
        {
            InitializeTicketItemUnits();
            InitializeTicketItemPrices(priceType,isOrder);
        }

        private void InitializeTicketItemPrices(int priceType,bool isOrder = false)
        {
            _ticketItem.PriceType = (MaterialPrice) priceType;
            // A UnitType outside Unit1 to Unit3 sets only PriceType and leaves the price,
            // SelectedPrice and the manual flag untouched.
            switch (_ticketItem.UnitType)
            {
                case MaterialUnit.Unit1:
                    HandlePrice(PriceListForFirstUnit,isOrder);
                    break;
                case MaterialUnit.Unit2:
                    HandlePrice(PriceListForSecondUnit,isOrder);
                    break;
                case MaterialUnit.Unit3:
                    HandlePrice(PriceListForThirdUnit,isOrder);
                    break;
            }
        }

        private void HandlePrice(Dictionary<MaterialPrice, double> priceList,bool isOrder = false)
        {
            // FirstOrDefault yields a default pair when the price type is absent, and the
            // comparison below detects that case.
            var priceItem = priceList.FirstOrDefault(x => x.Key == _ticketItem.PriceType);
            if (priceItem.Equals(new KeyValuePair<MaterialPrice, double>()))
            {
                // With no list price for this type, the item falls back to manual pricing, with
                // SelectedPrice -1 and PriceType None.
                _ticketItem.IsManualPrice = 1;
                _ticketItem.SelectedPrice = -1;
                _ticketItem.PriceType = MaterialPrice.None;
            }
            else
            {
                // The list price replaces Price unless the item is manually priced. For orders an
                // existing non-zero Price is kept, so an order with Price 5 stays at 5, while one
                // with Price 0 takes the list value.
                _ticketItem.Price = _ticketItem.IsManualPrice != 1 && (!isOrder || _ticketItem.Price == 0) ? priceItem.Value : _ticketItem.Price;

                // SelectedPrice is the entry's position in the dictionary's enumeration order; for
                // example, it is 2 when the match is the third entry.
                var i = 0;
                foreach (var price in priceList)
                {
                    if (price.Key == _ticketItem.PriceType)
                    {
                        _ticketItem.SelectedPrice = i;
                        break;
                    }

                    i++;
                }
            }
        }

        private void LoadPriceData()
        {
            PriceListForFirstUnit = _material.GetPriceList(MaterialUnit.Unit1);
            PriceListForSecondUnit = _material.GetPriceList(MaterialUnit.Unit2);
            PriceListForThirdUnit = _material.GetPriceList(MaterialUnit.Unit3);
        }

        private void LoadUnitData()
        {
            UnitList = _material.GetUnitList();
            Units = UnitList.Keys.ToList();
        }

        private void InitializeTicketItemUnits()
        {
            // SelectedUnit becomes the index of UnitType in Units; if the unit is not listed,
            // SelectedUnit keeps its previous value.
            if (_ticketItem.UnitType == MaterialUnit.DefaultUnit)
                _ticketItem.UnitType = _material.GetActualDefaultUnit();

            for (var i = 0; i < Units.Count; i++)
            {
                if (Units[i] == _ticketItem.UnitType)
                {
                    _ticketItem.SelectedUnit = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Only drops the references, so calling Initialize afterwards would dereference null.
        /// </summary>
        public void Dispose()
        {
            _ticketItem = null;
            _material = null;
        }
    }
}
