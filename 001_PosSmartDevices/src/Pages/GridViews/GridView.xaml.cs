using PosSmartDevices.PageModels.GridViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.GridViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridView : ContentView
    {
        Grid _gridView;
        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public GridViewModel ViewModel { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GridView"/> class.
        /// </summary>
        /// <param name="rowsCount">Rows count</param>
        /// <param name="columnsCount">Columns count</param>
        public GridView(int rowsCount, int columnsCount)
        {
            InitializeComponent();
            _gridView = new Grid
            {
                RowSpacing = 3,
                ColumnSpacing = 3
            };

            // Create a matrix of cells
            for (int i = 0, count = columnsCount * rowsCount; i < count; i++)
            {
                CellView cell = new CellView();
                int column = i % columnsCount;
                int row = i / columnsCount;
                _gridView.Children.Add(cell, column, row);
            }

            this.Content = _gridView;
        }

        /// <summary>
        /// On binding context changed.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            ViewModel = BindingContext as GridViewModel;

            // Bind each cell to its view model
            if (ViewModel != null && ViewModel.Cells != null && _gridView != null && _gridView.Children != null)
            {
                for (int i = 0; i < ViewModel.Cells.Count; i++)
                {
                    if (i < _gridView.Children.Count)
                        _gridView.Children[i].BindingContext = ViewModel.Cells[i];
                }
            }
            // Called after the cells are bound, so the base notification sees the cell contexts
            // already in place.
            base.OnBindingContextChanged();
        }
    }
}
