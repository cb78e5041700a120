/*
 * Platform service contracts that the shared code calls without knowing the platform: closing the
 * app, SQLite connections, progress display, stored settings, metrics, a timer, clock format,
 * feedback, platform checks, handling of a lost or restored service, and a device identifier. Each
 * interface is small and independent, and none references another.
 */
using System;
using System.Collections.Generic;

namespace PosSmartDevices.Interfaces
{
    public interface ICloseApplication
    {
        void Close();
    }
    public interface ISqLite
    {
        void CloseConnection();
        /// <summary>
        /// Both the synchronous and the async SQLite connection types are offered by this one
        /// service.
        /// </summary>
        SQLite.SQLiteConnection GetConnection();
        SQLite.SQLiteAsyncConnection GetAsyncConnection();
        void DeleteDatabase();
    }
    public interface IProgressBarManager
    {
        void ShowProgressBar(string message);
        void HideProgressBar();
    }
    public interface IPropertiesDictionary
    {
        string DeviceId { get; }
        string Server { get; }
        string ConnectionType { get; }
        int NumberPrecsion { get; }
        bool IsShowZero { get; }
        bool IsArabicNumbers { get; }
        string Port { get; }
        int AutoLockDuration { get; }
        bool PrintFullCopyUsingPrintMgrUI { get; }
        bool IsReducingPaymentStages { get; }
        bool IsSearchOnlyInSelectedMatGroup { get; }
        string Language { get; }
        string CurrentLoginPassword { get; }
        /// <summary>
        /// Update takes every value as a string, even for the int and bool properties above.
        /// </summary>
        void Update(string key, string newValue);
        void FetchProperties();
        string GetAppLanguage();
    }
    public interface IMetricsManager
    {
        void TrackEvent(string eventName);
        void TrackEvent(string eventName, Dictionary<string, string> properties, Dictionary<string, double> measurements);
    }
    public interface IAdvancedTimer
    {
        /// <summary>
        /// InitTimer takes the interval, the handler and an auto-reset flag, which StartTimer and
        /// StopTimer then act on.
        /// </summary>
        void InitTimer(int interval, EventHandler e, bool autoReset);
        void StartTimer();
        void StopTimer();
        bool IsTimerEnabled { get; }
        int Interval { get; set; }
    }
    public interface IDeviceDateFormatService
    {
        bool Is24HourFormat();
    }
    public interface IFeedback
    {
        void ShowFedback();
    }
    public interface IRuntimePlatformChecker
    {
        bool IsWindows();
        bool IsAndroid();
        bool IsIos();
    }
    public interface IServiceSwitchHandler
    {
        System.Threading.Tasks.Task<bool> HandleServiceBack();
        System.Threading.Tasks.Task<bool> HandleServiceLost();
    }
    public interface IDevice
    {
        string GetIdentifier();
    }
}
