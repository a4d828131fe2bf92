/*
 * Drives one OPOS receipt or label printer and prints tickets by turning their text into images.
 * Text collects in _preText through PrintText and PrePrintText. BeginPrint writes it to print.txt
 * and adds the file's contents to printList. A BackgroundWorker loop then takes each queued job,
 * draws it as images of up to 100 lines with TextToBitmap, and sends each image through
 * PrintBitmap. Initialize must run before almost every device call, and _lastRes, which nearly
 * every device call writes, also decides whether the loop may print. Label printing works
 * separately: SetLabelLayout loads a layout and reads its field IDs into _elements, which
 * PrintLabel and PrintBLD then fill in page mode.
 */
using System;
using System.Collections.Generic;
using System.Text;
using POS.Devices;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Drawing;

namespace Ixnenor.NORMELOR.MilaTor
{
    /// <summary>
    /// built in printer
    /// </summary>
    public class BizPrinter : IDisposable
    {
        /// <summary>
        /// Alignment of queued tickets; PrintBitmap maps LEFT, RIGHT and CENTER to the OPOS bitmap
        /// alignment constants, and PintTextFileBitmap maps its integer pos onto these values.
        /// </summary>
        public enum Aligenment { LEFT = 1, RIGHT = 2, CENTER = 3 };
        /// <summary>
        /// The OPOS control for the device; Initialize replaces it with a fresh control each time
        /// it runs.
        /// </summary>
        private OPOSPOSPrinter _printer;
        /// <summary>
        /// Result of the most recent device call, written from caller threads and read by the print
        /// loop.
        /// </summary>
        private int _lastRes;

        /// <summary>
        /// Comma-separated field IDs that the device returns after SetLabelLayout loads a layout;
        /// PrintLabel and PrintBLD split it and parse each part as an integer.
        /// </summary>
        private string _elements;


        /// <summary>
        /// Diagnostic text of the latest operation; most methods overwrite it, while Initialize,
        /// Dispose and PrintBLD build it up across their steps.
        /// </summary>
        private string _sysInfo = "";

        /// <summary>
        /// When false, most diagnostic log lines are skipped; some lines, such as those from
        /// SetLabelLayout and exceptions in the print loop, are logged regardless.
        /// </summary>
        private bool _logEnable;
        private LogManager _logManager;

        /// <summary>
        /// Text collected by PrintText and PrePrintText until BeginPrint(int) writes it out and
        /// empties it.
        /// </summary>
        private StringBuilder _preText;

        /// <summary>
        /// Last accepted font size, kept in the range 35 to 45; Initialize sets it to 37.
        /// </summary>
        private int _fontSize;

        private const int MAX_LINE_PER_PRINT = 110;
        /// <summary>
        /// Logical device name that Open uses for the instance returned by GetInstance.
        /// </summary>
        private const string PRINTER_NAME = "IxnenorPOSPrinter1";
        /// <summary>
        /// 可以控制该参数来实现多个Printer的写法
        /// </summary>
        private string PRINTER = PRINTER_NAME;

        /// <summary>
        /// 类的唯一实例
        /// </summary>
        private static BizPrinter instance = null;
        /// <summary>
        /// 获取类的唯一实例
        /// </summary>
        /// <returns></returns>
        public static BizPrinter GetInstance()
        {
            // The first call creates the shared instance, which also starts its print loop; later
            // calls return the same object.
            if (instance == null)
            {
                instance = new BizPrinter();
            }
            return instance;
        }

        /// <summary>
        /// 新的打印线程
        /// </summary>
        BackgroundWorker printerBW = new BackgroundWorker();

        /// <summary>
        /// One queued print job: the full ticket text and the alignment applied to every image
        /// rendered from it.
        /// </summary>
        private struct TicketPrintParameters
        {
            public string MyPrintText
            {
                get { return printText; }
                set { printText = value; }
            }
            public Aligenment MyPrintAligment
            {
                get { return PrintAligment; }
                set { PrintAligment = value; }
            }
            private string printText;
            private Aligenment PrintAligment;

        }
        /// <summary>
        /// Pending jobs in arrival order; callers append at the end, and the print loop reads and
        /// removes the head.
        /// </summary>
        List<TicketPrintParameters> printList = new List<TicketPrintParameters>();
        /// <summary>
        /// Job the print loop is working on. Because it is a struct, it is a copy of the queue
        /// head, so the queue entry has to be removed separately.
        /// </summary>
        TicketPrintParameters printingTicket = new TicketPrintParameters();
        /// <summary>
        /// The numbers of these values are sent as the integer argument of DirectIO command 19 by
        /// SetPrinterMode.
        /// </summary>
        public enum PrinterMode
        {
            TICKET = 1,
            LABLE = 2
        };

        private string printedText = "";
        private string printedText2;

        private int bitmapFileNumber = 0;
        private bool isPrinting = false;

        /// <summary>
        /// Starts the print loop through the public constructor, then logging starts enabled.
        /// </summary>
        private BizPrinter() : this(PRINTER_NAME)
        {
            // The chained constructor has already started the loop with logging off; this only
            // switches logging on for the shared instance.
            _sysInfo = "";
            PRINTER = PRINTER_NAME;
            _logEnable = true;
            _logManager = LogManager.GetInstance();
        }

