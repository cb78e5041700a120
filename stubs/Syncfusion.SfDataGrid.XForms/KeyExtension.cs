// Stand-in for the caption placeholder of the vendor's data grid. In XAML, GroupCaptionTextFormat=" {Key}"
// reads as a markup extension named Key in the default namespace; this extension gives back the
// "{Key}" placeholder that the grid fills with each group's key.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2014/forms", "Syncfusion.SfDataGrid.XForms.Markup")]

namespace Syncfusion.SfDataGrid.XForms.Markup
{
    public class KeyExtension : IMarkupExtension<string>
    {
        public string ProvideValue(IServiceProvider serviceProvider)
        {
            return "{Key}";
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
