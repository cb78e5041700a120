/*
 * Decides which reports the current user may open. Each Allow property is true only when its
 * station flag, set from outside, and the current employee's matching permission are both true.
 * The current user is fetched from the in-memory repository on every read, so results follow
 * whoever is the repository's current user at that moment.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;

namespace PosSmartDevices.Models
{
    public class ReportPermissions
    {
        private PosEmployee _currentUser => InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser;

        //Shift Digest
        private bool _employeeViewShiftDigestReport => _currentUser.IsHasPermission(EmployeePermissionType.ViewShiftDigestReport);
        private bool _employeeViewPreviousShiftDigestReport => _currentUser.IsHasPermission(EmployeePermissionType.ViewPreviousShiftDigestReport);
        private bool _employeeViewSalesAnalysisReport => _currentUser.IsHasPermission(EmployeePermissionType.ViewSalesAnalysisReport);
        private bool _employeeViewWorkingHoursReport => _currentUser.IsHasPermission(EmployeePermissionType.ViewWorkingHoursReport);

        /// <summary>
        /// Because &amp;&amp; short-circuits, the employee permission is looked up only when the
        /// station flag is true. Station flags default to false, so every report is denied until
        /// they are set.
        /// </summary>
        public bool AllowViewShiftDigestReport => StationViewShiftDigestReport && _employeeViewShiftDigestReport;
        public bool AllowViewPreviousShiftDigestReport => StationViewPreviousShiftDigestReport && _employeeViewPreviousShiftDigestReport;
        public bool AllowViewSalesAnalysisReport => StationViewSalesAnalysisReport && _employeeViewSalesAnalysisReport;
        public bool AllowViewWorkingHoursReport => StationViewWorkingHoursReport && _employeeViewWorkingHoursReport;


        //Materials Inventory
        public bool _employeeViewMaterialsInventory => _currentUser.IsHasPermission(EmployeePermissionType.ViewInventoryMaterials);
        public bool StationViewMaterialsInventoryReport { get; set; }
        /// <summary>
        /// Same rule as the others: the station's materials inventory flag combined with the
        /// employee's ViewInventoryMaterials permission.
        /// </summary>
        public bool AllowMaterialsInventory => StationViewMaterialsInventoryReport && _employeeViewMaterialsInventory;


        public bool StationViewShiftDigestReport { get; set; }
        public bool StationViewPreviousShiftDigestReport { get; set; }
        public bool StationViewSalesAnalysisReport { get; set; }
        public bool StationViewWorkingHoursReport { get; set; }
    }
}
