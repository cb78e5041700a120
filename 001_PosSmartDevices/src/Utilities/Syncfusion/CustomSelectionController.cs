/*
 * Declares an empty class with only a parameterless constructor and no behavior.
 */
using Syncfusion.ListView.XForms.Control;
using PosSmartDevices.PageModels;
using Syncfusion.ListView.XForms;


namespace PosSmartDevices.Utilities.Syncfusion
{
    public class CustomSelectionController
    {
        public CustomSelectionController()
        {
        }
    }
}
