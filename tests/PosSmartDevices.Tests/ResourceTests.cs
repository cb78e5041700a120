/*
 * Checks that texts, static resources and embedded images resolve at run time. The first test
 * compares localized lookups with AppResources, first in the default language and then after
 * storing "fr" as the language. The second scans every embedded XAML page for StaticResource
 * references and requires each key to be declared in that page or in the application's resources.
 * The third loads an embedded PNG by name and checks that an unknown name yields no stream.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void TextsComeFromAppResourcesAndOtherLanguagesFallBackToThem()
        {
            TicketRulesTests.Station();
            Assert.Equal(AppResources.Search, new TranslateExtension { Text = "Search" }.ProvideValue(null));
            Assert.False(string.IsNullOrEmpty(AppResources.Search));
            // An unknown key comes back unchanged rather than as null or empty.
            Assert.Equal("NoSuchKey", LocalizeManager.Localize("NoSuchKey"));

            InMemoryDataRepository.GetInMemoryDataRepository().Properties.Update(Constants.Language, "fr");
            Assert.Equal("fr-FR", LocalizeManager.Locale());
            // With French stored, Search must still equal the default resource text.
            Assert.Equal(AppResources.Search, LocalizeManager.Localize("Search"));
        }

        [Fact]
        public void EveryResourceTheXamlAndTheCodeAskForIsInTheApplication()
        {
            // Application.Current, whose resources are read below, must exist before the scan.
            AppStart.Start();
            var assembly = typeof(App).Assembly;
            var pages = assembly.GetManifestResourceNames().Where(name => name.EndsWith(".xaml")).ToList();
            // Guards against passing with an empty page list, for example if resources were
            // renamed.
            Assert.Contains(pages, name => name.EndsWith("AdditionTicketPage.xaml"));
            var missing = pages.SelectMany(name =>
            {
                string xaml = new StreamReader(assembly.GetManifestResourceStream(name)).ReadToEnd();
                var own = Regex.Matches(xaml, "x:Key=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToHashSet();
                // Matches both {StaticResource X} and {x:StaticResource Key=X}. The capture ends
                // at whitespace or a brace, so "{StaticResource Key=Accent }" yields Accent.
                return Regex.Matches(xaml, @"\{(?:x:)?StaticResource\s+(?:Key=)?([^}\s]+)\s*\}").Select(m => m.Groups[1].Value)
                    .Where(key => !own.Contains(key) && !Application.Current.Resources.ContainsKey(key)).Select(key => name + ": " + key);
            }).ToList();
            // Each entry is "page: key", so a failure lists every unresolved reference.
            Assert.Empty(missing);
            // The colours the code reads by name.
            foreach (var property in typeof(ApplicationResourceDictionary).GetProperties(BindingFlags.Public | BindingFlags.Static))
                property.GetValue(null);
        }

        [Fact]
        public void AnEmbeddedImageResolvesByItsName()
        {
            var source = (StreamImageSource)new ImageResourceExtension { Source = "SpecialOffer.png" }.ProvideValue(null);
            using (var stream = source.Stream(CancellationToken.None).Result)
                Assert.Equal(0x89, stream.ReadByte());
            Assert.Null(((StreamImageSource)ImageResourceExtension.GetImageSource("NoSuchImage.png")).Stream(CancellationToken.None).Result);
        }
    }
}
