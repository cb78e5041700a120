using Microsoft.AspNet.SignalR.Client;
using PosSmartDevices.Data;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PosSmartDevices.Common
{
    public static class SwitchPosDevicesHub
    {
        static HubConnection _hubConnection;
        static IHubProxy _hubProxy;
        static Guid _posGuid => InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid;

        static async Task InitiateConnection()
        {
            string _serverIP = Configuration.ServerName;
            string _connectionType = Configuration.ServiceConnectionType;

            string _port = Configuration.Port;

            _hubConnection = new HubConnection(_connectionType + "://" + _serverIP + ":" + _port + "/");

            _hubProxy = _hubConnection.CreateHubProxy("SwitchDevicesHub");

            await Connect();
            _hubProxy.On<string>("broadcastMessage", message =>
            {
                if (message == Constants.LogoutMessage)
                    logout();
            });
        }

        static async Task Connect()
        {
            if (_hubConnection.State == ConnectionState.Connected)
                return;

            try
            {
                await _hubConnection.Start();
                _hubConnection.Closed -= HubConnection_Closed;
                _hubConnection.Closed += HubConnection_Closed;
            }
            catch (Exception ex)
            {
                SendLocalMessage("Connection Error... : " + ex.Message);
            }
        }

        static void Disconnect()
        {
            if (_hubConnection.State == ConnectionState.Disconnected)
                return;
            
            try
            {
                _hubConnection.Closed -= HubConnection_Closed;
                _hubConnection.Stop();
            }
            catch (Exception ex)
            {
                SendLocalMessage("Disconnected Error... : " + ex.Message);
            }
        }

        private static async void HubConnection_Closed()
        {
            while (_hubConnection.State != ConnectionState.Connected)
            {
                if (await IsServiceAvailable())
                {
                    if (!(await IsCurrentDeviceActive()))
                    {
                        logout();
                        return;
                    }
                    else
                    {
                        await ReConnect();
                    }
                }
            }
        }

        public static async Task<bool> ConnectDeviceToHub(Enum.OpenShiftStatus openShiftStatus)
        {


            await InitiateConnection();
            

            if (openShiftStatus == Enum.OpenShiftStatus.ShiftWithSameUserAnotherDevice)
                await SendLogOutMessage();

            await ManageSwitchDevices();

            return _hubConnection.State == ConnectionState.Connected;
        }

        static async Task SendLogOutMessage()
        {
            try
            {
                string DeviceConnectionId = await GetActiveDeviceConnectionID();

                if (DeviceConnectionId != null && DeviceConnectionId != string.Empty && DeviceConnectionId != _hubConnection.ConnectionId)
                    await _hubProxy.Invoke("Send", DeviceConnectionId, Constants.LogoutMessage);
            }
            catch (Exception ex)
            {
                SendLocalMessage("Send Fail.... : " + ex.Message);
            }
        }

        static async Task ReConnect()
        {
            Random rnd = new Random();
            await Task.Delay(rnd.Next(0, 10) * 1000);
            await Connect();
            await SetDeviceConnectionId();
        }

        static async Task<bool> IsCurrentDeviceActive()
        {
            string currentPosActiveDevice = await GetActiveDeviceID();

            if (currentPosActiveDevice != null && Configuration.DeviceId == currentPosActiveDevice)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        static async Task<bool> SetDeviceConnectionId()
        {
            return await DataRepository.DeviceInfoService.SetDeviceConnectionID(Configuration.DeviceId, _hubConnection.ConnectionId, _posGuid);
        }

        static async Task<string> GetActiveDeviceConnectionID()
        {
            return await DataRepository.DeviceInfoService.GetActiveDeviceConnectionID(_posGuid);
        }

        static async Task<string> GetActiveDeviceID()
        {
            return await DataRepository.DeviceInfoService.GetActiveDeviceID(_posGuid);
        }

        static async Task<bool> ManageSwitchDevices()
        {
            var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift == null ? Guid.Empty : InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;

            return await DataRepository.DeviceInfoService.ManageSwitchDevices(Configuration.DeviceId, _hubConnection.ConnectionId, _posGuid, shiftGuid);
        }

        static async Task<bool> IsServiceAvailable()
        {
            return await DataRepository.CommonService.IsAvailable(false);
        }

        static void logout()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                App.Master.IsPresented = false;
                foreach (var page in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Reverse()) {
                     await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(page, false);
                }
                await App.Navigator.PopToRootAsync();
                await App.Navigator.PushAsync(new LaunchPage());

                if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket != null && InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket.Guid != null)
                {
                    var result = await SqlLiteDataRepository.TicketsService.DeleteTicketTicketModel(InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket.Guid);
                    if(result)
                        InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket = null;
                }
            });
            Disconnect();
        }

        static void SendLocalMessage(string message)
        {
#if DEBUG
            var abc = AlertManager.DisplayAlert("", message, "", "ok");
#endif
        }
    }
}
