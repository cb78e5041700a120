using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Text;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.Printing;
using PosSmartDevices.PageModels.Printing;
using Plugin.BxlMpXamarinSDK;
using Plugin.DeviceInfo;
using PosSmartDevices.Models.PrintDesigns;
using System.Diagnostics.CodeAnalysis;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;


#if WINDOWS_UWP
using Windows.UI.Xaml;
using Windows.Storage;
using Windows.Data.Pdf;
using Windows.Storage.Pickers;
using Windows.Graphics.Printing;
using Windows.Graphics.Printing.OptionDetails;
using Windows.Data.Xml.Dom;
using PosSmartDevices.UWP;
#endif

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
 
        private async Task<bool> Print(List<PrintSectionItem> PrintItems, dynamic DataModel, bool AppendNewLine = false, bool UsePadding = false, bool LeftPadding = false, TextPaddPosition PaddingPosition = TextPaddPosition.AfterValue, int LabelPaddingLen = 0, int ValuePaddingLen = 0, bool PrintLineBreakForItems = true, bool IsMaterialSection = false, bool hasExchangeReturnNet = false)
        {
            if (PrintItems == null || PrintItems.Count == 0) throw new ArgumentNullException("PrintItems");
            if (DataModel == null) throw new ArgumentNullException("DataModel");

            bool Status = false, DoubleLine = false;
            string Seperator = string.Empty;
            int Count = 0, LastItemIndex = 0, ColumnSpanPadding = 0, ValueTotalPadding = 0, PrintedItemFullTextLength = 0, CurrentPrintedItemLength = 0;
            string Text = string.Empty, TextPrintFormat = "{0}", LabelValuePrintFormat = "{0}{1}{2}", ColumnSpanSeprator = string.Empty;
            string DataValue = null, LabelValue = null, LineType = null, TempImagePath = string.Empty, TextFormat = string.Empty;
            StringBuilder PrintedItemFullText = new StringBuilder();
            StringBuilder CurrentPrintedItemText = new StringBuilder();
            int LineBreakLength = DEFAULT_LINE_BREAK_LENGHT;

            string[] splitChar ={ "\r\n", "\r","\n" };
            string[] snSplitChar ={ "-" };

            try
            {
                Count = PrintItems.Count;
                LastItemIndex = Count - 1;

                for (int index = 0; index < Count; index++)
                {
                    Text = string.Empty;
                    var PrintItem = PrintItems[index];
                    if (PrintItem != null)
                    {
                        PrintItemAlignment ImageAlignemnt;
                        switch (PrintItem.Type)
                        {
                            case PrintSectionItemType.Bool:
                            case PrintSectionItemType.TotalItem:
                            case PrintSectionItemType.BoolCenter:
                                CurrentPrintedItemText.Clear();
                                string Temp = string.Empty + (string.IsNullOrEmpty(PrintItem.Value) ? string.Empty : " ") + Convert.ToString(PrintItemMapping.GetValue(PrintItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                                if (Temp == " " && !printNullValue )
                                {
                                    break;
                                }

                             

                                if (UsePadding)
                                {
                                    switch(PaddingPosition)
                                    {
                                        case TextPaddPosition.AfterLabel:
                                            TextFormat = LeftPadding ? "{0," + LabelPaddingLen.ToString() + "}" : "{0,-" + LabelPaddingLen.ToString() + "}";
                                            LabelValue = !string.IsNullOrEmpty(PrintItem.Value) ? string.Format(TextFormat, PrintItem.Value) : PrintItem.Value;
                                            DataValue = Temp;
                                            break;

                                        case TextPaddPosition.AfterLabelAndValue:
                                            TextFormat = LeftPadding ? "{0," + LabelPaddingLen.ToString() + "}" : "{0,-" + LabelPaddingLen.ToString() + "}";
                                            LabelValue = !string.IsNullOrEmpty(PrintItem.Value) ? string.Format(TextFormat, PrintItem.Value) : PrintItem.Value;

                                            if (PrintItem.ColumnSpan.HasValue && PrintItem.ColumnSpan.Value > 1)
                                                ColumnSpanPadding = Math.Max(0, (((PrintItem.ColumnSpan.Value) - 1) * (LabelPaddingLen + ValuePaddingLen)) - (LabelValue.Length > LabelPaddingLen ? (LabelValue.Length - LabelPaddingLen) : 0));
                                            else
                                                ColumnSpanPadding = 0;

                                            ValueTotalPadding = ColumnSpanPadding + ValuePaddingLen;

                                            if (!string.IsNullOrEmpty(LabelValue))
                                                TextFormat = LeftPadding ? "{0," + ValueTotalPadding.ToString() + "}" : "{0,-" + ValueTotalPadding.ToString() + "}";
                                            else
                                                TextFormat = LeftPadding ? "{0," + (LabelPaddingLen + ValueTotalPadding).ToString() + "}" : "{0,-" + (LabelPaddingLen + ValueTotalPadding).ToString() + "}";

                                            DataValue = !string.IsNullOrEmpty(Temp) ? string.Format(TextFormat, Temp) : Temp;
                                            break;

                                        case TextPaddPosition.AfterValue:
                                            LabelValue = !string.IsNullOrEmpty(PrintItem.Value) ? PrintItem.Value : string.Empty;

                                            if (PrintItem.ColumnSpan.HasValue && PrintItem.ColumnSpan.Value > 1)
                                            {
                                                ColumnSpanPadding = (((PrintItem.ColumnSpan.Value) - 1) * (LabelPaddingLen + ValuePaddingLen)) - (LabelValue.Length > LabelPaddingLen ? (LabelValue.Length - LabelPaddingLen) : 0);
                                                if (ColumnSpanPadding < 0) ColumnSpanPadding = 0;
                                            }
                                            else
                                                ColumnSpanPadding = 0;
                                             
                                            ValueTotalPadding = ColumnSpanPadding + ValuePaddingLen;

                                            if (!string.IsNullOrEmpty(LabelValue) && LabelValue.Length < LabelPaddingLen)
                                                ValueTotalPadding += (LabelPaddingLen - LabelValue.Length);

                                            TextFormat = LeftPadding ? "{0," + ValueTotalPadding.ToString() + "}" : "{0,-" + ValueTotalPadding.ToString() + "}";
                                            DataValue = !string.IsNullOrEmpty(Temp) ? string.Format(TextFormat, Temp) : Temp;
                                            break;
                                    }

                                    Text = string.Format(LabelValuePrintFormat, LabelValue, DataValue, index == LastItemIndex & AppendNewLine ? string.Empty : Seperator);
                                }
                                else
                                {
                                    LabelValue = PrintItem.Value;
                                    DataValue = Temp;
                                    Text = string.Format(LabelValuePrintFormat, LabelValue, DataValue, index == LastItemIndex & AppendNewLine ? string.Empty : Seperator);
                                }

                                CurrentPrintedItemText.Append(LabelValue);
                                CurrentPrintedItemText.Append(index == LastItemIndex ? DataValue.TrimEnd() : DataValue);

                                if(index > 0)
                                {
                                    CurrentPrintedItemLength = CurrentPrintedItemText.Length;
                                    PrintedItemFullTextLength = PrintedItemFullText.Length;

                                    if (CurrentPrintedItemLength > LabelPaddingLen + ValuePaddingLen && (PrintedItemFullTextLength + CurrentPrintedItemLength) > 48)
                                    {
                                        {
                                            if (!string.IsNullOrEmpty(LabelValue))
                                                LabelValue = Environment.NewLine + LabelValue;
                                            else
                                                DataValue = Environment.NewLine + DataValue;
                                        }
                                    }
                                }

                                PrintedItemFullText.Append(LabelValue);
                                PrintedItemFullText.Append(DataValue);
                                PrintedItemFullText.Append(index == LastItemIndex & AppendNewLine ? string.Empty : Seperator);

                                if (index == LastItemIndex && (printNullValue || (!printNullValue && !IsEmpty(Temp, false))))
                                {
                                    if (PrintItem.Key == PrintSectionItemKey.ItemSerialNumbers && !string.IsNullOrEmpty(DataValue) && !string.IsNullOrWhiteSpace(DataValue))
                                    {
                                        var snList = (LabelValue + DataValue).SplitOn(48);

                                        foreach (var str in snList)
                                        {
                                            if (!string.IsNullOrEmpty(str) && !string.IsNullOrWhiteSpace(str))
                                            {
                                                if (IsBixolonPrinterEnabled())
                                                {
                                                    var TempImageBmp = await ConvertArabicTextToBitmap(str, PrintItem.ItemStyle?.Bold ?? false, PrintItem.ItemStyle != null ? (int)PrintItem.ItemStyle.Alignment : (int)PrintItemAlignment.Center);

                                                    if (TempImageBmp != null)
                                                    {
                                                        ImageAlignemnt = (PrintItemAlignment)(PrintItem.ItemStyle != null ? (int)PrintItem.ItemStyle.Alignment : (int)PrintItemAlignment.Center);
                                                        Status = await BixolonPrinterDevice.PrintImage(TempImageBmp, (int)ImageAlignemnt, -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                                                    }
                                                }
                                                else
                                                {
                                                    var imageByteArray = await ConvertTextImageByteArray(str, PrintItem.ItemStyle?.Bold ?? false, PrintItem.ItemStyle != null ? (int)PrintItem.ItemStyle.Alignment : (int)PrintItemAlignment.Center);
                                                    PrintItemList.Add(new PrintItem(PrintSectionItemType.ImageStream, imageByteArray));
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        var TextList = PrintedItemFullText.ToString().Split(splitChar, StringSplitOptions.RemoveEmptyEntries);
                                        if (TextList != null)
                                        {
                                            foreach (var Str in TextList)
                                            {
                                                if (!string.IsNullOrEmpty(Str) && !string.IsNullOrWhiteSpace(Str))
                                                {
                                                    if (IsBixolonPrinterEnabled())
                                                    {
                                                        var TempImageBmp = await ConvertArabicTextToBitmap(Str, PrintItem.ItemStyle?.Bold ?? false, PrintItem.ItemStyle != null ? (int)PrintItem.ItemStyle.Alignment : (int)PrintItemAlignment.Center);
                                                        if (TempImageBmp != null)
                                                        {
                                                            ImageAlignemnt = (PrintItemAlignment)(PrintItem.ItemStyle != null ? (int)PrintItem.ItemStyle.Alignment : (int)PrintItemAlignment.Center);
                                                            Status = await BixolonPrinterDevice.PrintImage(TempImageBmp, (int)ImageAlignemnt, -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        var imageByteArray = await ConvertTextImageByteArray(Str, PrintItem.ItemStyle?.Bold ?? false, PrintItem.ItemStyle != null ? (int)PrintItem.ItemStyle.Alignment : (int)PrintItemAlignment.Center);
                                                        PrintItemList.Add(new PrintItem(PrintSectionItemType.ImageStream, imageByteArray));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                break;
                            case PrintSectionItemType.Image:
                            case PrintSectionItemType.InternalImage:
                                ImageAlignemnt = (PrintItemAlignment)(PrintItem.ItemStyle != null ? (int)PrintItem.ItemStyle.Alignment : (int)PrintItemAlignment.Left);

                                if (PrintItem.Key == PrintSectionItemKey.PosCardLocationImage)
                                {
                                    Text = Convert.ToString(PrintItemMapping.GetValue(PrintItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                }
                                else
                                    Text = PrintItem.BackgroundImage;

                                if (!string.IsNullOrEmpty(Text) || !string.IsNullOrWhiteSpace(Text))
                                {
                                    if (IsBixolonPrinterEnabled())
                                        Status = await BixolonPrinterDevice.PrintImage(Text, (int)PrintItemAlignment.Left, -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                                    else
                                        PrintItemList.Add(new PrintItem(PrintSectionItemType.Image, Text));
                                }

                                break;
                            case PrintSectionItemType.Text:
                            case PrintSectionItemType.MultiLineText:

                                if (UsePadding && index != LastItemIndex)
                                {
                                    TextFormat = LeftPadding ? "{0," + LabelPaddingLen.ToString() + "}" : "{0,-" + LabelPaddingLen.ToString() + "}";
                                    LabelValue = !string.IsNullOrEmpty(PrintItem.Value) ? string.Format(TextFormat, PrintItem.Value) : PrintItem.Value;

                                    Text = string.Format(TextPrintFormat, LabelValue, Seperator);
                                }
                                else
                                    Text = string.Format(TextPrintFormat, PrintItem.Value, index == LastItemIndex & AppendNewLine ? string.Empty : Seperator);

                                if (index == LastItemIndex && (printNullValue || (!printNullValue && !IsEmpty(Text, false))))
                                {
                                    var TextList = Text.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);

                                    if (TextList != null)
                                    {
                                        foreach (var currentstr in TextList)
                                        {
                                            if (!string.IsNullOrEmpty(currentstr) && !string.IsNullOrWhiteSpace(currentstr))
                                            {
                                                if (IsBixolonPrinterEnabled())
                                                {
                                                    var TempImageBmp = await ConvertArabicTextToBitmap(currentstr, PrintItem.ItemStyle?.Bold ?? false, PrintItem.ItemStyle != null ? (int)PrintItem.ItemStyle.Alignment : (int)PrintItemAlignment.Center);

                                                    if (TempImageBmp != null)
                                                    {
                                                        ImageAlignemnt = (PrintItemAlignment)(PrintItem.ItemStyle != null ? (int)PrintItem.ItemStyle.Alignment : (int)PrintItemAlignment.Center);
                                                        Status = await BixolonPrinterDevice.PrintImage(TempImageBmp, (int)ImageAlignemnt, -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                                                    }
                                                }
                                                else
                                                {
                                                    var imageByteArray = await ConvertTextImageByteArray(currentstr, PrintItem.ItemStyle?.Bold ?? false, PrintItem.ItemStyle != null ? (int)PrintItem.ItemStyle.Alignment : (int)PrintItemAlignment.Center);
                                                    PrintItemList.Add(new PrintItem(PrintSectionItemType.ImageStream, imageByteArray));
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            case PrintSectionItemType.Barcode:

                                ImageAlignemnt = (PrintItemAlignment)(PrintItem.ItemStyle != null ? (int)PrintItem.ItemStyle.Alignment : (int)PrintItemAlignment.Left);
                                Text = Convert.ToString(PrintItemMapping.GetValue(PrintItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                                if (!string.IsNullOrEmpty(Text) || !string.IsNullOrWhiteSpace(Text))
                                {
                                    if (IsBixolonPrinterEnabled())
                                        Status = await BixolonPrinterDevice.PrintBarcode(Text, 2, DEFAULT_BARCODE_HEIGHT, (int)ImageAlignemnt, 110, 2);
                                    else
                                        PrintItemList.Add(new PrintItem(PrintSectionItemType.Barcode, Text));
                                }
                                break;
                            case PrintSectionItemType.LineBreak:
                            case PrintSectionItemType.LineBreakForItems:
                                if (!((PrintItem.Type == PrintSectionItemType.LineBreak && !IsMaterialSection) || (PrintItem.Type == PrintSectionItemType.LineBreak && IsMaterialSection && !PrintLineBreakForItems) || PrintItem.Type == PrintSectionItemType.LineBreakForItems && PrintLineBreakForItems))
                                    break;
                                

                                var Style = PrintItem.ItemStyle;
                                var LineStyle = new PrintStyle(PrintItemAlignment.Center, false);
                                LineBreakLength = DEFAULT_LINE_BREAK_LENGHT;

                                if (Style != null)
                                {
                                    DoubleLine = Style.LineDoubled;
                                    switch (Style.LineType)
                                    {
                                        case LinePattern.Dash:
                                            LineType = DoubleLine ? LINE_BREAK_DASH_DOUBLE : LINE_BREAK_DASH;
                                            break;
                                        case LinePattern.Solid:
                                            LineType = LINE_BREAK_SOLID;
                                            break;
                                        case LinePattern.Dot:
                                            //Dot character goes to next line when printing through pdf hence we have to reduce length of line break with dot character
                                            if (PrintUsingPrintManager || SocketPrintingEnabled) LineBreakLength = DEFAULT_LINE_BREAK_LENGHT_PDF_DOT;
                                            if (DoubleLine)
                                                LineType = LINE_BREAK_DOT_DOUBLE;
                                            else
                                                LineType = LINE_BREAK_DOT;
                                            break;
                                        case LinePattern.DashDot:
                                            //To maintain the space between dash and dot, we have to reduce length of line break with dash dot character
                                            LineBreakLength = LineBreakLength / 2;
                                            if (DoubleLine)
                                                LineType = LINE_BREAK_DASHDOT_DOUBLE;
                                            else
                                                LineType = LINE_BREAK_DASHDOT;
                                            break;
                                        case LinePattern.Wide:
                                            LineType = LINE_BREAK_SOLID;
                                            LineStyle.Bold = true;
                                            break;
                                    }
                                }
                                else
                                    LineType = LINE_BREAK_SOLID;

                                Text = GenerateLineBreak(LineType, LineBreakLength);

                                if (IsBixolonPrinterEnabled())
                                {
                                    if (Device.RuntimePlatform == "UWP")
                                    {
                                        var LineBreakImageAlignemnt = PrintItemAlignment.Center;
                                        var TempImageBmp = await ConvertLineToBitmap(Text, true, PrintItem.ItemStyle != null ? (int)PrintItem.ItemStyle.Alignment : (int)PrintItemAlignment.Center);
                                        if (TempImageBmp != null)
                                        {
                                            Status = await BixolonPrinterDevice.PrintImage(TempImageBmp, (int)LineBreakImageAlignemnt, -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                                        }
                                    }
                                    else
                                        Status = await BixolonPrinterDevice.PrintText(string.Format(TextPrintFormat, Text), LineStyle);
                                }
                                else
                                {
                                    if (Device.RuntimePlatform == "UWP")
                                    {
                                        var imageByteArray = await ConvertLineImageByteArray(Text, true, PrintItem.ItemStyle != null ? (int)PrintItem.ItemStyle.Alignment : (int)PrintItemAlignment.Center);
                                        PrintItemList.Add(new PrintItem(PrintSectionItemType.ImageStream, imageByteArray));
                                    }
                                    else
                                        PrintItemList.Add(new PrintItem(PrintSectionItemType.LineBreak, Text));
                                }

                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                Status = false;
            }

            return Status;
        }
    }
}
