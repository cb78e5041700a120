/*
 * Keeps customer field labels in a local table. AddCustomerTableFields walks an incoming
 * TableField list and maps each recognised Id to a CustomerTableField member. For each one it adds
 * a LocalTableField whose name is the incoming one, or a localized AppResources label when that
 * name is missing. Ids the switch does not list are skipped. Each Add is awaited before the next
 * field, so rows are added in list order. GetTableFields returns whatever rows are stored.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteTableFieldsService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    using PosSmartDevices.Data;
    using PosSmartDevices.Enum;
    using PosSmartDevices.Models;
    using PosSmartDevices.Resources;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class SqliteTableFieldsService : SqlLiteDataService<LocalTableField>
    {
        public IList<LocalTableField> GetTableFields() =>
            Connection.Table<LocalTableField>().ToList();

        /// <summary>
        /// A null list returns at once, and an empty list adds nothing. A repeated Id calls Add
        /// again for the same CustomerTableField.
        /// </summary>
        public async Task AddCustomerTableFields(List<TableField> tableFields)
        {
            if (tableFields == null)
                return;
            foreach (TableField fld in tableFields)
            {
                // The switch has no default, so any Id outside these cases adds no row.
                switch (fld.Id)
                {
                    case 1555:
                        // Only a null or empty name falls back to the resource label; a
                        // whitespace-only name is stored as given. For example, Name "" stores
                        // AppResources.State, while Name "Province" stores "Province".
                        await this.Add(new LocalTableField()
                        {
                            Id = CustomerTableField.State,
                            Name = string.IsNullOrEmpty(fld.Name) ? AppResources.State : fld.Name
                        });
                        break;
                    case 1556:
                        await this.Add(new LocalTableField()
                        {
                            Id = CustomerTableField.City,
                            Name = string.IsNullOrEmpty(fld.Name) ? AppResources.City : fld.Name
                        });
                        break;
                    case 1557:
                        await this.Add(new LocalTableField()
                        {
                            Id = CustomerTableField.Street,
                            Name = string.IsNullOrEmpty(fld.Name) ? AppResources.Street : fld.Name
                        });
                        break;
                    // The case values are not in numeric order. Each case is separate, so their
                    // order does not change the result.
                    case 603:
                        await this.Add(new LocalTableField()
                        {
                            Id = CustomerTableField.Details,
                            Name = string.IsNullOrEmpty(fld.Name) ? AppResources.Details : fld.Name
                        });
                        break;
                    case 1558:
                        await this.Add(new LocalTableField()
                        {
                            Id = CustomerTableField.Area,
                            Name = string.IsNullOrEmpty(fld.Name) ? AppResources.Area : fld.Name
                        });
                        break;
                    case 1559:
                        await this.Add(new LocalTableField()
                        {
                            Id = CustomerTableField.Box,
                            Name = string.IsNullOrEmpty(fld.Name) ? AppResources.Box : fld.Name
                        });
                        break;
                    case 1560:
                        await this.Add(new LocalTableField()
                        {
                            Id = CustomerTableField.ZipCode,
                            Name = string.IsNullOrEmpty(fld.Name) ? AppResources.ZipCode : fld.Name
                        });
                        break;
                    // Phone1 and Phone2 come from two different Ids, so each label is set on its
                    // own.
                    case 604:
                        await this.Add(new LocalTableField()
                        {
                            Id = CustomerTableField.Phone1,
                            Name = string.IsNullOrEmpty(fld.Name) ? AppResources.Phone1 : fld.Name
                        });
                        break;
                    case 1304:
                        await this.Add(new LocalTableField()
                        {
                            Id = CustomerTableField.Phone2,
                            Name = string.IsNullOrEmpty(fld.Name) ? AppResources.Phone2 : fld.Name
                        });
                        break;
                    case 1561:
                        await this.Add(new LocalTableField()
                        {
                            Id = CustomerTableField.Mobile,
                            Name = string.IsNullOrEmpty(fld.Name) ? AppResources.Mobile : fld.Name
                        });
                        break;
                    case 1562:
                        await this.Add(new LocalTableField()
                        {
                            Id = CustomerTableField.Pager,
                            Name = string.IsNullOrEmpty(fld.Name) ? AppResources.Pager : fld.Name
                        });
                        break;
                    // Fax, Telex and Nationality follow the same pattern: incoming name first,
                    // resource label otherwise.
                    case 1306:
                        await this.Add(new LocalTableField()
                        {
                            Id = CustomerTableField.Fax,
                            Name = string.IsNullOrEmpty(fld.Name) ? AppResources.Fax : fld.Name
                        });
                        break;
                    case 1307:
                        await this.Add(new LocalTableField()
                        {
                            Id = CustomerTableField.Telex,
                            Name = string.IsNullOrEmpty(fld.Name) ? AppResources.Telex : fld.Name
                        });
                        break;
                    case 1305:
                        await this.Add(new LocalTableField()
                        {
                            Id = CustomerTableField.Nationality,
                            Name = string.IsNullOrEmpty(fld.Name) ? AppResources.Nationality : fld.Name
                        });
                        // Leaving the switch moves on to the next incoming field. Each awaited Add
                        // completes before that.
                        break;
                }
            }
        }
    }
}
