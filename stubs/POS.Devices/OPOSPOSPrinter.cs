// Stand-in for the OPOS interop's POS printer and the printer behind it: what it prints or is
// told goes to a process-wide journal, one entry each, starting with the opened device name.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace POS.Devices
{
    public enum OPOSPOSPrinterConstants
    {
        OPOS_SUCCESS = 0,
        PTR_S_RECEIPT = 2,
        PTR_PM_PAGE_MODE = 1,
        PTR_PM_PRINT_SAVE = 2,
        PTR_PM_NORMAL = 3,
        PTR_PM_CANCEL = 4,
        PTR_BM_ASIS = -11,
        PTR_BM_LEFT = -1,
        PTR_BM_CENTER = -2,
        PTR_BM_RIGHT = -3,
        PTR_BC_CENTER = -2,
        PTR_BC_TEXT_NONE = -11,
        PTR_BC_TEXT_BELOW = -13,
        PTR_BCS_QRCODE = 204,
        PTR_L_TOP = 1,
        PTR_TP_TRANSACTION = 11
    }

    public class OPOSPOSPrinter : OposDevice
    {
        static readonly List<string> journal = new List<string>();

        List<string> page;
        int recLineChars;
        string[] fields = new string[0];
        readonly Dictionary<int, string> bitmaps = new Dictionary<int, string>();

        /// <summary>A copy of everything the printers printed or were told, oldest first.</summary>
        public static string[] Journal
        {
            get { lock (journal) { return journal.ToArray(); } }
        }

        public string ErrorString { get { return errorString; } }

        public int RecLineChars
        {
            get { return recLineChars; }
            set
            {
                if (Ready())
                {
                    recLineChars = value;
                    Done(Success);
                }
            }
        }

        void Write(string entry)
        {
            lock (journal)
            {
                journal.Add(device + " " + entry.Replace("\u001b", "ESC"));
            }
        }

        public int PrintNormal(int station, string data)
        {
            if (!Ready())
            {
                return ResultCode;
            }
            if (page != null)
            {
                page.Add(data);
            }
            else
            {
                Write(data);
            }
            return Done(Success);
        }

        public int PageModePrint(int control)
        {
            if (!Ready())
            {
                return ResultCode;
            }
            OPOSPOSPrinterConstants mode = (OPOSPOSPrinterConstants)control;
            if ((mode == OPOSPOSPrinterConstants.PTR_PM_PRINT_SAVE || mode == OPOSPOSPrinterConstants.PTR_PM_NORMAL)
                && page != null)
            {
                string text = string.Join(" | ", page);
                foreach (KeyValuePair<int, string> bitmap in bitmaps)
                {
                    text = text.Replace("\u001b|" + bitmap.Key + "B", "[bitmap " + bitmap.Key + ": " + bitmap.Value + "]");
                }
                Write("page: " + text);
            }
            page = mode == OPOSPOSPrinterConstants.PTR_PM_PAGE_MODE || mode == OPOSPOSPrinterConstants.PTR_PM_PRINT_SAVE
                ? new List<string>() : null;
            return Done(Success);
        }

        /// <summary>Loads the picture, giving 109 when the file is missing and 111 when it is no picture.</summary>
        int Picture(string fileName, out string picture)
        {
            picture = null;
            if (!File.Exists(fileName))
            {
                return Done(NoFile, "no such file: " + fileName);
            }
            try
            {
                using (Bitmap bitmap = new Bitmap(fileName))
                {
                    picture = bitmap.Width + "x" + bitmap.Height + " " + fileName;
                }
                return Done(Success);
            }
            catch (ArgumentException)
            {
                return Done(Failure, "not a picture: " + fileName);
            }
        }

        /// <summary>
        /// PrintBitmap here only journals the picture's size and path and ignores width and
        /// alignment, whereas the OPOS printer prints the bitmap at that width and alignment.
        /// </summary>
        public int PrintBitmap(int station, string fileName, int width, int alignment)
        {
            string picture;
            if (Ready() && Picture(fileName, out picture) == Success)
            {
                Write("bitmap " + picture);
            }
            return ResultCode;
        }

        public int SetBitmap(int bitmapNumber, int station, string fileName, int width, int alignment)
        {
            string picture;
            if (Ready() && Picture(fileName, out picture) == Success)
            {
                bitmaps[bitmapNumber] = picture;
            }
            return ResultCode;
        }

        public int DirectIO(int command, ref int data, ref string text)
        {
            if (!Ready())
            {
                return ResultCode;
            }
            switch (command)
            {
                case 4:
                    try
                    {
                        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, text);
                        fields = XDocument.Load(path).Descendants("Field").Select(f => (string)f.Attribute("id")).ToArray();
                    }
                    catch (Exception e)
                    {
                        return Done(Failure, "layout: " + e.Message);
                    }
                    break;
                case 5:
                    text = string.Join(",", fields);
                    break;
                case 15:
                    text = "38";
                    break;
                default:
                    Write("DirectIO " + command + " " + data + " " + text);
                    break;
            }
            return Done(Success);
        }

        public int CheckHealth(int level)
        {
            // CheckHealth here runs no test and leaves CheckHealthText empty, whereas the OPOS
            // printer tests the device and describes the result in CheckHealthText.
            return Ready() ? Done(Success) : ResultCode;
        }

        // Only the printer's own test routine, which nothing calls, uses these.
        public int State { get { return 0; } }
        public string CheckHealthText { get { return ""; } }
        /// <summary>
        /// These do nothing and return 0, whereas the OPOS printer carries out the action each one
        /// names.
        /// </summary>
        public int CutPaper(int percentage) { return 0; }
        public int PrintBarCode(int station, string data, int symbology, int height, int width, int alignment, int textPosition) { return 0; }
        public int SetLogo(int location, string data) { return 0; }
        public int UpdateFirmware(string firmwareFileName) { return 0; }
        public int TransactionPrint(int station, int control) { return 0; }
        public int ClearOutput() { return 0; }
        public int ClearPrintArea() { return 0; }
    }
}
