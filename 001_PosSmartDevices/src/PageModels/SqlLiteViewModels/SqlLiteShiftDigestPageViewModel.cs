/*
 * Feeds the shift digest page from the local SQLite store: the grouped digest, its detail items,
 * and the currency exchange rates all come from the local shift service.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Resources;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

#pragma warning disable 
#pragma warning disable CS0108 // Member hides inherited member; missing ~new~ keyword
namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class SqlLiteShiftDigestPageViewModel : ShiftDigestPageViewModel
    {
        #region [----------DataSource-----------]
        /// <summary>
        /// The grouped digest comes from the local shift service.
        /// </summary>
        public override async Task<List<ShiftDiegstGroupTemp>> GetShiftDigestInfo()
        {
            return await SqlLiteDataRepository.ShiftService.GetShiftDigestInfo();
        }
        public override async Task<List<ShiftDiegstDetailItem>> GetShiftDigestDetaislInfo()
        {
            return await SqlLiteDataRepository.ShiftService.GetShiftDigestDetaislInfo();
        }
        #endregion

        /// <summary>
        /// Exchange rates are read from the local shift service.
        /// </summary>
        public override async Task<List<CurrencyItemViewModel>> GetCurrenciesExchangRate()
        {
            return await SqlLiteDataRepository.ShiftService.GetCurrenciesExchangeRate();
        }
    }
}
#pragma warning restore CS0108 // Member hides inherited member; missing ~new~ keyword
