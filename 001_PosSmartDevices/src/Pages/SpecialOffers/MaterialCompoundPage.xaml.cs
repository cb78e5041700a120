/*
 * Builds a popup that shows one parent compound material as an image above its name, with a table
 * of its compound materials below. The table comes from the view model's CompundMatGrid, a list of
 * string rows whose first row holds the column headers. The constructor sets the layout sizes,
 * creates the view model as the binding context, sizes the popup and adds the image and label.
 * Only when IsSomeCompoundMaterial is true does it go on to build the header, then the grid's row
 * and column definitions, then the cell labels, all from the same CompundMatGrid.
 */
using PosSmartDevices.Pages.Base;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using PosSmartDevices.PageModels.GridViewModels;
using PosSmartDevices.PageModels.SpecialOfferViewModels;
using PosSmartDevices.Utilities;
namespace PosSmartDevices.Pages.SpecialOffers
{
    public partial class MaterialCompoundPage : PopupPageBase
    {
        #region "Fields"
        private MaterialCompoundPageViewModel ViewModel;
        /// <summary>
        /// Lower bound on the popup width and upper bound on its height, both applied in
        /// SetPageSize.
        /// </summary>
        private double _minWidth;
        private double _maxHeight;
        /// <summary>
        /// Width of one table column: header labels use it as is, grid columns use it less 9, and
        /// SetPageSize multiplies it by the column count.
        /// </summary>
        private double _dynamicCompoundMatGridColumnWidth;
        private double _dynamicCompoundMatGridColumnHight;
        private double _matImageCellViewHight;
        private double _backgroundImageHight;
        private double _celllabelHight;
        #endregion
        #region "Constructors"
        public MaterialCompoundPage(Guid parentGuid, List<CellViewModel> compoundMaterials = null,
            CellViewModel parentCompoundMaterial = null)
        {
            
            _minWidth = 230;
            _maxHeight = 345;
            
            _dynamicCompoundMatGridColumnWidth = 125;
            _dynamicCompoundMatGridColumnHight = 27;
            _matImageCellViewHight = 165;
            _backgroundImageHight = 100;
            _celllabelHight = 25;
            // The view model must exist before SetPageSize and the Init methods run, because each
            // of them reads its grid or parent material. InitializeComponent must also run first,
            // because they add children to the named layouts.
            BindingContext = ViewModel =
                new MaterialCompoundPageViewModel(parentGuid, compoundMaterials, parentCompoundMaterial);
            InitializeComponent();
            SetPageSize();
            InitMatImageCellView();
            // Without compound materials the popup shows only the parent image and name.
            if (!ViewModel.IsSomeCompoundMaterial) return;
            InitDynamicCompoundMatGridHeder();
            InitDynamicCompoundMatGrid();
            FillDynamicCompoundMatGrid();
        }
        #endregion

        #region "Methods"

        /// <summary>
        /// Width is the header column count times 125, kept at 230 or more; a missing or empty grid
        /// gives 230. Height is the row count times 27 plus 165, capped at 345. For example, 3
        /// columns and 4 rows give 375 by 273, and 7 rows give 354, which is cut to 345.
        /// </summary>
        private void SetPageSize()
        {
            var columnsWidth = ViewModel.CompundMatGrid != null && ViewModel.CompundMatGrid.Count>0 ? ViewModel.CompundMatGrid[0].Count * _dynamicCompoundMatGridColumnWidth : _minWidth;
            var rowHight = (ViewModel.CompundMatGrid.Count * _dynamicCompoundMatGridColumnHight) + _matImageCellViewHight;
            mainGrid.WidthRequest = columnsWidth > _minWidth ? columnsWidth : _minWidth;
            mainGrid.HeightRequest = rowHight > _maxHeight ? _maxHeight : rowHight;

        }

        /// <summary>
        /// Stacks a 100-high image and a 25-high name label built from the parent material; the
        /// label ignores touches, while the image does not.
        /// </summary>
        private void InitMatImageCellView()
        {
            Imagelayout.Children.Add(
                new Image()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source=ViewModel.ParentCompoundMaterial.BackgroundImage,
                    BackgroundColor=ViewModel.ParentCompoundMaterial.BackgroundColor,
                    IsVisible=ViewModel.ParentCompoundMaterial.IsImageVisible,
                    HeightRequest= _backgroundImageHight,
                    InputTransparent=false,
                });
            Imagelayout.Children.Add(new Label()
            {
                HeightRequest = _celllabelHight,
                HorizontalTextAlignment= TextAlignment.Center,
                VerticalTextAlignment=TextAlignment.Start,
                TextColor= Color.Black,
                Text=ViewModel.ParentCompoundMaterial.LocalizedName,
                BackgroundColor=ViewModel.ParentCompoundMaterial.BackgroundColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize=ViewModel.ParentCompoundMaterial.FontSize,
                FontFamily= ApplicationResourceDictionary.DefaultFont,
                InputTransparent=true,
                LineBreakMode=LineBreakMode.TailTruncation
            });
        }

        /// <summary>
        /// Adds one bold label per entry of the first grid row, so the header has the same column
        /// count as the grid.
        /// </summary>
        private void InitDynamicCompoundMatGridHeder()
        {
            for (var i = 0; i < ViewModel.CompundMatGrid[0].Count; i++)
            {
                var row = ViewModel.CompundMatGrid[0];
                CompoundMaterialsGridHeader.Children.Add(new Label
                {
                    WidthRequest = _dynamicCompoundMatGridColumnWidth,
                    TextColor = ApplicationResourceDictionary.DarkBlue,
                    FontAttributes=FontAttributes.Bold, 
                    Text = row[i],
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = ApplicationResourceDictionary.MediumFontSize,
                    FontFamily = ApplicationResourceDictionary.DefaultFont,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation
                });
            }
        }

        private void InitDynamicCompoundMatGrid()
        {
            
            // Starts at 1 because the first row is the header, which has its own layout; one star
            // row is added per data row.
            for (var i = 1; i < ViewModel.CompundMatGrid.Count; i++)
            {
                CompoundMaterialsGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            }
            
            for (var i = 0; i < ViewModel.CompundMatGrid[0].Count; i++)
            {
                // Columns are fixed at 116, which is nine less than the header label width.
                CompoundMaterialsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(_dynamicCompoundMatGridColumnWidth - 9, GridUnitType.Absolute) });
            }            
        }
        /// <summary>
        /// Places data row i at grid row i - 1 to skip the header. The column loop runs to the
        /// header's count, so each data row needs at least that many entries or the indexing
        /// throws.
        /// </summary>
        private void FillDynamicCompoundMatGrid()
        {
            for (var i = 1; i < ViewModel.CompundMatGrid.Count; i++)
            {
                var row = ViewModel.CompundMatGrid[i];
                for (var j = 0; j < ViewModel.CompundMatGrid[0].Count; j++)
                    CompoundMaterialsGrid.Children.Add(new Label
                    {

                        TextColor = Color.Black,
                        Text = row[j],
                        HorizontalTextAlignment = TextAlignment.Start,
                        
                        FontSize = ApplicationResourceDictionary.MediumFontSize,
                        FontFamily = ApplicationResourceDictionary.DefaultFont,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        LineBreakMode = LineBreakMode.TailTruncation
                    }, j, i - 1);
            }
        }

        #endregion
    }
}
