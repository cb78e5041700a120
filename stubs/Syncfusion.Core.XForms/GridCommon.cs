// Stand-in for the vendor's grid scrolling types (Syncfusion.GridCommon.ScrollAxis): the row and
// column a grid tap lands on.
namespace Syncfusion.GridCommon.ScrollAxis
{
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; }

        public int ColumnIndex { get; }
    }
}
