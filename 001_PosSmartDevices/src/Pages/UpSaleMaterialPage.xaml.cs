/*
 * A page that offers up-sale materials as replacements for one material. The view model is set to
 * replace mode with the material's id and unit, the question as title, and the candidate list. The
 * list's Replace event is wired to the caller's onDone callback. The parameterless constructor
 * only loads the layout.
 */
namespace PosSmartDevices.Pages
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using PosSmartDevices.Models;
	using PosSmartDevices.PageModels;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	public partial class UpSaleMaterialPage : global::PosSmartDevices.Pages.RelatedSale.RelatedSalePageBase
	{

		public MaterialsListViewModel ViewModel { get; set; }

		public UpSaleMaterialPage(List<MaterialCellViewItem> upSaleMaterials, string question, Action<List<MaterialCellViewItem>, Guid, global::PosSmartDevices.Enum.MaterialUnit> onDone, Guid matToReplace, global::PosSmartDevices.Enum.MaterialUnit matUhit)
		{
			InitializeComponent();
			var viewModel = new MaterialsListViewModel
			{
				IsReplace = true,
				MatToReplaced = matToReplace,
				MatUnitToReplaced = matUhit,
				Title = question,
				Materials = upSaleMaterials
			};
			ViewModel = viewModel;
			BindingContext = viewModel;
			// onDone receives the chosen materials together with an id and unit when the list
			// raises Replace.
			materialsList.Replace += onDone;
			materialsList.OnSerialNumber += MaterialsList_OnSerialNumber;
		}

		/// <summary>
		/// ViewModel stays null here, and no list events are wired.
		/// </summary>
		public UpSaleMaterialPage()
		{
			InitializeComponent();
		}
	}
}
