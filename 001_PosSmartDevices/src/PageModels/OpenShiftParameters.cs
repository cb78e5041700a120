/*
 * Holds the values the shift service needs to open a shift, read once from the in-memory
 * repository when the object is built. These are the device id, user, POS card, its sale bill type
 * and, if a shift is already loaded, that shift's GUID. Only the note can change after
 * construction.
 */
using System;
using PosSmartDevices.Resources;
using PosSmartDevices.Data;
using PosSmartDevices.Common;

namespace PosSmartDevices.PageModels
{
    public class OpenShiftParameters  : BindableBase
    {
        private string _openShiftNote;

        public OpenShiftParameters()
        {
            InMemoryDataRepository inMemoryDataRepository = InMemoryDataRepository.GetInMemoryDataRepository();
            DeviceId = inMemoryDataRepository.Properties.DeviceId;
            EmployeeId = inMemoryDataRepository.CurrentUser.Guid;
            PosGuid = inMemoryDataRepository.CurrentPosCard.Guid;
            // Value throws InvalidOperationException when the POS card has no sale bill type, so
            // construction fails in that case.
            SaleBillType= inMemoryDataRepository.CurrentPosCard.SaleBillTypeGUID.Value;
            ExternalOperationNote = AppResources.OpenShiftTitle;
            if (inMemoryDataRepository.CurrentShift != null)
                ShiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
        }
        public string DeviceId { get; }
        public Guid EmployeeId { get; }
        /// <summary>
        /// Stays Guid.Empty when no shift is loaded in memory.
        /// </summary>
        public Guid ShiftGuid { get; }
        public Guid PosGuid { get; }

        public Guid SaleBillType { get; }
        public string OpenShiftNote {
            get => _openShiftNote;
            set { SetProperty(ref _openShiftNote, value); }
        }
        public string ExternalOperationNote { get; }



    }
}
