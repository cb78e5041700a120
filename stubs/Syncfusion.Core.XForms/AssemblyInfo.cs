// Stand-in for the vendor's core library: lets the grid stand-in reach the data view's internals.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Syncfusion.SfDataGrid.XForms")]
