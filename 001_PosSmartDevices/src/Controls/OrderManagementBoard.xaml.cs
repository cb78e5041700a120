/*
 * Sets up a three-column kanban board for orders (Waiting, Assigned, InDelivery) and turns
 * finished drags between Waiting and Assigned into two events. InDelivery accepts no drags or
 * drops, and a bindable flag, synced on each property change, controls drops into Assigned. Each
 * size change sets columns to 33% of the board width.
 */
namespace PosSmartDevices.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using Syncfusion.SfKanban.XForms;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderManagementBoard : Syncfusion.SfKanban.XForms.SfKanban
	{
		public static readonly BindableProperty AllowDropInAssignedColumnProperty =
			BindableProperty.Create<OrderManagementBoard, bool>(p => p.AllowDropInAssignedColumn, true);

		public bool AllowDropInAssignedColumn
		{
			get { return (bool)GetValue(AllowDropInAssignedColumnProperty); }
			set { SetValue(AllowDropInAssignedColumnProperty, value); }
		}

		/// <summary>
		/// Starting with an empty handler lets Invoke run without a null check when nobody has
		/// subscribed.
		/// </summary>
		public event Action<KanbanDragEndEventArgs> OnChangeStateFromWaitingToAssigned = _ => { };
		public event Action<KanbanDragEndEventArgs> OnChangeStateFromAssignedToWaiting = _ => { };

		public OrderManagementBoard()
		{
			InitializeComponent();

			WaitingColumn.Categories = new List<object>() { "Waiting" };
			AssignedColumn.Categories = new List<object>() { "Assigned" };
			InDeliveryColumn.Categories = new List<object>() { "InDelivery" };

			// This applies the default of true; later changes arrive through OnPropertyChanged.
			AssignedColumn.AllowDrop = AllowDropInAssignedColumn;
			InDeliveryColumn.AllowDrag = false;
			InDeliveryColumn.AllowDrop = false;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			CalculateColumnsWidth(width);
		}

		private void CalculateColumnsWidth(double width)
		{
			// Width is only recomputed when ColumnWidth already holds a number. For example, a
			// width of 900 gives (int)(900 * 33 / 100) = 297.
			if ((int)width == 0) return;
			if (double.IsNaN(ColumnWidth)) return;

			ColumnWidth = (int)(width * 33 / 100);
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == AllowDropInAssignedColumnProperty.PropertyName)
			{
				AssignedColumn.AllowDrop = AllowDropInAssignedColumn;
			}
		}

		private void OrderManagementBoard_DragEnd(object sender, KanbanDragEndEventArgs e)
		{
			// Only the first category of each column is compared. Drags involving InDelivery, or
			// within one column, raise no event.
			if (e.TargetColumn == null || e.SourceColumn == null) return;

			var sourceColumnCategory = e.SourceColumn.Categories[0].ToString();
			var targetColumnCategory = e.TargetColumn.Categories[0].ToString();
			if (sourceColumnCategory == "Waiting" && targetColumnCategory == "Assigned") OnChangeStateFromWaitingToAssigned.Invoke(e);
			if (sourceColumnCategory == "Assigned" && targetColumnCategory == "Waiting") OnChangeStateFromAssignedToWaiting.Invoke(e);
		}
	}
}
