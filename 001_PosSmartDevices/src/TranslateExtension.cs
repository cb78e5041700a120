/*
 * XAML markup extension that turns its Text key into localized text through LocalizeManager, and
 * returns null when no key is set.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices
{
	[ContentProperty ("Text")]
	public class TranslateExtension : IMarkupExtension
	{
		public string Text
		{
			get;
			set;
		}
		public object ProvideValue (IServiceProvider serviceProvider)
		{
			if (Text == null)
				return null;
			return LocalizeManager.Localize(Text);
		}
	}
}
