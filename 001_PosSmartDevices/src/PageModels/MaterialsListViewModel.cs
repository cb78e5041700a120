using System;
using System.Collections.Generic;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using static PosSmartDevices.Data.DataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.Base;

namespace PosSmartDevices.PageModels
{
    /// <summary>
    /// Represents a view model for the materials list.
    /// </summary>
    public class MaterialsListViewModel : ViewModelBase
    {
        List<MaterialCellViewItem> _materials;
        /// <summary>
        /// Gets or sets the list of materials.
        /// </summary>
        public List<MaterialCellViewItem> Materials
        {
            get
            {
                return (_materials);
            }
            set
            {
                SetProperty(ref _materials, value);
            }
        }

        string _title = string.Empty;
        /// <summary>
        /// Gets or sets the title of the materials list.
        /// </summary>
        public string Title
        {
            get { return (_title); }
            set { SetProperty(ref _title, value); }
        }

        bool _hasCompoundItems = false;
        /// <summary>
        /// Gets or sets a value indicating whether the materials list has compound items.
        /// </summary>
        public bool HasCompoundItems
        {
            get { return (_hasCompoundItems); }
            set { SetProperty(ref _hasCompoundItems, value); }
        }

        string _CompoundMatErrorMessage = string.Empty;
        /// <summary>
        /// Gets or sets the error message for compound materials.
        /// </summary>
        public string CompoundMatErrorMessage
        {
            get { return (_CompoundMatErrorMessage); }
            set { SetProperty(ref _CompoundMatErrorMessage, value); }
        }

        /// <summary>
        /// Guid.Empty is the starting value until a material to replace is set.
        /// </summary>
        Guid _matToReplaced = Guid.Empty;
        /// <summary>
        /// Gets or sets the material to be replaced.
        /// </summary>
        public Guid MatToReplaced
        {
            get { return (_matToReplaced); }
            set { SetProperty(ref _matToReplaced, value); }
        }

        MaterialUnit _matUnitToReplaced = MaterialUnit.DefaultUnit;
        /// <summary>
        /// Gets or sets the unit of the material to be replaced.
        /// </summary>
        public MaterialUnit MatUnitToReplaced
        {
            get { return (_matUnitToReplaced); }
            set { SetProperty(ref _matUnitToReplaced, value); }
        }

        bool _isReplace = false;
        /// <summary>
        /// Gets or sets a value indicating whether the material should be replaced.
        /// </summary>
        public bool IsReplace
        {
            get { return (_isReplace); }
            set { SetProperty(ref _isReplace, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialsListViewModel"/> class.
        /// </summary>
        public MaterialsListViewModel()
        {
            // IsReplace already defaults to false, so this assignment only raises a property
            // change notification at construction time.
            IsReplace = false;
        }
        /// <summary>
        /// Gets the count of compound items based on the provided GUIDs.
        /// </summary>
        /// <param name="guid">The list of GUIDs.</param>
        /// <returns>The count of compound items.</returns>
        public int GetCompoundItemCount(List<Guid> guid)
        {
            // The guid list is passed as is; its handling of null or empty lists depends on
            // MaterialsService.
            return PosSmartDevices.Data.SqlLiteDataRepository.MaterialsService.GetCompoundItemCount(guid);
        }
    }
}
