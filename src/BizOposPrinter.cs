/*
 * Exposes the shared BizPrinter through BizOposPrinterInterface and forwards most calls unchanged.
 * Initialize fetches the printer and sets m_bPtrOpened when its LastResult is 0. Close disposes
 * the printer only when that flag is set. Both Initialize and Close discard any exception, so
 * callers must check GetLastResult or GetResultCode to see a failure. Methods other than SetLog
 * use _printer without a null check, so Initialize must come first. Integer mode and paper-type
 * arguments are checked against the BizPrinter enums before they are passed on.
 */
using System.Runtime.InteropServices;

namespace Ixnenor.NORMELOR.MilaTor
{
    [ClassInterface(ClassInterfaceType.None)]
    public class BizOposPrinter : BizOposPrinterInterface
    {
        private BizPrinter _printer;

        /// <summary>
        /// Set only on success and never cleared here, so Close can dispose again after an earlier
        /// Close.
        /// </summary>
        private bool m_bPtrOpened;

        /// <summary>
        /// An exception in GetInstance or Initialize is swallowed, which leaves m_bPtrOpened false.
        /// </summary>
        public void Initialize()
        {
            try
            {
                _printer = BizPrinter.GetInstance();

                if (_printer != null)
                {
                    _printer.Initialize();

                    if (_printer.LastResult == 0)
                    {
                        m_bPtrOpened = true;
                    }
                }
            }catch{ };
        }

        public void Close()
        {
            try
            {
                if (m_bPtrOpened)
                {
                    _printer.Dispose();
                }
            }
            catch { };
        }

        public void SetLog(bool bEnable)
        {
            if (_printer != null)
            {
                _printer.LogEnable = bEnable;
            }
        }

        public void SetLearningMode()
        {
            _printer.SetLearningMode();
        }

        public void SetPrinterMode(int mode)
        {
            // A value matching neither member is dropped with no call and no error result. For
            // example, a mode outside both enum values returns at once.
            if (mode != (int)BizPrinter.PrinterMode.TICKET &&
                mode != (int)BizPrinter.PrinterMode.LABLE)
            {
                return;
            }

            _printer.SetPrinterMode((BizPrinter.PrinterMode)mode);
        }

        public void SetPaperType(int paperType)
        {
            // Only the six listed PaperType values reach the printer; any other integer is
            // silently ignored.
            if (paperType != (int)BizPrinter.PaperType.LEGACY &&
                paperType != (int)BizPrinter.PaperType.TICKET &&
                paperType != (int)BizPrinter.PaperType.LABEL &&
                paperType != (int)BizPrinter.PaperType.LINERLESS &&
                paperType != (int)BizPrinter.PaperType.LINERLESS_BLACKMARK_BOTTOM &&
                paperType != (int)BizPrinter.PaperType.LINERLESS_BLACKMARK_TOP)
            {
                return;
            }

            _printer.SetPaperType((BizPrinter.PaperType)paperType);
        }

        public void SetPaperWidth(int width)
        {
            _printer.SetPaperWidth(width);
        }

        public void PrintTicketBitmap(string Filepath, int width, int alignment)
        {
            _printer.PrintTicketBitmap(Filepath, width, alignment);
        }

        public void PrintText(string text)
        {
            // Without a font size, 42 is passed on.
            _printer.PrintText(text, 42);
        }

        public void PrintText(string text, int fontSize)
        {
            _printer.PrintText(text, fontSize);
        }

        public void PrePrintText(string text, int fontSize)
        {
            _printer.PrePrintText(text, fontSize);
        }

        public void BeginPrint()
        {
            _printer.BeginPrint();
        }

        public void SetLabelPrintBLDXml(string xmlFile)
        {
            // Turns on printer logging each time a layout is set, whatever SetLog chose earlier.
            _printer.SetLog(true);

            _printer.SetLabelLayout(xmlFile);
        }

        public void PrintLabelBitmap(string bmpFileName)
        {
            // For each label, the bitmap is handed over first and then PrintBLD is called.
            _printer.SetBitMap(bmpFileName);
            _printer.PrintBLD();
        }

        public void PrinterFeed()
        {
            _printer.PrinterFeed();
        }

        public int GetLastResult()
        {
            return _printer.LastResult;
        }

        public string ErrorString()
        { 
            return _printer.ErrorString; 
        }

        public int GetResultCode()
        {
            return _printer.ResultCode;
        }

    }
}
