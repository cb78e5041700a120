using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PosSmartDevices.Controls;
using PosSmartDevices.Controls.CustomControls.ExtendEntry;
using PosSmartDevices.Data;
using PosSmartDevices.Diagnose;
using PosSmartDevices.Enum;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.Printing;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Printing;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace PosSmartDevices.Tests
{
    /// <summary>
    /// A stand-in of stubs/ (built by the solution, in the tests' configuration) run as a process
    /// on 127.0.0.1 and a free port; stopped on Dispose.
    /// </summary>
    public class StandIn : IDisposable
    {
        private readonly Process _process;
        public int Port { get; }

        public StandIn(string name, params string[] arguments)
        {
            // Walks up from the test output folder until a folder holds PosSmartDevices.sln. If
            // there is none above, the walk reaches a null path and Path.Combine throws.
            string bin = AppContext.BaseDirectory, root = bin;
            while (!File.Exists(Path.Combine(root, "PosSmartDevices.sln")))
                root = Path.GetDirectoryName(root);
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true };
            start.ArgumentList.Add(Path.Combine(root, "stubs", name, "bin", new DirectoryInfo(bin).Parent.Name, "net10.0", name + ".dll"));
            foreach (string argument in new[] { "--port", "0" }.Concat(arguments))
                start.ArgumentList.Add(argument);
            _process = Process.Start(start);
            // Its first line says where it listens; what it prints later is read away.
            string line;
            // Lines before the announcement are skipped. If the process ends first, ReadLine gives
            // null and Contains throws, so the constructor fails instead of waiting forever.
            while (!(line = _process.StandardOutput.ReadLine()).Contains(" listening on "))
                ;
            Port = int.Parse(line.Split(':').Last());
            _process.StandardOutput.ReadToEndAsync();
        }

        public void Dispose()
        {
            // Waiting for the exit means the port is closed by the time Dispose returns, which the
            // printer-off test depends on.
            _process.Kill();
            _process.WaitForExit();
        }
    }

    /// <summary>
    /// The receipt printer stand-in, keeping each job in a folder of its own.
    /// </summary>
    public sealed class NetworkPrinter : StandIn
    {
        private readonly string _folder;

        /// <summary>
        /// Each instance gets a new folder under the temp path, named with a GUID, so jobs from
        /// different tests don't mix.
        /// </summary>
        public NetworkPrinter() : this(Path.Combine(Path.GetTempPath(), "pos-tests", "printed-" + Guid.NewGuid().ToString("N")))
        {
        }

        private NetworkPrinter(string folder) : base("NetworkPrinter", "--folder", folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// The bytes of each job printed so far, waiting until there are as many as expected.
        /// </summary>
        public List<byte[]> Jobs(int count = 1)
        {
            // Polls every 20 ms for up to 20 seconds. On timeout it returns the files found so
            // far, so a caller expecting more fails its assertion rather than hanging.
            var until = DateTime.UtcNow.AddSeconds(20);
            string[] files;
            while ((files = Directory.GetFiles(_folder, "job-*.bin")).Length < count && DateTime.UtcNow < until)
                System.Threading.Thread.Sleep(20);
            // Sorted by the number after "job-" as an integer, so job-10 follows job-2 instead of
            // coming before it as it would in a text sort.
            return files.OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(4))).Select(File.ReadAllBytes).ToList();
        }
    }

    public static class Bytes
    {
        public static IEnumerable<int> Places(this byte[] data, params byte[] part)
        {
            // Yields every start offset where part matches, overlapping matches included: in
            // {1,2,1,2,1}, part {1,2,1} is found at 0 and 2. An empty part matches at every offset
            // from 0 to data.Length. Results are lazy, and each check skips again from the start
            // of data.
            for (int i = 0; i + part.Length <= data.Length; i++)
                if (data.Skip(i).Take(part.Length).SequenceEqual(part))
                    yield return i;
        }
    }

    public class AndroidHeadTests
    {
        /// <summary>
        /// The station's main printer as the printer settings leave it: a network printer at
        /// 127.0.0.1 and the port, the default one, printing the given number of sales copies.
        /// </summary>
        private static void MainNetworkPrinter(InMemoryDataRepository repository, int port, int salesCopies)
        {
            repository.AddPrinter(new DeviceConnectionInformation { Name = "Counter", IpAddress = "127.0.0.1", PortNumber = port.ToString(), SocketPrintingEnabled = true, IntefaceType = DeviceConnectionType.CONNECTION_ETHERNET }).Wait();
            // Single throws unless exactly one printer setting exists after the add, so the
            // repository must hold no other setting.
            var setting = repository.PrinterSettings.Single();
            setting.IsDefault = true;
            setting.SalesMainCopyCount = salesCopies;
            // Written to SQLite before FetchAllPrinterSetting runs, so that fetch sees the default
            // flag and the copy count.
            SqlLiteDataRepository.PrinterSettingService.UpdatePrintSettings(setting);
            repository.FetchAllPrinterSetting();
        }

        [Fact]
        public void TheHeadsServicesResolveFromSharedCode()
        {
            // Wiped before Start so the services are resolved against a database as a new install
            // finds it.
            AppStart.Wipe();
            AppStart.Start();
            Assert.IsType<PosSmartDevices.Droid.Services.PrintNetwork>(DependencyService.Get<IPrintNewworkService>());
            Assert.IsType<PosSmartDevices.Droid.PrintPMService>(DependencyService.Get<IPrintPMService>());
            Assert.IsType<PosSmartDevices.Droid.Services.DrowText>(DependencyService.Get<IDrowText>());
            Assert.IsType<PosSmartDevices.Droid.Services.Locale_Android>(DependencyService.Get<ILocale>());
            Assert.True(DependencyService.Get<IMemoryService>().GetInfo().MaxMemory > 0);
            Assert.NotNull(DependencyService.Get<ISqLite>().GetConnection());
            Assert.False(string.IsNullOrEmpty(DependencyService.Get<IDevice>().GetIdentifier()));
            // NewInstance asks DependencyService for a new object; GlobalInstance, below, asks for
            // the shared one.
            Assert.NotNull(DependencyService.Get<IAdvancedTimer>(DependencyFetchTarget.NewInstance));
            Assert.NotNull(DependencyService.Get<ICloseApplication>());
            Assert.NotNull(DependencyService.Get<IFeedback>());
            Assert.NotNull(DependencyService.Get<IMetricsManager>());
            Assert.NotNull(DependencyService.Get<IDeviceDateFormatService>(DependencyFetchTarget.GlobalInstance));
            Assert.IsType<PosSmartDevices.Droid.Services.PrintRichText>(DependencyService.Get<IPrintRichText>());
        }

        [Fact]
        public void AReceiptLineIsDrawnAsARealPng()
        {
            AppStart.Start();
            byte[] png = DependencyService.Get<IDrowText>().DrowTextAsImage("Total        12.50", true, (int)PrintItemAlignment.Left);
            // The first four bytes must be the PNG signature, and at least one decoded pixel must
            // be dark, so a blank image fails.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            using (var bitmap = SKBitmap.Decode(png))
                Assert.Contains(bitmap.Pixels, pixel => pixel.Red < 128);
        }

        [Fact]
        public void AReceiptRowIsDrawnWithBothItsColumns()
        {
            AppStart.Start();
            // A two-column row as PrinterController writes it: label and value, split by its separator.
            var row = new PrintItem { PrintType = PrintItemType.TextTwoColumns, ItemValueString = "Total" + "ZZ@99" + "12.50" };
            // The task is waited for synchronously, and its result is cast to the Android bitmap
            // type the head returns.
            var bitmap = (Android.Graphics.Bitmap)DependencyService.Get<IDrowText>().DrowTextAsBitmap(row).Result;
            // A column range counts as inked when any pixel in it has its low byte, the blue
            // channel of the ARGB value, below 128.
            Func<int, int, bool> inked = (from, to) => Enumerable.Range(from, to - from).Any(x => Enumerable.Range(0, bitmap.Height).Any(y => (bitmap.GetPixel(x, y) & 0xFF) < 128));
            // The value column begins at the middle of the paper.
            Assert.True(inked(0, bitmap.Width / 2));
            // For a bitmap 10 pixels wide, the label must ink columns 0 to 4 and the value must
            // ink columns 5 to 9.
            Assert.True(inked(bitmap.Width / 2, bitmap.Width));
        }

        [Fact]
        public void RichTextRowsReachTheAndroidPrintManagerAsPdfPages()
        {
            AppStart.Start();
            // A heading, a line under it, then more item rows than one page holds.
            var rows = new List<PrintItemRowModel> { new PrintItemRowModel { ItemType = PrintSectionItemType.Text, Column1Value = "Receipt", Column1FontWeight = "Bold", Column1Alignment = TextAlignmentUWP.Center } };
            rows.Add(new PrintItemRowModel { ItemType = PrintSectionItemType.LineBreak });
            rows.AddRange(Enumerable.Range(1, 60).Select(i => new PrintItemRowModel { ItemType = PrintSectionItemType.Text, Column1Value = "Item " + i, Column2Value = "1.50", Column2Alignment = TextAlignmentUWP.Right }));
            // Counted before printing so that only the job this print adds is read.
            int printed = Android.Print.PrintManager.Jobs.Count;

            DependencyService.Get<IPrintRichText>().Print(rows);

            // Latin-1 maps each byte to one character, so the binary parts of the PDF are read
            // without loss.
            string pdf = File.ReadAllText(Android.Print.PrintManager.Jobs.Skip(printed).Single(), System.Text.Encoding.Latin1);
            Assert.StartsWith("%PDF", pdf);
            // The \b keeps "/Type /Pages" out of the count; the 62 rows must come out as exactly
            // two pages.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(pdf, @"/Type /Page\b").Count);
            Assert.Contains("/Type /Font", pdf);
        }

        [Fact]
        public void RenderersAndTheTouchEffectAreExported()
        {
            AppStart.Start();
            var renderers = new Dictionary<Type, Type>
            {
                [typeof(ExtendedEntry)] = typeof(PosSmartDevices.Droid.CustomRenderer.ExtendedEntryRenderer),
                [typeof(MultiLineLabel)] = typeof(PosSmartDevices.Droid.CustomRenderer.MultiLineLabelRenderer),
                [typeof(PopupPageBase)] = typeof(PosSmartDevices.Droid.CustomRenderer.PopupPageBaseRenderer),
                [typeof(CircleView)] = typeof(PosSmartDevices.Droid.CustomRenderer.CircleViewRenderer),
                [typeof(PosSmartDevices.Controls.CustomControls.CustomButton)] = typeof(PosSmartDevices.Droid.CustomRenderer.CustomButtonRenderer),
                [typeof(PosSmartDevices.Controls.CustomControls.CustomRadioButton.CustomTwoTextRadioButton)] = typeof(PosSmartDevices.Droid.CustomRenderer.RadioButtonRenderer),
            };
            // Registrar must map each shared control type to exactly the head's renderer type.
            foreach (var renderer in renderers)
                Assert.Equal(renderer.Value, Registrar.Registered.GetHandlerType(renderer.Key));
            // Resolved by the name the head exports the effect under. An unresolved name gives a
            // different effect type and fails IsType.
            Assert.IsType<PosSmartDevices.Droid.Effects.TouchEffect>(Effect.Resolve("Effects.TouchEffect"));
        }

        [Fact]
        public void ATicketPrintsOnTheNetworkPrinter()
        {
            // The station's sales design, as the sync stores it: a header with a text row and the
            // ticket number as a barcode.
            Guid station = Guid.NewGuid(), sales = Guid.NewGuid(), design = Guid.NewGuid(), section = Guid.NewGuid();
            var items = new List<PrintSectionItem>
            {
                new PrintSectionItem { GUID = Guid.NewGuid(), ParentGUID = section, Type = PrintSectionItemType.Text, RowNumber = 0, Value = "Thank you" },
                new PrintSectionItem { GUID = Guid.NewGuid(), ParentGUID = section, Type = PrintSectionItemType.Barcode, RowNumber = 1, Key = PrintSectionItemKey.TicketNumberBarcode },
            };
            var printDesign = new PrintDesign { GUID = design, LanguageType = LanguageType.English, Sections = new List<PrintSection> { new PrintSection { GUID = section, ParentGUID = design, Type = PrintSectionType.Header, Number = 1, RowsCount = 2, Items = items } } };
            var designs = new List<RelatedPrintDesign> { new RelatedPrintDesign { GUID = Guid.NewGuid(), StationGUID = station, PrintDesignGUID = design, BillTypeGUID = sales, PrintDesigns = new List<PrintDesign> { printDesign } } };
            // The back office is where the ticket is marked printed.
            using (var backOffice = new StandIn("BackOffice"))
            using (var printer = new NetworkPrinter())
            {
                var repository = PrinterSettingsTests.Station(new PosCard { Guid = station, SaleBillTypeGUID = sales }, designs, backOffice.Port);
                // Two sales copies, which the checks below expect to arrive as one job.
                MainNetworkPrinter(repository, printer.Port, 2);

                var ticket = new TicketViewModel(null, null, repository.CurrentSalesBillType, TicketType.Sales) { Number = 17 };
                var manager = new PrintManager(ticket, repository);
                // The manager's error message becomes the assertion text when printing fails.
                Assert.True(manager.Print(true).Result, manager.ErrorMessage);

                // Single fails if the copies arrived as separate jobs, or if nothing arrived
                // within Jobs' wait.
                byte[] job = printer.Jobs().Single();
                // One job for both sales copies: the drawer kick, then in each copy one raster image
                // (ESC @, ESC * bands) for the text row and one for the barcode with its number
                // under it, then the cut.
                Assert.Equal(0, job.Places(0x1B, 0x70, 0x00, 0x19, 0xFA).Single());
                // Four ESC @ resets: two images per copy, times two copies.
                Assert.Equal(4, job.Places(0x1B, 0x40).Count());
                // The first ESC * band with mode 33 must come before the first " 17 ", the ticket
                // number printed under the barcode.
                Assert.True(job.Places(0x1B, 0x2A, 33).First() < job.Places(System.Text.Encoding.ASCII.GetBytes(" 17 ")).First());
                // Twice: once per copy.
                Assert.Equal(2, job.Places(System.Text.Encoding.ASCII.GetBytes(" 17 ")).Count());
                // The cut is the last three bytes and occurs once, after both copies.
                Assert.Equal(job.Length - 3, job.Places(0x1D, 0x56, 0x01).Single());
            }
        }

        [Fact]
        public void ADrawerTestWithThePrinterOffShowsTheAppsMessage()
        {
            var repository = PrinterSettingsTests.Station();
            int port;
            using (var printer = new NetworkPrinter())
                port = printer.Port;
            MainNetworkPrinter(repository, port, 1);

            // Counted beforehand so that only the dialog this call adds is checked.
            int shown = Acr.UserDialogs.UserDialogs.Shown.Count;
            new PrintManager(repository).OpenCashDrawer().Wait();
            // The message ends with the port, so it must be the one given to MainNetworkPrinter.
            Assert.Equal("Unable to connect to The Network Printer:127.0.0.1:" + port, Acr.UserDialogs.UserDialogs.Shown.Skip(shown).Single().Message);
        }
    }
}
