/*
 * Keeps app settings in an in-memory string dictionary backed by the Properties table of an SQLite
 * database. FetchProperties fills the dictionary from the table, Update writes a changed value to
 * both, and the typed properties parse stored strings with fixed fallbacks. GetAppLanguage reads
 * the table directly, so it works before FetchProperties has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Common;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using SQLite;

namespace PosSmartDevices.Utilities
{
    public class PropertiesDictionary : Dictionary<string, string>, IPropertiesDictionary
    {
        private readonly SQLiteConnection _connection;

        public PropertiesDictionary(SQLiteConnection connection)
        {
            if (connection == null) throw new ArgumentNullException("connection");

            _connection = connection;
        }

        /// <summary>
        /// These string settings return an empty string when their key is absent.
        /// </summary>
        public string DeviceId => ContainsKey(Constants.DeviceId) ? this[Constants.DeviceId] : string.Empty;
        public string Server => ContainsKey(Constants.Server) ? this[Constants.Server] : string.Empty;
        public string ConnectionType => ContainsKey(Constants.ServiceConnectionType) ? this[Constants.ServiceConnectionType] : string.Empty;
        public string Port => ContainsKey(Constants.Port) ? this[Constants.Port] : string.Empty;

        /// <summary>
        /// Falls back to 2 when the stored text is not an integer, such as "3.5" or an empty
        /// string.
        /// </summary>
        public int NumberPrecsion
        {
            get
            {
                var number = this[Constants.NumberPrecsion];
                if (!int.TryParse(number, out var value))
                    value = 2;

                return value;
            }
        }

        /// <summary>
        /// bool.TryParse accepts true or false in any letter case; anything else, such as "1",
        /// reads as false.
        /// </summary>
        public bool IsShowZero
        {
            get
            {
                var isShowZero = this[Constants.IsShowZero];

                if (!bool.TryParse(isShowZero, out var value))
                    value = false;

                return value;
            }
        }

        public bool PrintFullCopyUsingPrintMgrUI
        {
            get
            {
                var printFullCopyUsingPrintMgrUI = this[Constants.PrintFullCopyWithPrintManagerUI];

                var ret = false;
                bool.TryParse(printFullCopyUsingPrintMgrUI, out ret);

                return ret;
            }
        }

        public bool IsArabicNumbers
        {
            get
            {
                var isArabic = this[Constants.IsArabicNumbers];

                if (!bool.TryParse(isArabic, out var value))
                    value = false;

                return value;
            }
        }

        /// <summary>
        /// Falls back to 5 when the stored text is not an integer.
        /// </summary>
        public int AutoLockDuration
        {
            get
            {
                var durationString = this[Constants.AutoLockDuration];
                if (!int.TryParse(durationString, out var value))
                    value = 5;

                return value;
            }
        }

        public bool IsReducingPaymentStages
        {
            get
            {
                var flag = this[Constants.IsReducingPaymentStages];

                bool ret;
                bool.TryParse(flag, out ret);

                return ret;
            }
        }

        public bool IsSearchOnlyInSelectedMatGroup
        {
            get
            {
                var flag = this[Constants.IsSearchOnlyInSelectedMatGroup];

                var ret = false;
                bool.TryParse(flag, out ret);

                return ret;
            }
        }

        /// <summary>
        /// Keys that were never loaded are ignored, so Update cannot add new settings. The
        /// in-memory value is changed before the database row is updated.
        /// </summary>
        public void Update(string key, string newValue)
        {
            if (!ContainsKey(key)) return;

            this[key] = newValue;
            var props = new Properties
            {
                Key = key,
                Value = newValue
            };
            _connection.Update(props);
        }

        public string GetAppLanguage()
        {
            // Returns the default language when the table does not exist yet, when no Language row
            // is found, or when its value is null.
            if (!_connection.IsTableExist(nameof(Properties)))
                return Constants.DefaultLanguageCode;
            var lang = _connection.Table<Properties>().Where(a => a.Key == Constants.Language)
                .FirstOrDefault()?.Value;
            return lang ?? Constants.DefaultLanguageCode;
        }

        public void FetchProperties()
        {
            // A missing table leaves the dictionary unchanged.
            if (!_connection.IsTableExist(nameof(Properties)))
                return;

            var properties = _connection.Table<Properties>();
            foreach (var property in properties)
            {
                // Keys already present are skipped, so repeated fetches neither throw on
                // duplicates nor overwrite values changed in memory.
                if (!ContainsKey(property.Key))
                    Add(property.Key, property.Value);
            }
        }

        public string Language
        {
            // Unlike the other string settings, this falls back to the default language code
            // rather than an empty string.
            get => ContainsKey(Constants.Language) ? this[Constants.Language] : Constants.DefaultLanguageCode;
        }

        public string CurrentLoginPassword => ContainsKey(Constants.CurrentLoginPassword) ? this[Constants.CurrentLoginPassword] : string.Empty;
    }
}
