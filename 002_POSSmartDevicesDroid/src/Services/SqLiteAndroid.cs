/*
 * An Android ISqLite implementation registered with the Forms DependencyService. It returns the
 * connections held by the shared SqlLiteDatabase instead of opening its own.
 */
using System;
using System.IO;
using Xamarin.Forms;
using POSSmartDevices.Droid.Services;
using PosSmartDevices.Interfaces;
using PosSmartDevices.SqlLite;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(SqLiteAndroid))]
namespace POSSmartDevices.Droid.Services
{
    public class SqLiteAndroid : ISqLite
    {
       public SqLiteAndroid() { }

        /// <summary>
        /// The app's database file, in local application data.
        /// </summary>
        private static string DatabasePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValvovoPOS.db3");

        public SQLiteConnection GetConnection()
        {
            return SqlLiteDatabase.GetSqlLiteDataBase().Connection;
        }

        public SQLiteAsyncConnection GetAsyncConnection()
        {
            return SqlLiteDatabase.GetSqlLiteDataBase().AsyncConnection;
        }

        public void CloseConnection()
        {
            SqlLiteDatabase.GetSqlLiteDataBase().Connection.Close();
            // Wait blocks the calling thread until the async connection has closed.
            SqlLiteDatabase.GetSqlLiteDataBase().AsyncConnection.CloseAsync().Wait();
        }

        public void DeleteDatabase()
        {
            CloseConnection();
            // Both connections are closed first so the file is not in use. File.Delete does
            // nothing if the file is already gone.
            File.Delete(DatabasePath);
        }
    }
}
