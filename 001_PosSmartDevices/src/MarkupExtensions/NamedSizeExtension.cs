/*
 * Markup extension that resolves a NamedSize to a platform font size through Device.GetNamedSize,
 * sized for Label unless TargetType is set.
 */
namespace PosSmartDevices.MarkupExtensions
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// ContentProperty lets the size be written as content, e.g. {local:NamedSize Large}.
    /// </summary>
    [ContentProperty(nameof(NamedSize))]
    public class NamedSizeExtension : IMarkupExtension
    {
        public NamedSizeExtension()
        {
            this.TargetType = typeof(Label);
        }

        public NamedSize NamedSize { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Device.GetNamedSize(this.NamedSize, this.TargetType);
        }

        public Type TargetType { get; set; }
    }
}
