/*
 * Keeps a scratch table of serial numbers, keyed by serial, ticket type and material id, so the
 * app can tell whether a serial was already entered. IsExist checks that key, Insert adds rows,
 * and Delete removes one row by the full key. DeleteTicketSerialNumbers walks a ticket's items and
 * removes their serials by serial and ticket type only. GetSerialNumbersByTicketItem reads the
 * separate SerialNumbers table, and GetMaterialName finds the material holding a serial through
 * the materials service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteSNCheckDuplicateService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    /// <summary>
    /// SqliteSNCheckDuplicateService class
    /// </summary>
    public class SqliteSNCheckDuplicateService : SqlLiteDataService<SNTempInserted>
    {
        /// <summary>
        /// Insert
        /// </summary>
        /// <param name="sn">SN object</param>
        public void Insert(SNTempInserted sn)
        {
            try
            {
                // Each row is committed in its own transaction; an exception rolls it back and is
                // not rethrown, so the call returns normally either way.
                Connection.BeginTransaction();
                Connection.Insert(sn);
                Connection.Commit();
            }
            catch (Exception)
            {
                Connection.Rollback();
            }
        }

        /// <summary>
        /// Insert array of lists
        /// </summary>
        /// <param name="serialNumbers">serial number list</param>
        public void Insert(List<SNTempInserted> serialNumbers)
        {
            // Because each item goes through the single-row Insert, a failing item is rolled back
            // alone and the items before and after it are still stored.
            foreach (var sn in serialNumbers)
            {
                Insert(sn);
            }
        }
        /// <summary>
        /// Get  SerialNumbers By TicketItemGuid
        /// </summary>
        /// <param name="itemGuid">ticketItemGuid</param>
        /// <returns>List of SerialNumberPOSSD</returns>
        public List<SerialNumberModel> GetSerialNumbersByTicketItem(Guid itemGuid)
        {

            // Queries the SerialNumbers table rather than SNTempInserted; returns null for an
            // empty id and a possibly empty list otherwise.
            if (itemGuid.IsNullOrEmpty()) return null;

            List<SerialNumberModel> result = null;
            string query;
            var whereClause = string.Empty;

            try
            {
                whereClause = $" sn.TicketItemGUID= '{itemGuid}' ";

                query = $"select sn.* from  SerialNumbers as  sn where {whereClause}  ";
                result = Connection.Query<SerialNumberModel>(query).ToList();
            }
            catch (Exception exp)
            {
                throw exp;
            }

            return result;
        }

        /// <summary>
        /// Delete SNTempInserted from db
        /// </summary>
        /// <param name="sn">SNTempInserted Object</param>
        public void Delete(SNTempInserted sn)
        {

            // Only SN is passed as a bound parameter; ticket type and material id are written into
            // the SQL text, and all three must equal the stored values for the row to be removed.
            string deleteSN = $"DELETE FROM SNTempInserted WHERE SN = ? AND TicketType = '{sn.TicketType}' AND MatGuid = '{sn.MatGuid}'";
            Connection.Execute(deleteSN, sn.SN);
        }

        /// <summary>
        /// Is Exist
        /// </summary>
        /// <param name="sn">SNTempInserted Object</param>
        /// <returns>is exist</returns>
        public bool IsExist(SNTempInserted sn)
        {
            // True when at least one row matches all three fields, the same key Delete uses.
            var lst = Connection.Table<SNTempInserted>().Where(serialNumber => serialNumber.SN == sn.SN &&
                                                                       serialNumber.TicketType == sn.TicketType && serialNumber.MatGuid == sn.MatGuid).ToList();

            return lst.Count != 0;
        }


        /// <summary>
        /// Get Material Name that has the given sn
        /// </summary>
        /// <param name="sn">SNTempInserted Object</param>
        /// <returns>Material localized name</returns>
        public string GetMaterialName(SNTempInserted sn)
        {
            if (sn != null)
            {
                // Loads the full materials list and takes the first whose GUID equals the serial's
                // MatGuid; an empty string comes back when sn is null or nothing matches.
                var material = SqlLiteDataRepository.MaterialsService.GetMaterials().FirstOrDefault(m => m.GUID == sn.MatGuid);
                if (material != null)
                {
                    return material.LocalizedName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Delete Ticket Item Serial Numbers
        /// </summary>
        /// <param name="ticketItemSerialNumbers"> Ticket Item SerialNumbers</param>
        /// <param name="ticketType">Ticket Type</param>
        public void DeleteTicketItemSerialNumbers(List<SerialNumberModel> ticketItemSerialNumbers, int ticketType)
        {
            if (ticketItemSerialNumbers == null) return;
            foreach (var serialNumberModel in ticketItemSerialNumbers)
            {
                if (serialNumberModel.SN != null)
                {
                    // Unlike Delete, the material id is not part of the condition, so every stored
                    // row with that serial under the ticket type is removed; entries with a null
                    // SN are skipped.
                    string deleteSN = $"DELETE FROM SNTempInserted WHERE SN = ? AND TicketType = '{ticketType}'";
                    Connection.Execute(deleteSN, serialNumberModel.SN);
                }
            }
        }

        /// <summary>
        /// Delete Ticket Serial Numbers
        /// </summary>
        /// <param name="ticket">TicketViewModel</param>
        public void DeleteTicketSerialNumbers(TicketViewModel ticket)
        {
            // Every item's serials are deleted under the ticket's own Type; a null ticket, a null
            // or empty item list, or an item without serials does nothing.
            if (ticket!=null && ticket.TicketItems!=null && ticket.TicketItems.Count > 0)
            {
                foreach (var ticketItem in ticket.TicketItems)
                {
                    if (ticketItem.SerialNumbers != null)
                        DeleteTicketItemSerialNumbers(ticketItem.SerialNumbers, ticket.Type);
                }
            }
        }
    }
}
