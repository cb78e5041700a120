/*
 * Pairs a material Guid with a single concatenated compounds names string.
 */
using System;

namespace PosSmartDevices.PageModels.SpecialOfferViewModels
{
    public struct CompundMaterial
    {
        public Guid MatGuid;

        public string ConcatedMatCompoundsNames;
    }
}
