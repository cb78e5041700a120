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
using PosSmartDevices.Models.PrintDesigns;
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
    /// The receipt printer stand-in (stubs/NetworkPrinter) as a process on 127.0.0.1 and a free
    /// port, keeping each job in a folder of its own; stopped on Dispose.
    /// </summary>
    public sealed class NetworkPrinter : IDisposable
    {
        private readonly Process _process;
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "pos-tests", "printed-" + Guid.NewGuid().ToString("N"));
        public int Port { get; }

        public NetworkPrinter()
        {
            // The stand-in is built beside the tests, in the same configuration.
            string bin = AppContext.BaseDirectory, root = bin;
            while (!File.Exists(Path.Combine(root, "PosSmartDevices.sln")))
                root = Path.GetDirectoryName(root);
            string configuration = new DirectoryInfo(bin).Parent.Name;
            string dll = Path.Combine(root, "stubs", "NetworkPrinter", "bin", configuration, "net10.0", "NetworkPrinter.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { dll, "--port", "0", "--folder", Folder }, RedirectStandardOutput = true });
            Port = int.Parse(_process.StandardOutput.ReadLine().Split(':').Last());
        }

        /// <summary>
        /// The bytes of each job printed so far, waiting until there are as many as expected.
        /// </summary>
        public List<byte[]> Jobs(int count = 1)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            string[] files;
            while ((files = Directory.Exists(Folder) ? Directory.GetFiles(Folder, "job-*.bin") : new string[0]).Length < count && DateTime.UtcNow < until)
                System.Threading.Thread.Sleep(20);
            return files.OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(4))).Select(File.ReadAllBytes).ToList();
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }

    public static class Bytes
    {
        public static int IndexOf(this byte[] data, params byte[] part)
        {
            for (int i = 0; i + part.Length <= data.Length; i++)
                if (data.Skip(i).Take(part.Length).SequenceEqual(part))
                    return i;
            return -1;
        }
    }

    public class AndroidHeadTests
    {
        [Fact]
        public void TheHeadsServicesResolveFromSharedCode()
        {
            AppStart.Wipe();
            AppStart.Start();
            Assert.IsType<PosSmartDevices.Droid.Services.PrintNetwork>(DependencyService.Get<IPrintNewworkService>());
            Assert.IsType<PosSmartDevices.Droid.PrintPMService>(DependencyService.Get<IPrintPMService>());
            Assert.IsType<PosSmartDevices.Droid.Services.DrowText>(DependencyService.Get<IDrowText>());
            Assert.IsType<PosSmartDevices.Droid.Services.Locale_Android>(DependencyService.Get<ILocale>());
            Assert.True(DependencyService.Get<IMemoryService>().GetInfo().MaxMemory > 0);
            Assert.NotNull(DependencyService.Get<ISqLite>().GetConnection());
            Assert.False(string.IsNullOrEmpty(DependencyService.Get<IDevice>().GetIdentifier()));
            Assert.NotNull(DependencyService.Get<IAdvancedTimer>(DependencyFetchTarget.NewInstance));
            Assert.NotNull(DependencyService.Get<ICloseApplication>());
            Assert.NotNull(DependencyService.Get<IFeedback>());
            Assert.NotNull(DependencyService.Get<IMetricsManager>());
            Assert.NotNull(DependencyService.Get<IDeviceDateFormatService>(DependencyFetchTarget.GlobalInstance));
        }

        [Fact]
        public void AReceiptLineIsDrawnAsARealPng()
        {
            AppStart.Start();
            byte[] png = DependencyService.Get<IDrowText>().DrowTextAsImage("Total        12.50", true, (int)PrintItemAlignment.Left);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            using (var bitmap = SKBitmap.Decode(png))
                Assert.Contains(bitmap.Pixels, pixel => pixel.Red < 128);
        }

        [Fact]
        public void RenderersAndTheTouchEffectAreExported()
        {
            AppStart.Start();
            Assert.Equal(typeof(PosSmartDevices.Droid.CustomRenderer.ExtendedEntryRenderer), Registrar.Registered.GetHandlerType(typeof(ExtendedEntry)));
            Assert.Equal(typeof(PosSmartDevices.Droid.CustomRenderer.MultiLineLabelRenderer), Registrar.Registered.GetHandlerType(typeof(MultiLineLabel)));
            Assert.Equal(typeof(PosSmartDevices.Droid.CustomRenderer.PopupPageBaseRenderer), Registrar.Registered.GetHandlerType(typeof(PopupPageBase)));
            Assert.IsType<PosSmartDevices.Droid.Effects.TouchEffect>(Effect.Resolve("Effects.TouchEffect"));
        }
    }
}
