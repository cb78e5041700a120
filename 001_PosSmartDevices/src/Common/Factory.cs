/*
 * Creates a view model whose concrete type depends on the current POS card's data transfer mode.
 * Callers supply the online, offline and mixed-mode types as generic arguments.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using System;

namespace PosSmartDevices.Common
{
    public static class Factory
    {
        public static TBaseViewModel CreateViewModel<TBaseViewModel, TOfflineViewModel, TMixModeViewModel>(params object[] args)
            where TBaseViewModel : class
            where TOfflineViewModel : class, TBaseViewModel
            where TMixModeViewModel : class, TBaseViewModel
        {
            var data = InMemoryDataRepository.GetInMemoryDataRepository();
            // With no POS card loaded, or with a card in online mode, the mode is Online.
            // Otherwise the card's DataTransferMode is used. For example, an offline card with
            // mode Mix selects TMixModeViewModel.
            DataTransferMode dataTransferMode = (data.CurrentPosCard == null || data.CurrentPosCard.IsOnlineMode) ? DataTransferMode.Online : data.CurrentPosCard.DataTransferMode;
            Type type = typeof(TBaseViewModel);
            switch (dataTransferMode)
            {
                case DataTransferMode.Online:
                    type = typeof(TBaseViewModel);
                    break;

                case DataTransferMode.Offline:
                    type = typeof(TOfflineViewModel);
                    break;

                case DataTransferMode.Mix:
                    type = typeof(TMixModeViewModel);
                    break;

                default:
                    type = typeof(TBaseViewModel);
                    break;
            }
            // The args go to the chosen type's constructor, so every candidate type needs a
            // constructor that matches them. If none matches, Activator throws
            // MissingMethodException.
            return (TBaseViewModel)Activator.CreateInstance(type, args);
        }
    }

}