        /// <summary>
        /// Restarting the worker after each pass turns DoWork into an endless polling loop; nothing
        /// in this class stops it, Dispose included.
        /// </summary>
        private void PrinterBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            printerBW.RunWorkerAsync();
        }
        /// <summary>
        /// Handles at most one job per pass; the completed handler schedules the next pass.
        /// </summary>
        private void PrinterBW_DoWork(object sender, DoWorkEventArgs e)
        {
            // With nothing queued, a pass waits 100 ms, so an idle printer checks its queue about
            // ten times a second.
            if (printList.Count == 0)
            {
                Thread.Sleep(100);
                return;
            }
            // The caller's thread adds to printList while this loop reads and removes its head,
            // so both lock it.
            lock (printList)
            {
                // Only the head is copied under the lock; printing happens outside it, so callers
                // can keep queuing while a long job prints.
                printingTicket = printList[0];
            }
            // An entry is removed after ProcessPrint returns, or after it throws, which is logged.
            // An empty entry is removed without printing. If the last device result is nonzero,
            // the entry stays at the head of the queue and is checked again on the next pass.
            if (printingTicket.MyPrintText != "" & _lastRes == 0)
            {
                try
                {
                    // Runs on the worker thread and returns only after every image of the job has
                    // been sent. A job queued before Initialize gets here too, because _lastRes
                    // starts at 0; the call on the null control then throws, and the exception is
                    // logged below.
                    ProcessPrint(printingTicket.MyPrintText, printingTicket.MyPrintAligment);
                }
                catch (Exception E)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, E.ToString());
                }
                // Removal is by index 0; callers only append at the end, so the head is still the
                // job just processed.
                lock (printList)
                {
                    printList.RemoveAt(0);
                }
            }
            else if (printingTicket.MyPrintText == "")
            {
                lock (printList)
                {
                    printList.RemoveAt(0);
                }
            }
        }
        /// <summary>
        /// This is for new solution ticket print
        /// </summary>
        /// <param name="printerName"></param>
        public BizPrinter(string printerName)
        {
            // The name chooses the device that Open uses and also names the image files this
            // instance writes. A caller can create extra instances for other device names, each
            // with its own queue and loop.
            _sysInfo = "";
            _logEnable = false;
            _logManager = LogManager.GetInstance();
            PRINTER = printerName;

            // The handlers are attached before the first RunWorkerAsync, so the completed handler
            // restarts every pass from the start.
            printerBW.DoWork += PrinterBW_DoWork;
            printerBW.RunWorkerCompleted += PrinterBW_RunWorkerCompleted;
            // Every instance starts its own print loop, which prints its printList on its device.
            if (!printerBW.IsBusy)
            {
                printerBW.RunWorkerAsync();
            }
            // This line is logged even though logging starts disabled here.
            _logManager.WriteLog(LogManager.LogFile.Printer, printerName + "  start WORK");
        }
        /// <summary>
        /// These three pass the device's values straight through, so they throw before Initialize
        /// creates _printer.
        /// </summary>
        public int ResultCode
        {
            get { return _printer.ResultCode; }
        }
        public int ResultCodeExtended
        {
            get { return _printer.ResultCodeExtended; }
        }
        public string ErrorString
        {
            get { return _printer.ErrorString; }
        }

        /// <summary>
        /// A nonzero value also holds the print loop's next job at the head of the queue; a later
        /// successful call, such as CheckHealth, sets it back to 0 and lets printing continue.
        /// </summary>
        public int LastResult
        {
            get { return _lastRes; }
        }

        public string SysInfo
        {
            get { return _sysInfo; }
        }
        public bool LogEnable
        {
            set { _logEnable = value; }
            get { return _logEnable; }
        }
        public bool DeviceEnabled
        {
            get
            {
                // Unlike the other device properties, this one can be read before Initialize, and
                // then returns false.
                if (_printer == null)
                    return false;
                else
                    return _printer.DeviceEnabled;

            }
        }
        #region common methods
        /// <summary>
        /// initialize printer
        /// </summary>
        public void Initialize()
        {
            // An exception from any step is caught: _lastRes then holds
            // BizScale.BIZ_OPOS_EXCEPTION, and the message is logged when logging is on.
            try
            {
                DateTime dtStart = DateTime.Now;
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, "Begin init...");
                }
                // _printer and _preText stay null until this runs. Every member that uses them,
                // except DeviceEnabled and GetPrePrinterBuffer, needs Initialize first. A device
                // opened before is closed first.
                if (_printer != null)
                {
                    Dispose();
                }
                // A new, empty buffer replaces the old one, so initializing again discards text
                // buffered by earlier PrePrintText calls.
                _printer = new OPOSPOSPrinter();
                _preText = new StringBuilder();

                _fontSize = 37;
                // The order Open, ClaimDevice (1000 ms timeout), then enable is required. On a
                // failed step the method returns with _sysInfo holding the result codes, and the
                // device is not enabled. LastResult holds the result of the last step run.
                _lastRes = _printer.Open(PRINTER);
                // Open's result is kept in _lastRes, so a failed open also pauses the print loop
                // until a later call succeeds.
                _sysInfo = "Open Printer:" + _printer.ResultCode.ToString() + "\n";
                if (_printer.ResultCode != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
                {
                    if (_logEnable)
                    {
                        _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                    }
                    return;
                }
                _lastRes = _printer.ClaimDevice(1000);
                _sysInfo += "Claim Printer:" + _printer.ResultCode.ToString() + "\n";
                if (_printer.ResultCode != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
                {
                    if (_logEnable)
                    {
                        _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                    }
                    return;
                }
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);

                    DateTime dtEnd = DateTime.Now;
                    TimeSpan tSpan = dtEnd - dtStart;
                    // Minutes is only the minutes part, while TotalSeconds covers the whole span,
                    // so a 75-second init logs as "m: 1s: 75".
                    _logManager.WriteLog(LogManager.LogFile.Printer, "End init, time: m: " + tSpan.Minutes.ToString() + "s: " + tSpan.TotalSeconds.ToString() + "\n");
                }
                // Enabling happens only after a successful claim; its ResultCode becomes
                // LastResult, so a failed enable also pauses the print loop.
                _printer.DeviceEnabled = true;
                _lastRes = _printer.ResultCode;
            }
            catch (Exception e)
            {
                _lastRes = BizScale.BIZ_OPOS_EXCEPTION;
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, "InitPrinter:" + e.Message + "\n");
                }
            }

        }

        public void SetLog(bool output)
        {
            _logEnable = output;
        }

        /// <summary>
        /// Runs the device's health check at level 2 and keeps only its result code in _lastRes.
        /// </summary>
        public void CheckHealth()
        {
            _lastRes = _printer.CheckHealth(2);
        }

        public void PrintNormal(string PrintTxt)
        {
            // Switches to page mode first; the result of this switch is not checked, and only the
            // PrintNormal result is kept.
            _printer.PageModePrint((int)OPOSPOSPrinterConstants.PTR_PM_PAGE_MODE);

            _lastRes = _printer.PrintNormal(0, PrintTxt);
        }

        /// <summary>
        /// Sends DirectIO command 25 with zero and an empty string; neither the result nor the
        /// replies are kept, so LastResult does not change.
        /// </summary>
        public void PrinterFeed()
        {
            int io = 0;
            string strIo = "";
            _printer.DirectIO(25, ref io, ref strIo);
        }

        /// <summary>
        ///  close and finish using printer
        /// </summary>
        public void Close()
        {
            // Does the same as Dispose, which leaves _printer set; a later Initialize therefore
            // runs Dispose on it again before replacing it.
            Dispose();
        }
        /// <summary>
        /// dispose and finish using printer
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Disable, release, then close. If release fails the device is closed at once, which
                // also releases it. If Initialize never ran, the null _printer's exception is caught
                // and logged.
                _printer.DeviceEnabled = false;
                // Each step adds the device's result code to _sysInfo, which SysInfo returns; only
                // failed steps are logged.
                _sysInfo = "Diable Printer:" + _printer.ResultCode.ToString() + "\n";
                _printer.ReleaseDevice();
                _sysInfo += "Release Printer:" + _printer.ResultCode.ToString() + "\n";
                if (_printer.ResultCode != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
                {
                    if (_logEnable)
                    {
                        _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                    }
                    // After a failed release, _lastRes takes Close's result, so LastResult shows
                    // the close and not the release.
                    _lastRes = _printer.Close();
                    return;
                }

                _lastRes = _printer.Close();
                _sysInfo += "Close printer:" + _lastRes + "\n";
                if (_lastRes != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
                {
                    if (_logEnable)
                    {
                        _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, "Dispose printer" + e.Message);
                }
            }
        }

        /// <summary>
        /// print text via printer.
        /// </summary>
        /// <param name="str"></param>
        public int PrintText(string str, int FontSize)
        {
            // The timer covers only the setup below; the actual printing happens later, on the
            // print loop.
            DateTime dtStart = DateTime.Now;
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Printer, "Begin PrintText...");
            }

            if (FontSize < 35 || FontSize > 45) { FontSize = 42; }
            _sysInfo = "RecLineChars:" + _printer.RecLineChars.ToString() + "\n";
            _sysInfo += "Print Text:" + str + "\n";
            // Sets 18 characters per line on the device whatever FontSize is; the values before
            // and after are recorded in _sysInfo, so a caller can see whether the device accepted
            // 18.
            _printer.RecLineChars = 18;
            _sysInfo += "After change RecLineChars:" + _printer.RecLineChars.ToString() + "\n";
            if (_logEnable)
            {
                DateTime dtEnd = DateTime.Now;
                TimeSpan tSpan = dtEnd - dtStart;
                _logManager.WriteLog(LogManager.LogFile.Printer, "End PrintText, time: m: " + tSpan.Minutes.ToString() + "s: " + tSpan.TotalSeconds.ToString() + "\n");
            }
            // Adds the text plus Environment.NewLine. BeginPrint(0) then writes the whole buffer,
            // including lines from earlier PrePrintText calls, as one job and returns its 0, 1 or
            // 2.
            _preText.Append(str + Environment.NewLine);
            return BeginPrint(0);
        }

        /// <summary>
        /// Prints a fixed sample receipt to try out a typeface and line width: fid selects the
        /// typeface through the ESC "|…fT" sequence, and num is requested as RecLineChars.
        /// </summary>
        public void PrintRecLineChars(int fid, int num)
        {
            int io = 0;
            io = _printer.PrintNormal(0, (char)0x1b + "|" + fid + "fT");
            io = _printer.PrintNormal(0, (char)0x1b + "|0sC");
            _printer.RecLineChars = num;
            // The width is read back because the device may keep a different value than the one
            // requested; the printed line shows the value it kept.
            int i = _printer.RecLineChars;
            io = _printer.PrintNormal(0, "\r\n" + "\r\n");
            // Debug.Assert checks only in debug builds; in release builds these results are not
            // checked, and none of them is stored in _lastRes.
            System.Diagnostics.Debug.Assert(io == 0, "Checking Return Values");
            // In UnifiedPOS escape sequences, ESC "|cA" centres a line and ESC "|4C" selects
            // double-high, double-wide characters.
            io = _printer.PrintNormal(0, (char)0x1b + "|cA" + (char)0x1b + "|4C" + "Kundenbeleg" + "\r\n");
            System.Diagnostics.Debug.Assert(io == 0, "Checking Return Values");
            io = _printer.PrintNormal(0, (char)0x1b + "|cA" + (char)0x1b + "|4C" + "" + "\r\n");
            System.Diagnostics.Debug.Assert(io == 0, "Checking Return Values");
            io = _printer.PrintNormal(0, "\r\n" + "\r\n");
            System.Diagnostics.Debug.Assert(io == 0, "Checking Return Values");
            io = _printer.PrintNormal(0, " Menge        Artikel        Preis  " + "\r\n");
            System.Diagnostics.Debug.Assert(io == 0, "Checking Return Values");
            io = _printer.PrintNormal(0, "----RecLineChars = " + i + "------------");
            System.Diagnostics.Debug.Assert(io == 0, "Checking Return Values");
            io = _printer.PrintNormal(0, "     1 Stc 重量重量          \r\n      0,30 € / Stck         0,30 € B\r\n     1 Stc Laugenbrezel             \r\n      1,02 € / Stck         1,02 € B\r\n     1 Stc Croissant                \r\n      0,82 € / Stck         0,82 € B\r\n     1 Stc Kassler 1000G            \r\n      3,40 € / Stck         3,40 € B\r\n     1 Stc Bauernbrot               \r\n      2,82 € / Stck         2,82 € B\r\n     1 Stc Eiskruste                \r\n      2,60 € / Stck         2,60 € B\r\n    10 Stc Brötchen normal          \r\n      2,50 € / 10 Stck      2,50 € B\r\n------------------------------------\r\nPosten: 7\r\n");
            System.Diagnostics.Debug.Assert(io == 0, "Checking Return Values");
            io = _printer.PrintNormal(0, (char)0x1b + "|59fT");
            System.Diagnostics.Debug.Assert(io == 0, "Checking Return Values");
            // The total line uses num + 4 characters per line, for example 32 and then 36, and the
            // read-back width is printed next to it.
            _printer.RecLineChars = num + 4;
            i = _printer.RecLineChars;
            // ESC "|rA" right-aligns the line and ESC "|bC" selects bold for the total.
            io = _printer.PrintNormal(0, (char)0x1b + "|rA" + (char)0x1b + "|bC" + (char)0x1b + "|4C" + "金额:  13,46 €" + "\r\n" + "RecLineChars = " + i);
            System.Diagnostics.Debug.Assert(io == 0, "Checking Return Values");
            io = _printer.PrintNormal(0, "\r\n" + "Gegeben      20,00 € Bar            \r\n重量        6,54 € Bar            \r\n\r\n           MwSt    BRUTTO  NETTO \r\nB  7%      0,88 €  13,46   12,58 \r\n\r\nEs bediente Sie: Herr Muster\r\n03.12.2014 19:41:43\r\nFilialnr. VT  Kassennr. CW2.2\r\nRechnungsnr.: 201412030003CW2.2\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n");
        }

        /// <summary>
        /// Only adds text to the buffer for a later BeginPrint; unlike PrintText(string) it prints
        /// nothing, and it returns 0, or -1 for a null pointer.
        /// </summary>
        public unsafe int PrintText(byte* pByte, int FontSize)
        {
            _sysInfo = "CSharp PrintText() is being called: FontSize:" + FontSize.ToString();
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
            }

            if (pByte == (byte*)0)
            {
                return -1;
            }
            else
            {
                if (FontSize < 35 || FontSize > 45) { FontSize = 42; }
                if (_fontSize != FontSize)
                {
                    _fontSize = FontSize;
                }
                // The pointer must point to a zero-terminated byte string in the encoding of
                // Encoding.Default.
                string str = ConvertBytePointerToString(pByte);
                // A trailing '\n' is dropped, then a trailing '\r'. For example, "A\r\nB\r\n" becomes
                // "A\r\nB\r" and then "A\r\nB", while "A\nB" stays as it is. A separator at index 0
                // is not cut.
                int iPostion = str.LastIndexOf("\n");
                if (iPostion > 0 && iPostion == str.Length - 1)
                {
                    str = str.Substring(0, iPostion);
                }
                iPostion = str.LastIndexOf("\r");
                if (iPostion > 0 && iPostion == str.Length - 1)
                {
                    str = str.Substring(0, iPostion);
                }
                _preText.Append(str + Environment.NewLine);

                _sysInfo = "CSharp PrintText():  " + str;
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                }

                return 0;
            }
        }
        /// <summary>
        /// convert byte * to string object.
        /// </summary>
        /// <returns></returns>

        private unsafe string ConvertBytePointerToString(byte* pByte)
        {
            string str = "";
            // A null pointer gives an empty string instead of an exception.
            if (pByte == (byte*)0)
            {
                return str;
            }
            else
            {
                System.Collections.ArrayList byteList = new System.Collections.ArrayList();
                // Copies bytes up to the first zero byte; the read has no length limit, so the
                // caller's buffer must contain that terminator.
                while (*pByte != 0)
                {
                    byteList.Add(*(pByte++));
                }
                Byte[] bytes = new Byte[byteList.Count];
                for (int x = 0; x < byteList.Count; x++)
                {
                    bytes[x] = (System.Byte)byteList[x];
                }
                // Decodes with Encoding.Default, the same encoding BeginPrint uses to write and
                // read print.txt.
                return Encoding.Default.GetString(bytes);
            }
        }

        public void ClearPrePrintBuffer()
        {
            // Empties the buffer without printing; throws before Initialize, because _preText is
            // still null then.
            _preText.Remove(0, _preText.Length);
        }
        /// <summary>
        /// Adds one line ending in "\n" only, while PrintText uses Environment.NewLine. Null text
        /// returns -1 and leaves the buffer unchanged; an empty string adds an empty line.
        /// </summary>
        public int PrePrintText(string text, int FontSize)
        {
            DateTime dtStart = DateTime.Now;
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Printer, "Begin PrePrintText...");
            }

            _sysInfo = "PrePrint is being called: FontSize:" + FontSize.ToString();
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
            }

            if (text == null)
            {
                return -1;
            }
            else
            {
                // A size outside 35 to 45 becomes 42 and is stored in _fontSize; for example 50
                // becomes 42, while 40 stays 40.
                if (FontSize < 35 || FontSize > 45) { FontSize = 42; }
                if (_fontSize != FontSize)
                {
                    _fontSize = FontSize;
                }

                _preText.Append(text + "\n");
                _sysInfo = "PrePrintText:  " + text + "\r\n";
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                    DateTime dtEnd = DateTime.Now;
                    TimeSpan tSpan = dtEnd - dtStart;
                    _logManager.WriteLog(LogManager.LogFile.Printer, "End PrePrintText, time: m: " + tSpan.Minutes.ToString() + "s: " + tSpan.TotalSeconds.ToString() + "\n");
                }
                return (0);
            }
        }

        /// <summary>
        /// print a file that contents both text and bitmap path indicator, typeical a ticket will be going to print.
        /// </summary>
        /// <param name="pFilePath"></param>
        /// <returns></returns>
        public unsafe int PintTextFileBitmap(byte* pFilePath, int pos)
        {
            string strFilePath = ConvertBytePointerToString(pFilePath);
            Aligenment aligenment = Aligenment.CENTER;
            // pos 0 gives LEFT, 2 gives RIGHT, and any other value, such as 1 or -1, gives CENTER.
            switch (pos)
            {
                case 0:
                    { aligenment = Aligenment.LEFT; break; }
                case 2:
                    { aligenment = Aligenment.RIGHT; break; }
                default:
                    { aligenment = Aligenment.CENTER; break; }
            }
            // The file is read as text and queued; the return value comes from BeginPrint.
            return BeginPrint(strFilePath, aligenment);
        }
        /// <summary>
        /// Reads the whole file now and queues its text, so the file may be overwritten right
        /// afterwards. 0 means queued, not printed; 1 means the file is missing; 2 means reading or
        /// queuing threw.
        /// </summary>
        public int BeginPrint(string TicketPath, Aligenment TicketAligment)
        {
            try
            {
                if (!File.Exists(TicketPath))
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, "打印失败！打印路径不存在。");
                    return 1;
                }

                // The text is decoded with Encoding.Default; an empty file queues an empty job,
                // which the loop removes without printing.
                string PrintText = File.ReadAllText(TicketPath, System.Text.Encoding.Default);
                TicketPrintParameters aPrintParameters = new TicketPrintParameters();
                aPrintParameters.MyPrintText = PrintText;
                aPrintParameters.MyPrintAligment = TicketAligment;
                lock (printList)
                {
                    printList.Add(aPrintParameters);
                }
                return 0;

            }
            catch (Exception E)
            {
                _logManager.WriteLog(LogManager.LogFile.Printer, E.ToString());
                return 2;
            }
        }
        public int KHPrintText(string PrintedText, Aligenment PrintAligment)
        {
            try
            {
                // Queues text without a file and returns 0 once it is added, or 1 if adding threw.
                // Null text is queued too; ProcessPrint then throws on it, and the loop logs the
                // exception and removes the job.
                TicketPrintParameters aPrintParameters = new TicketPrintParameters();
                aPrintParameters.MyPrintText = PrintedText;
                aPrintParameters.MyPrintAligment = PrintAligment;
                lock (printList)
                {
                    printList.Add(aPrintParameters);
                }
                return 0;

            }
            catch (Exception E)
            {
                _logManager.WriteLog(LogManager.LogFile.Printer, E.ToString());
                return 1;
            }
        }

        /// <summary>
        /// Splits a job into images of at most 100 lines each and prints them in order, each with
        /// the job's alignment.
        /// </summary>
        private void ProcessPrint(string PrintedText, Aligenment TicketAligment)
        {
            // Splitting on '\n' keeps any '\r' at line ends, and text ending in '\n' gives one
            // extra empty line; for example, "a\nb\n" yields three lines.
            string[] spStrings = PrintedText.Split('\n');
            double dbLoopCount = Convert.ToDouble(spStrings.Length) / 100;
            double iLoopCount = Math.Ceiling(dbLoopCount);
            string strtoPrint = "";
            Bitmap[] aPrintBitmaps = new Bitmap[Convert.ToInt16(iLoopCount)];
            for (int i = 0; i < iLoopCount; i++)
            {
                // The j < spStrings.Length bound ends the last chunk early when fewer than 100
                // lines remain.
                for (int j = (i) * 100; j < spStrings.Length && j < (i + 1) * 100; j++)
                {
                    strtoPrint = strtoPrint + spStrings[j] + "\n";
                }
                // A new 18-point font is created for each image and disposed once the image is
                // saved.
                Font f = new Font("宋体", 18);
                aPrintBitmaps[i] = TextToBitmap(strtoPrint, f, Rectangle.Empty, Color.Black, Color.White);
                // Each image is saved as print<PRINTER>_0.jpg, print<PRINTER>_1.jpg and so on in
                // the current directory before PrintBitmap reads it back. Each printer overwrites
                // its own names for every ticket.
                string strFilePath = Environment.CurrentDirectory + "\\print" + PRINTER + "_" + i.ToString() + ".jpg";
                aPrintBitmaps[i].Save(strFilePath);
                aPrintBitmaps[i].Dispose();
                f.Dispose();
                // PrintBitmap copies the saved file again and sends it, and returns before the
                // next chunk is drawn, so chunks print in order.
                PrintBitmap(strFilePath, TicketAligment);
                // Reset so the next chunk starts empty.
                strtoPrint = "";
            }
        }
        public int BeginPrint(int printType)
        {
            // A fixed file in the current directory; each call overwrites it, and
            // BeginPrint(string, …) reads it right away.
            string strFilePath = Environment.CurrentDirectory + "\\print.txt";
            File.WriteAllText(strFilePath, _preText.ToString(), System.Text.Encoding.Default);
            // The buffer is cleared only after the write succeeds; if WriteAllText throws, the
            // exception reaches the caller and the buffer is kept.
            _preText.Remove(0, _preText.Length);
            // Every buffered ticket is queued centred.
            return BeginPrint(strFilePath, Aligenment.CENTER);
        }

        public string GetPrePrinterBuffer()
        {
            // Returns "" before Initialize instead of throwing.
            if (_preText != null)
            {
                return _preText.ToString();
            }
            else
            {
                return "";
            }
        }

        public int BeginPrint()
        {
            // Same as BeginPrint(0).
            return BeginPrint(0);
        }

        /// <summary>
        /// print bitmp via printer.
        /// </summary>
        /// <param name="pFilePath"></param>
        public unsafe void printBitmap(byte* pFilePath, int width, int alignment)
        {
            // Exceptions from the conversion or the device are logged when logging is on and
            // otherwise not reported; width and alignment go to the device unchanged.
            try
            {
                string str = ConvertBytePointerToString(pFilePath);
                _lastRes = _printer.PrintBitmap(0, str, width, alignment);
            }
            catch (Exception exp)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, "printBitmap:" + exp.Message);
                }
            }
        }
        /// <summary>
        /// Simple bitmap print.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="width"></param>
        /// <param name="alignment"></param>
        public void PrintBitmap(string filePath, int width, int alignment)
        {
            // A direct device call with no file check; its result becomes LastResult, so it also
            // decides whether the print loop continues.
            _lastRes = _printer.PrintBitmap(0, filePath, width, alignment);
        }
        public void PrintTicketBitmap(string filePath, int width, int alignment)
        {
            // Only the path is passed on; the image always prints centred at its own size.
            PrintBitmap(filePath, BizPrinter.Aligenment.CENTER);
        }
        public void PrintBitmap(string filePath, Aligenment aligenment)
        {
            // RIGHT is only the starting value; each defined Aligenment replaces it, so it stays
            // only for an undefined value cast to the enum.
            OPOSPOSPrinterConstants iAlign = OPOSPOSPrinterConstants.PTR_BM_RIGHT;
            switch (aligenment)
            {
                case Aligenment.RIGHT:
                    { iAlign = OPOSPOSPrinterConstants.PTR_BM_RIGHT; break; }
                case Aligenment.CENTER:
                    { iAlign = OPOSPOSPrinterConstants.PTR_BM_CENTER; break; }
                case Aligenment.LEFT:
                    { iAlign = OPOSPOSPrinterConstants.PTR_BM_LEFT; break; }
            }
            {
                // A missing file is logged even when logging is off, nothing is printed, and
                // _lastRes stays unchanged.
                if (File.Exists(filePath))
                {
                    // The image is re-encoded through System.Drawing into a file under
                    // C:\ProgramData named after PRINTER and bitmapFileNumber, which stays 0 in this
                    // class, so every call overwrites the same file of this printer.
                    string strFilePath = @"C:\ProgramData\" + PRINTER + "_" + bitmapFileNumber + ".jpg";
                    // The using block disposes the source Bitmap, which releases its hold on the
                    // source file, before the copy is printed.
                    using (Bitmap aFileBitmap = new Bitmap(filePath))
                    {
                        aFileBitmap.Save(strFilePath);
                    }
                    // PTR_BM_ASIS prints the image at its own pixel size.
                    PrintBitmap(strFilePath, (int)OPOSPOSPrinterConstants.PTR_BM_ASIS, Convert.ToInt32(iAlign));
                }
                else
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, "filepath:" + filePath + "路径不存在");
                }
            }
        }
        public void PrintBitmap(string filePath)
        {

            // Prints left-aligned at native size without copying the file first.
            PrintBitmap(filePath, (int)OPOSPOSPrinterConstants.PTR_BM_ASIS, Convert.ToInt32(OPOSPOSPrinterConstants.PTR_BM_LEFT));
        }
        public unsafe void PrintBitmap(byte* pFilePath)
        {
            // This entry line is logged even when logging is off.
            _logManager.WriteLog(LogManager.LogFile.Printer, "进入：" + "unsafe public void PrintBitmap(byte* pFilePath)");
            try
            {

                string str = ConvertBytePointerToString(pFilePath);
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, "filepath:" + str);
                }
                PrintBitmap(str);
            }
            catch (Exception e)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, "PrintBitmap excaption:" + e.Message);
                }
            }
        }

        public void SetLearningMode()
        {
            int io = 0;
            string strIo = "";
            // Sends DirectIO command 1 with zero arguments and records both the result and the
            // result code.
            _lastRes = _printer.DirectIO(1, ref io, ref strIo);
            _sysInfo = "Set printer Learning Mode:" + _printer.ResultCode.ToString() + "\n";
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
            }
        }

        /// <summary>
        /// the file must be real bitmap path
        /// </summary>
        /// <param name="file"></param>
        internal void SetBitMap(string file)
        {
            // Stores the file on the device as bitmap number 1, at native size and centred.
            // PrintBLD later prints it with the ESC "|1B" sequence, so this must run before
            // PrintBLD.
            _lastRes = _printer.SetBitmap(1, 0, file, Convert.ToInt32(OPOSPOSPrinterConstants.PTR_BM_ASIS), Convert.ToInt32(OPOSPOSPrinterConstants.PTR_BM_CENTER));
            _sysInfo = "SetBitMap:" + file + " code:" + _lastRes;
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
            }
        }

        private string GetPrefix(int iFont)
        {
            // For example, iFont 3 gives ESC followed by "|3fT", the UnifiedPOS sequence that
            // selects a typeface.
            string format = Convert.ToChar(27).ToString() + @"|{0}fT";
            return string.Format(format, iFont);
        }

        public void SetPrinterMode(PrinterMode pMode)
        {
            // Ticket mode cancels page mode first; the DirectIO call below then overwrites that
            // result in _lastRes.
            if (pMode == PrinterMode.TICKET)
            {
                _lastRes = _printer.PageModePrint((int)OPOSPOSPrinterConstants.PTR_PM_CANCEL);
            }
            int mode = Convert.ToInt32(pMode);
            int io = mode;
            string strIo = "";
            // The enum's number, 1 for TICKET or 2 for LABLE, goes in the integer argument of
            // DirectIO command 19.
            _lastRes = _printer.DirectIO(19, ref io, ref strIo);
            _sysInfo = "Set printer mode: " + pMode.ToString() + " " + mode + " result:" + _printer.ResultCode.ToString() + "\n";
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
            }
        }

        public void SetPrinterMode(int printerMode)
        {
            _logManager.WriteLog(LogManager.LogFile.Printer, "进入 " + "SetPrinterMode(int printerMode)");
            try
            {
                // Only 1 and 2 do anything; any other number is ignored, with no log line and no
                // change to _lastRes.
                if (printerMode == (int)PrinterMode.TICKET)
                {
                    SetPrinterMode(PrinterMode.TICKET);
                }
                else if (printerMode == (int)PrinterMode.LABLE)
                {
                    SetPrinterMode(PrinterMode.LABLE);
                }
            }
            catch (Exception exp)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, "SetPrinterMode:" + exp.Message + "\n");
                }
            }
        }

        /// <summary>
        /// LEGACY, TICKET and LABEL are 0, 1 and 2; the rest are set to 4, 12 and 20, and
        /// SetPaperType sends each number unchanged.
        /// </summary>
        public enum PaperType
        {
            LEGACY, TICKET, LABEL,
            LINERLESS = 4,
            LINERLESS_BLACKMARK_BOTTOM = 12,
            LINERLESS_BLACKMARK_TOP = 20
        };
        public void SetPaperType(PaperType pType)
        {
            try
            {
                // For example, LINERLESS_BLACKMARK_TOP sends 20 through DirectIO command 49.
                int type = Convert.ToInt32(pType);
                int io = type;
                string strIo = "";
                _lastRes = _printer.DirectIO(49, ref io, ref strIo);
                _sysInfo = "Paper type: " + pType.ToString() + "  " + type + " Result: " + _printer.ResultCode.ToString() + "\n";
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                }
            }
            catch (Exception exp)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, "SetPaperType:" + exp.Message + "\n");
                }
            }
        }

        /// <summary>
        /// Works like the enum overload but sends any integer unchecked, including values not in
        /// PaperType.
        /// </summary>
        public void SetPaperType(int pType)
        {
            try
            {
                int io = pType;
                string strIo = "";
                _lastRes = _printer.DirectIO(49, ref io, ref strIo);
                _sysInfo = "Paper type: " + pType.ToString() + "  " + pType + " Result: " + _printer.ResultCode.ToString() + "\n";
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                }
            }
            catch (Exception exp)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, "SetPaperType:" + exp.Message + "\n");
                }
            }
        }

        public void SetPaperWidth(int width)
        {
            try
            {
                // The width is multiplied by 8 before sending, so 58 becomes 464 and 80 becomes
                // 640; the log line treats the input as millimetres.
                int dot = 8 * width;
                int io = dot;
                string strIo = "";
                _lastRes = _printer.DirectIO(38, ref io, ref strIo);
                _sysInfo = "Set paper width " + width.ToString() + "mm  " + _printer.ResultCode.ToString() + "\n";
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                }
            }
            catch (Exception exp)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, "SetPaperWidth:" + exp.Message + "\n");
                }
            }
        }

        public int SetReversingDistance()
        {
            _sysInfo = "";
            // The fixed value 80 is sent; the device may write back into io and strIo, and both
            // are logged after the call.
            int io = 80;
            string strIo = "";
            _lastRes = _printer.DirectIO(23, ref io, ref strIo);
            _sysInfo = "set reversing distance to 80 dots: " + _lastRes.ToString() + "io:" + io.ToString() + " strIo:" + strIo + "\n";
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
            }
            // Returns the DirectIO result, which is also kept in LastResult.
            return _lastRes;
        }

        public void CheckPrinterHeadTemperature()
        {
            int io = 0;
            string strIo = "";
            // The reply arrives in strIo and is kept only in SysInfo; the result code is not
            // stored, so LastResult stays unchanged.
            _printer.DirectIO(15, ref io, ref strIo);
            _sysInfo = "Check the printer head temperature:" + strIo;
        }
        /// <summary>
        /// Converts the pointer and passes the text to the string overload; the entry line is
        /// logged even when logging is off.
        /// </summary>
        public unsafe void SetLabelLayout(byte* plable_layout_xml)
        {
            _logManager.WriteLog(LogManager.LogFile.Printer, "进入" + "SetLabelLayout(byte* plable_layout_xml)");

            string str = ConvertBytePointerToString(plable_layout_xml);
            SetLabelLayout(str);
        }
        public void SetLabelLayout(string lable_layout_xml)
        {
            int io = 0;
            string strIo = lable_layout_xml;
            // The steps run in this order: send the layout text with DirectIO command 4, read the
            // field IDs with command 5, then switch to page mode. If the first step fails, the
            // method stops before _elements changes.
            _lastRes = _printer.DirectIO(4, ref io, ref strIo);
            _sysInfo = "set the layout: " + _lastRes.ToString() + "io:" + io.ToString() + " strIo:" + strIo + "\n";
            _logManager.WriteLog(LogManager.LogFile.Printer, "进入" + "SetLabelLayout(string lable_layout_xml)" + strIo);

            if (_printer.ResultCode != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                }
                return;
            }
            else
            {
                io = 0;
                strIo = "";
                // strIo is cleared first, so only the device's reply ends up in _elements.
                _lastRes = _printer.DirectIO(5, ref io, ref strIo);
                _sysInfo = "get fields: " + _lastRes.ToString() + "io:" + io.ToString() + " Elements:" + strIo + "\n";
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                }

                // Stored even if command 5 failed, because its result is not checked before this
                // line.
                _elements = strIo;
                _lastRes = _printer.PageModePrint((int)OPOSPOSPrinterConstants.PTR_PM_PAGE_MODE);
                _sysInfo = "switch to page mode == labelprint mode: " + _lastRes.ToString() + "io:" + io.ToString() + " strIo:" + strIo + "\n";
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                }
            }
        }
        /// <summary>
        /// Fills each layout field in _elements from the product in page mode, then prints the page
        /// with PTR_PM_PRINT_SAVE. SetLabelLayout must have filled _elements first, and a
        /// non-numeric field ID throws FormatException out of this method.
        /// </summary>
        public void PrintLabel(Product product)
        {
            char esc = Convert.ToChar(27);
            if (_logEnable)
            {
                _sysInfo = "Print Label begin:";
                _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
            }
            _lastRes = _printer.PageModePrint((int)OPOSPOSPrinterConstants.PTR_PM_PAGE_MODE);
            _sysInfo = "PageModePrint : " + (_printer.ResultCode).ToString() + "\n";
            if (_printer.ResultCode != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                }
                return;
            }
            else
            {
                // An empty or blank field list stops here; a null list, before any SetLabelLayout,
                // throws instead.
                if (_elements.Trim().Length == 0)
                {
                    _sysInfo = " Label Fields error.\n";
                    if (_logEnable)
                    {
                        _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                    }
                    return;
                }
                else
                {
                    foreach (string s in _elements.Split(','))
                    {
                        // Field IDs not listed below print nothing, and the check after the switch
                        // then sees the result of the previous device call.
                        switch (Convert.ToInt32(s))
                        {
                            case 1:  //weight
                                // "F3" and "F2" use the current culture, so the decimal separator
                                // may be a comma; for example, weight 0.35 prints as "0.350" or
                                // "0,350".
                                _printer.PrintNormal(0, "^[1; " + product.Weight.ToString("F3"));
                                _sysInfo = "weight " + (_printer.ResultCode).ToString() + "\n";
                                break;
                            case 5:
                                _printer.PrintNormal(0, "^[5; " + product.UnitPrice.ToString("F2") + "/kg");
                                _sysInfo = "Unit Price " + (_printer.ResultCode).ToString() + "\n";
                                break;
                            case 7:
                                // For example, unit price 2.49 and weight 0.35 give 0.8715, which
                                // rounds to 0.87; Math.Round rounds midpoints to the even digit.
                                double price = Math.Round(product.UnitPrice * product.Weight, 2);
                                // Printed without a format, so 0.8 appears as "0.8", not "0.80".
                                _printer.PrintNormal(0, "^[7; " + price.ToString());
                                _sysInfo = "Price " + (_printer.ResultCode).ToString() + "\n";
                                break;
                            case 27:
                                _printer.PrintNormal(0, "^[27; " + product.PackageDate);
                                _sysInfo = "Package Date " + (_printer.ResultCode).ToString() + "\n";
                                break;
                            case 73:
                                _printer.PrintNormal(0, "^[73; " + esc.ToString() + "|45fT" + product.ProdName);
                                _sysInfo = "Product Name " + (_printer.ResultCode).ToString() + "\n";
                                break;
                            case 31:
                                // A barcode escape sequence with fixed parameters and the
                                // product's BarCode text as its data.
                                _printer.PrintNormal(0, "^[31;" + esc.ToString() + @"|*34Rs104h000w000a-2t-13d" + product.BarCode + "e");
                                _sysInfo = "EAN13 Barcode " + (_printer.ResultCode).ToString() + "\n";
                                break;
                            case 236:
                                // Fields 236 and 16 print fixed text, not product data.
                                _printer.PrintNormal(0, "^[236;" + esc.ToString() + @"|*30Rs204h300w300a-2t-13d21" + "TestOK" + "e");
                                break;
                            case 16:
                                _printer.PrintNormal(0, "^[16; 123456789");
                                break;
                        }
                        if (_logEnable)
                        {
                            _sysInfo = "Field #" + s + ":" + _sysInfo;
                            _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                        }
                        // Checks the device's last result after each field; the first failure ends
                        // the loop with that field's text in _sysInfo.
                        if (_printer.ResultCode != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
                        {
                            break;
                        }
                    }

                    // The loop stops at the first field whose PrintNormal failed, so the page is
                    // printed only if every field succeeded.
                    if (_printer.ResultCode != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
                    {
                        if (_logEnable)
                        {
                            _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                        }
                        return;
                    }
                    // The page is printed only here, and its result becomes LastResult.
                    _lastRes = _printer.PageModePrint((int)OPOSPOSPrinterConstants.PTR_PM_PRINT_SAVE);
                    _sysInfo = "Print Label--PageModePrint  " + _printer.ResultCode.ToString() + "\n";
                    if (_logEnable)
                    {
                        _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                    }
                    if (_logEnable)
                    {
                        _sysInfo = "Print Label End.";
                        _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
                    }
                    return;
                }
            }
        }

        public void PrintImageOnLabel(string ImgFile)
        {
            // Uses the layout already loaded; SetLabelLayout must have filled _elements, or
            // PrintBLD throws on the null list.
            SetBitMap(ImgFile);
            PrintBLD();
        }
        public void PrintImageOnLabel(string ImgFile, bool b)
        {
            // Loads the layout named by this fixed string before storing the image; the bool
            // argument only selects this overload.
            SetLabelLayout("ImgLabel50x40.xml");
            SetBitMap(ImgFile);
            PrintBLD();
        }

        public unsafe void PrintImageOnLabel(byte* pFilePath)
        {
            {
                string str = ConvertBytePointerToString(pFilePath);
                // The path comes from a zero-terminated byte string and is logged even when
                // logging is off; the steps that follow match PrintImageOnLabel(string, bool).
                _logManager.WriteLog(LogManager.LogFile.Printer, "Lib.PrintImageOnLabel:" + str);
                SetLabelLayout("ImgLabel50x40.xml");
                SetBitMap(str);
                PrintBLD();
            }
        }


        /// <summary>
        /// this method is for printing sperate lable items.
        /// </summary>
        /// <param name="pFilePath"></param>
        /// <param name="length"></param>
        /// <param name="width"></param>
        /// <param name="interval"></param>
        public unsafe void PrintImageOnLabel(byte* pFilePath, int length, int width, int interval)
        {
            // Only the path is used; the image goes onto the layout already loaded.
            string str = ConvertBytePointerToString(pFilePath);
            SetBitMap(str);
            PrintBLD();
        }
        internal void PrintBLD()
        {
            _sysInfo = "";
            char esc = Convert.ToChar(27);
            // For each field ID 51 or 227, prints bitmap 1, stored by SetBitMap, into that field
            // with ESC "|1B"; other IDs add a note to _sysInfo.
            foreach (string s in _elements.Split(','))
            {
                bool bSuccess = true;
                // A non-numeric ID throws FormatException here, and it leaves PrintBLD because
                // nothing catches it.
                switch (Convert.ToInt32(s))
                {
                    case 51:
                        _lastRes = _printer.PrintNormal(0, "^[51;" + esc.ToString() + "|1B");
                        break;
                    case 227:
                        _lastRes = _printer.PrintNormal(0, "^[227;" + esc.ToString() + "|1B");
                        break;
                    default:
                        bSuccess = false;
                        break;
                }
                if (bSuccess)
                {
                    _sysInfo += "PrintNormal:" + _lastRes.ToString() + "\n";
                    _sysInfo += "PrintNormal ErrorString: " + _printer.ErrorString + "\n";
                }
                else
                {
                    _sysInfo += "No find elements:" + _elements + "\n";
                }


            }
            // The page is printed whether or not the field calls above succeeded, and this result
            // replaces theirs in _lastRes.
            _lastRes = _printer.PageModePrint((int)OPOSPOSPrinterConstants.PTR_PM_PRINT_SAVE);
            _sysInfo += "PageModePrint:" + _lastRes.ToString() + "\n";


            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
            }
        }
        internal void Test()
        {
            // Calls a sequence of device methods directly: cut, barcode, page mode, logo,
            // firmware, bitmap, claim and transaction. Every result and every value read is
            // discarded, and _lastRes is not updated.
            _printer.CutPaper(20);
            _printer.PrintBarCode((int)OPOSPOSPrinterConstants.PTR_S_RECEIPT, "示例公司测试部", (int)OPOSPOSPrinterConstants.PTR_BCS_QRCODE, 20, 20, (int)OPOSPOSPrinterConstants.PTR_BC_CENTER, (int)OPOSPOSPrinterConstants.PTR_BC_TEXT_BELOW);
            _printer.PageModePrint((int)OPOSPOSPrinterConstants.PTR_PM_PAGE_MODE);


            _printer.PageModePrint((int)OPOSPOSPrinterConstants.PTR_PM_NORMAL);


            _printer.PageModePrint((int)OPOSPOSPrinterConstants.PTR_PM_PRINT_SAVE);
            _printer.SetLogo((int)OPOSPOSPrinterConstants.PTR_L_TOP, "Ixnenor");
            string ImageFile = "";
            _printer.UpdateFirmware(ImageFile);
            string buf = "";
            _printer.PrintBitmap((int)OPOSPOSPrinterConstants.PTR_S_RECEIPT, buf, (int)OPOSPOSPrinterConstants.PTR_BM_ASIS, Convert.ToInt32(OPOSPOSPrinterConstants.PTR_BM_CENTER));
            string data = "1234567890";
            _printer.PrintBarCode((int)OPOSPOSPrinterConstants.PTR_S_RECEIPT, data, (int)OPOSPOSPrinterConstants.PTR_BCS_QRCODE, 20, 20, (int)OPOSPOSPrinterConstants.PTR_BC_CENTER, (int)OPOSPOSPrinterConstants.PTR_BC_TEXT_NONE);
            string name = "Ixnenor";
            _printer.SetLogo((int)OPOSPOSPrinterConstants.PTR_L_TOP, name);

            _printer.ClaimDevice(0);
            int ReadData = _printer.State;
            string PCheckHealthText = _printer.CheckHealthText;
            _printer.TransactionPrint((int)OPOSPOSPrinterConstants.PTR_S_RECEIPT, (int)OPOSPOSPrinterConstants.PTR_TP_TRANSACTION);
            int PRecLineChars = _printer.RecLineChars;
            _printer.ClearOutput();
            _printer.ClearPrintArea();
        }
        internal int GetMaxDotsPerLine()
        {
            string strIO = "";
            int iResult = 0;
            // Sends DirectIO command 3 and parses the reply string as an integer; an empty or
            // non-numeric reply throws FormatException.
            _printer.DirectIO(3, ref iResult, ref strIO);
            return Convert.ToInt32(strIO);
        }

        //调用函数，作图

        private Bitmap TextToBitmap(String text, Font font, Rectangle rect, Color fontcolor, Color backColor)
        {
            // Draws the text in black over a filled background and returns a new Bitmap that the
            // caller must dispose; ProcessPrint saves it and then disposes it.
            Graphics g;
            Bitmap bmp;

            StringFormat format = new StringFormat(StringFormatFlags.NoClip);
            // With an empty rectangle, the size is measured first on a throwaway 1×1 bitmap,
            // because Graphics needs an image to measure against.
            if (rect == Rectangle.Empty)
            {
                bmp = new Bitmap(1, 1);
                g = Graphics.FromImage(bmp);

                SizeF size = g.MeasureString(text, font, PointF.Empty, format);

                // The +1 covers the fraction lost by truncation, so a measured 300.6 × 812.4
                // becomes 301 × 813; the width is then capped at 450 pixels.
                int width = (int)size.Width + 1;
                if (width >= 450)
                {
                    width = 450;
                }
                int height = (int)size.Height + 1;

                rect = new Rectangle(0, 0, width, height);
                g.Dispose();
                bmp.Dispose();

                bmp = new Bitmap(width, height);
            }
            else
            {
                bmp = new Bitmap(rect.Width, rect.Height);
            }
            g = Graphics.FromImage(bmp);

            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            using (SolidBrush backBrush = new SolidBrush(backColor))
            {
                // Filling first gives the image backColor (white from ProcessPrint) instead of
                // transparent pixels outside the glyphs.
                g.FillRectangle(backBrush, rect);
            }

            // The layout rectangle is the full bitmap, and NoClip lets glyphs that reach the edge
            // be drawn instead of clipped.
            g.DrawString(text, font, Brushes.Black, rect, format);
            g.Dispose();
            format.Dispose();

            return bmp;
        }
        #endregion

    }
}
