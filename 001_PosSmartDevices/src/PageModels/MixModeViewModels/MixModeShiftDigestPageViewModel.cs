/*
 * Fills the shift digest summary and details from the base lookups when the internet check passes,
 * and from the local SQLite shift service otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PosSmartDevices.PageModels.MixModeViewModels
{
    public class MixModeShiftDigestPageViewModel : ShiftDigestPageViewModel
    {
        public override async Task<List<ShiftDiegstGroupTemp>> GetShiftDigestInfo()
        {
            // IsInternetConnected(false) is awaited on every call, so each request chooses its
            // source separately.
            return await IsInternetConnected(false) ? await base.GetShiftDigestInfo() : await Data.SqlLiteDataRepository.ShiftService.GetShiftDigestInfo();
        }

        public override async Task<List<ShiftDiegstDetailItem>> GetShiftDigestDetaislInfo()
        {
            return await IsInternetConnected(false) ? await base.GetShiftDigestDetaislInfo() : await Data.SqlLiteDataRepository.ShiftService.GetShiftDigestDetaislInfo();
        }
    }
}
