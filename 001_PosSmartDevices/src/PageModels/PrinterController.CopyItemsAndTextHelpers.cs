/*
 * Builds small pieces of receipt content and manages print-time resources for the printer
 * controller. Arabic text can be rendered to a PNG through a platform IDrowText service and saved
 * under TargetModelFolder; DeleteFile later removes such files from the same folder. Four factory
 * methods each return a new one-item list holding a centred text PrintSectionItem, localized
 * through RTLLanguage or taken from the layout. SplitToLine hard-wraps text into fixed-width
 * chunks, choosing the width from text direction, print density and column type, with Split doing
 * the cutting. ClearPrintItemList and Dispose reset shared state: the print item lists, the port
 * and BixolonPrinterDevice.
 */
using FFImageLoading.Transformations;
using PCLStorage;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.PageModels.Printing;
using PosSmartDevices.Printing;
using PosSmartDevices.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
        /// <summary>
        /// Renders Text to image bytes through the IDrowText service and saves them as a PNG in
        /// TargetModelFolder, returning the saved path. It returns null when the platform is
        /// neither iOS nor Android, when the service returns null bytes, or when no folder can be
        /// obtained.
        /// </summary>
        async Task<string> ConvertArabicTextToImage(string Text, bool Bold, int TextAlign)
        {
            var FileMgr = new ImageManager();
            byte[] imageByteData = null;
            string ImagePath = null;
            // The name uses local time to the millisecond with a 12-hour hour field and no AM/PM
            // marker, plus a .png extension.
            var ImageName = DateTime.Now.ToString("yyyyMMddhhmmssfff") + ".png";

            // Both cases resolve the same IDrowText service. On any other platform imageByteData
            // stays null, so nothing is written and null is returned.
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    var oClass = DependencyService.Get<IDrowText>();
                    imageByteData = oClass.DrowTextAsImage(Text, Bold, TextAlign);
                    break;
                case "Android":
                    var oClass2 = DependencyService.Get<IDrowText>();
                    imageByteData = oClass2.DrowTextAsImage(Text, Bold, TextAlign);
                    break;
            }

            if (imageByteData != null)
            {
                // GetFolder is tried first. If it yields null, NavigateToFolder is tried, and the
                // save happens only when one of them returns a folder.
                var folder = await ImageManager.GetFolder(TargetModelFolder);
                if (folder == null)
                    folder = await ImageManager.NavigateToFolder(TargetModelFolder);
                if (folder != null)
                    ImagePath = await ImageManager.SaveImage(imageByteData, folder, ImageName);

            }
            return ImagePath;
        }

        /// <summary>
        /// Returns a fresh list with one bold, centred text item. Its label is the Arabic
        /// duplicate-copy constant when RTLLanguage is set, otherwise the English one.
        /// </summary>
        private List<PrintSectionItem> CreateDuplicateCopyItem()
        {
            List<PrintSectionItem> bodyItemList = new List<PrintSectionItem>();

            var item = new PrintSectionItem();
            item.Type = PrintSectionItemType.Text;
            item.Value = RTLLanguage ? PRINT_DUPLICATE_COPY_AR : PRINT_DUPLICATE_COPY_EN;
            item.ItemStyle = new PrintStyle()
            {
                Alignment = PrintItemAlignment.Center,
                Bold = true
            };
            bodyItemList.Add(item);

            return bodyItemList;
        }

        /// <summary>
        /// Uses the layout's CopyHeader text as is, so _PrintLayout must be set before this is
        /// called. No RTL choice is made here, unlike the other item builders.
        /// </summary>
        private List<PrintSectionItem> CreateAdditionalCopyItem()
        {
            List<PrintSectionItem> copyHeader = new List<PrintSectionItem>();

            var item = new PrintSectionItem();
            item.Type = PrintSectionItemType.Text;
            item.Value = _PrintLayout.CopyHeader;
            item.ItemStyle = new PrintStyle()
            {
                Alignment = PrintItemAlignment.Center,
                Bold = true
            };
            copyHeader.Add(item);
            return copyHeader;
        }
        /// <summary>
        /// pageNo is passed as format argument {0} and pageTotal as {1} into the Arabic or English
        /// page-number template. The template must not reference indexes beyond these two, or
        /// string.Format throws.
        /// </summary>
        private List<PrintSectionItem> CreatePageNoFooterItem(int pageNo, int pageTotal)
        {
            List<PrintSectionItem> PageNoFooterItem = new List<PrintSectionItem>();

            var item = new PrintSectionItem();
            item.Type = PrintSectionItemType.Text;
            item.Value = string.Format(RTLLanguage ? PRINT_PAGENO_AR : PRINT_PAGENO_EN, pageNo, pageTotal);
            item.ItemStyle = new PrintStyle()
            {
                Alignment = PrintItemAlignment.Center,
                Bold = true
            };
            PageNoFooterItem.Add(item);
            return PageNoFooterItem;
        }
        /// <summary>
        /// ticketType 0 selects the sale template and any other value, including negatives, selects
        /// the sale-return template. relatedToTicketNo is format argument {0}, and unlike the other
        /// builders the item is not bold.
        /// </summary>
        private List<PrintSectionItem> CreateExchangeForItem(int ticketType, string relatedToTicketNo)
        {
            List<PrintSectionItem> ExchangeForItem = new List<PrintSectionItem>();

            var item = new PrintSectionItem();
            item.Type = PrintSectionItemType.Text;

            if (ticketType == 0) //-- Sales Invoice
                item.Value = string.Format(RTLLanguage ? PRINT_EXCHANGE_FOR_SALE_AR : PRINT_EXCHANGE_FOR_SALE_EN, relatedToTicketNo);
            else                 //-- Sales Return Invoice
                item.Value = string.Format(RTLLanguage ? PRINT_EXCHANGE_FOR_SALERETURN_AR : PRINT_EXCHANGE_FOR_SALERETURN_EN, relatedToTicketNo);

            item.ItemStyle = new PrintStyle()
            {
                Alignment = PrintItemAlignment.Center,
                Bold = false
            };
            ExchangeForItem.Add(item);
            return ExchangeForItem;
        }

        /// <summary>
        /// Guarantees PrintItemList exists afterwards, even if it was null, and empties it. Before
        /// clearing, it drops each item's payload so PrintItem objects still referenced elsewhere
        /// no longer hold the byte array or string.
        /// </summary>
        public void ClearPrintItemList()
        {
            if (PrintItemList == null)
                PrintItemList = new List<PosSmartDevices.PageModels.Printing.PrintItem>();

            if (PrintItemList != null && PrintItemList.Count > 0)
            {
                for (int intI = 0; intI < PrintItemList.Count; intI++)
                {
                    PrintItem PrintItemData = PrintItemList[intI];
                    // ImageStream items keep their data in ItemValueByteArray and every other type
                    // in ItemValueString, so only the field matching the type is nulled.
                    if (PrintItemData.ItemType == PrintSectionItemType.ImageStream)
                        PrintItemData.ItemValueByteArray = null;
                    else
                        PrintItemData.ItemValueString = null;

                }
            }
            PrintItemList.Clear();

            // PrintItemRows is emptied only if it already exists. Unlike PrintItemList, it is not
            // created when null.
            if (PrintItemRows != null)
                PrintItemRows.Clear();
        }

        /// <summary>
        /// Unlike ConvertArabicTextToImage, this only looks the folder up with GetFolder and has no
        /// NavigateToFolder fallback. A missing folder gives false; otherwise
        /// ImageManager.DeleteFile's result is returned.
        /// </summary>
        public async Task<bool> DeleteFile(string FileName)
        {
            bool Status = false;
            ImageManager FileMgr = new ImageManager();
            var folder = await ImageManager.GetFolder(TargetModelFolder);
            if (folder != null)
                Status = await ImageManager.DeleteFile(FileName, folder);

            return Status;
        }

        /// <summary>
        /// Cuts str into consecutive chunks of maxChunkSize characters, and only the last chunk may
        /// be shorter. For example, "abcdefghij" with 4 gives "abcd", "efgh", "ij". An empty string
        /// gives an empty list, and null str throws on Length.
        /// </summary>
        List<string> Split(string str, int maxChunkSize)
        {
            List<string> strList = new List<string>();
            // maxChunkSize must be positive. With zero, i never advances and the loop does not
            // end, and a negative size makes Substring throw.
            for (int i = 0; i < str.Length; i += maxChunkSize)
            {
                // Math.Min trims the final chunk to the characters that remain, so Substring never
                // reads past the end.
                strList.Add(str.Substring(i, Math.Min(maxChunkSize, str.Length - i)));
            }
            return strList;
        }

        /// <summary>
        /// Hard-wraps str by inserting "\n" every N characters, counting characters rather than
        /// words, so words can be broken mid-way. N depends on isRTL, on whether dp equals DP96,
        /// and on columnType. Text no longer than N, and any column type not listed, is returned
        /// unchanged. For example, English at DP96 in FourEqualColumn uses N=10, so a 23-character
        /// string becomes chunks of 10, 10 and 3 joined by two newlines.
        /// </summary>
        string SplitToLine(string str, PrintColumnType columnType, float dp, bool isRTL)
        {
            // Null, empty and whitespace-only input is returned as given, so callers may get null
            // back.
            if (string.IsNullOrEmpty(str) || string.IsNullOrWhiteSpace(str))
                return str;

            string updatedString = str;
            try
            {
                // The Arabic and English branches have separate width tables, because the same
                // column holds a different number of characters per script.
                if (isRTL)
                {
                    // dp is compared exactly against DP96. Every other value, not only an 80 dp
                    // setting, falls to the else branch and its DP80 widths.
                    if (dp == DP96)
                    {
                        switch (columnType)
                        {
                            case PrintColumnType.SingleColumn:
                                if (updatedString.Length > DP96_AR_SIGNLE_COLUMN)
                                {
                                    List<string> retunStringList = Split(str, DP96_AR_SIGNLE_COLUMN);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.TwoEqualColumn:
                                if (updatedString.Length > DP96_AR_TWO_EQUAL_COLUMN)
                                {
                                    List<string> retunStringList = Split(str, DP96_AR_TWO_EQUAL_COLUMN);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.FourEqualColumn:
                                if (updatedString.Length > DP96_AR_FOUR_EQUAL_COLUMN)
                                {
                                    List<string> retunStringList = Split(str, DP96_AR_FOUR_EQUAL_COLUMN);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.TotalLineColumn1:
                                if (updatedString.Length > DP96_AR_TOTALLINE_COLUMN1)
                                {
                                    List<string> retunStringList = Split(str, DP96_AR_TOTALLINE_COLUMN1);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.TotalLineColumn2:
                                // TotalLineColumn2 and LineItemFourColumnEqualColumn wrap at 8
                                // characters in all four language and density branches.
                                if (updatedString.Length > 8)
                                {
                                    List<string> retunStringList = Split(str, 8);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            // LineItemFourColumnColumn1 wraps at 22 characters at DP96 and at 28
                            // otherwise, for both Arabic and English.
                            case PrintColumnType.LineItemFourColumnColumn1:
                                if (updatedString.Length > 22)
                                {
                                    List<string> retunStringList = Split(str, 22);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.LineItemFourColumnEqualColumn:
                                if (updatedString.Length > 8)
                                {
                                    List<string> retunStringList = Split(str, 8);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Reached for any dp that is not DP96. Apart from the named DP80
                        // constants, TwoEqualColumn here is a literal 30 for Arabic.
                        switch (columnType)
                        {
                            case PrintColumnType.SingleColumn:
                                if (updatedString.Length > DP80_AR_SIGNLE_COLUMN)
                                {
                                    List<string> retunStringList = Split(str, DP80_AR_SIGNLE_COLUMN);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.TwoEqualColumn:
                                if (updatedString.Length > 30)
                                {
                                    List<string> retunStringList = Split(str, 30);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.FourEqualColumn:
                                if (updatedString.Length > DP80_AR_FOUR_EQUAL_COLUMN)
                                {
                                    List<string> retunStringList = Split(str, DP80_AR_FOUR_EQUAL_COLUMN);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.TotalLineColumn1:
                                if (updatedString.Length > DP80_AR_TOTALLINE_COLUMN1)
                                {
                                    List<string> retunStringList = Split(str, DP80_AR_TOTALLINE_COLUMN1);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.TotalLineColumn2:
                                if (updatedString.Length > 8)
                                {
                                    List<string> retunStringList = Split(str, 8);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.LineItemFourColumnColumn1:
                                if (updatedString.Length > 28)
                                {
                                    List<string> retunStringList = Split(str, 28);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.LineItemFourColumnEqualColumn:
                                if (updatedString.Length > 8)
                                {
                                    List<string> retunStringList = Split(str, 8);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // Left-to-right text. The English FourEqualColumn width is 10 at both
                    // densities, while the single-column width is a literal 48 at DP96.
                    if (dp == DP96)
                    {
                        switch (columnType)
                        {
                            case PrintColumnType.SingleColumn:
                                if (updatedString.Length > (48))
                                {
                                    List<string> retunStringList = Split(str, 48);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.TwoEqualColumn:
                                if (updatedString.Length > DP96_EN_TWO_EQUAL_COLUMN)
                                {
                                    List<string> retunStringList = Split(str, DP96_EN_TWO_EQUAL_COLUMN);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.FourEqualColumn:
                                if (updatedString.Length > 10)
                                {
                                    List<string> retunStringList = Split(str, 10);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.TotalLineColumn1:
                                if (updatedString.Length > DP96_EN_TOTALLINE_COLUMN1)
                                {
                                    List<string> retunStringList = Split(str, DP96_EN_TOTALLINE_COLUMN1);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.TotalLineColumn2:
                                if (updatedString.Length > 8)
                                {
                                    List<string> retunStringList = Split(str, 8);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.LineItemFourColumnColumn1:
                                if (updatedString.Length > 22)
                                {
                                    List<string> retunStringList = Split(str, 22);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.LineItemFourColumnEqualColumn:
                                if (updatedString.Length > 8)
                                {
                                    List<string> retunStringList = Split(str, 8);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                        }
                    }
                    else
                    {
                        switch (columnType)
                        {
                            case PrintColumnType.SingleColumn:
                                if (updatedString.Length > DP80_EN_SIGNLE_COLUMN)
                                {
                                    List<string> retunStringList = Split(str, DP80_EN_SIGNLE_COLUMN);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;

                            // English TwoEqualColumn at non-DP96 density wraps at 28, and the DP96
                            // case uses the DP96_EN_TWO_EQUAL_COLUMN constant instead.
                            case PrintColumnType.TwoEqualColumn:
                                if (updatedString.Length > 28)
                                {
                                    List<string> retunStringList = Split(str, 28);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.FourEqualColumn:
                                if (updatedString.Length > 10)
                                {
                                    List<string> retunStringList = Split(str, 10);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.TotalLineColumn1:
                                if (updatedString.Length > DP80_EN_TOTALLINE_COLUMN1)
                                {
                                    List<string> retunStringList = Split(str, DP80_EN_TOTALLINE_COLUMN1);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.TotalLineColumn2:
                                if (updatedString.Length > 8)
                                {
                                    List<string> retunStringList = Split(str, 8);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.LineItemFourColumnColumn1:
                                if (updatedString.Length > 28)
                                {
                                    List<string> retunStringList = Split(str, 28);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                            case PrintColumnType.LineItemFourColumnEqualColumn:
                                if (updatedString.Length > 8)
                                {
                                    List<string> retunStringList = Split(str, 8);
                                    if (retunStringList != null && retunStringList.Count > 0)
                                        updatedString = String.Join("\n", retunStringList);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // updatedString is assigned only after a successful Join, so if anything in the try
            // throws, the exception is discarded and the original input is returned.
            return updatedString;
        }


        /// <summary>
        /// Returns true for text that parses as a decimal equal to zero, such as "0" or "0.00", and
        /// for a value equal to one when isOneEmpty is set, such as "1.0". Text that fails to parse
        /// counts as empty only when it is null, empty or whitespace. So "5" and "abc" both give
        /// false, and null gives true.
        /// </summary>
        private bool IsEmpty(string value, bool isOneEmpty = false)
        {
            bool check = false;
            // Parsing uses the current culture's number format, so whether a string like "0,00"
            // counts as numeric depends on the device locale.
            bool isNum = decimal.TryParse(value, out decimal val);

            // Any other number, including negatives and fractions, leaves check false. This is
            // because the else-if below runs only for non-numeric input.
            if (isNum && (val == decimal.Zero || (val == decimal.One && isOneEmpty)))
            {
                check = true;
            }
            else if (!isNum)
            {
                check = string.IsNullOrEmpty(value);
                if (!check)
                    check = string.IsNullOrWhiteSpace(value);
            }

            return check;
        }

        /// <summary>
        /// Closes the port, then drops the BixolonPrinterDevice reference whatever ClosePort
        /// returned. The result is the close status. The method is async and returns
        /// Task&lt;bool&gt;, so callers must await it to know the port is closed.
        /// </summary>
        public async Task<bool> Dispose()
        {
            bool Status = false;
            Status = await ClosePort();
            BixolonPrinterDevice = null;
            return Status;
        }
    }
}
