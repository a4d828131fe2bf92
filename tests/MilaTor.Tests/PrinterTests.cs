using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Ixnenor.NORMELOR.MilaTor;
using POS.Devices;
using Xunit;

namespace MilaTor.Tests
{
    public class PrinterTests
    {
        static BizOposPrinter Printer()
        {
            BizOposPrinter printer = new BizOposPrinter();
            printer.Initialize();
            return printer;
        }

        /// <summary>Polls the stand-in's journal for a few seconds until it holds a new entry that starts so.</summary>
        static string WaitFor(int since, string start)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 10000)
            {
                // Skip(since) drops entries older than the test's mark; the first newer entry with
                // the prefix is returned, even if more follow.
                string entry = OPOSPOSPrinter.Journal.Skip(since).FirstOrDefault(e => e.StartsWith(start));
                if (entry != null)
                {
                    return entry;
                }
                System.Threading.Thread.Sleep(50);
            }
            throw new TimeoutException("nothing printed that starts with " + start);
        }

        static string[] Since(int since)
        {
            return OPOSPOSPrinter.Journal.Skip(since).ToArray();
        }

        static int Height(string bitmapEntry)
        {
            // A bitmap entry reads "<device> bitmap <W>x<H> <path>", so the third word is the
            // size: "IxnenorPOSPrinter1 bitmap 120x80 a.bmp" gives a height of 80.
            return int.Parse(bitmapEntry.Split(' ')[2].Split('x')[1]);
        }

        static int Width(string bitmapEntry)
        {
            return int.Parse(bitmapEntry.Split(' ')[2].Split('x')[0]);
        }

        static string Picture(int width, int height)
        {
            string file = Path.Combine(Path.GetTempPath(), "milator" + width + "x" + height + ".bmp");
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                bitmap.Save(file);
            }
            return file;
        }

        static string Layout(params int[] fields)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<Label>" + string.Concat(fields.Select(f => "<Field id=\"" + f + "\"/>")) + "</Label>");
            return file;
        }

        [Fact]
        public void PrintsBufferedAndDirectTextAsOneTicket()
        {
            BizOposPrinter printer = Printer();
            int since = OPOSPOSPrinter.Journal.Length;
            printer.BeginPrint();
            printer.PrePrintText("Brezel 1,02", 42);
            printer.BeginPrint();
            // The second BeginPrint is expected to print the one buffered line as a ticket, and
            // its height is the baseline for the two-line ticket below.
            int oneLine = Height(WaitFor(since, "IxnenorPOSPrinter1 bitmap"));

            since = OPOSPOSPrinter.Journal.Length;
            printer.PrePrintText("Brezel 1,02", 42);
            printer.PrintText("Summe 1,02");
            string ticket = WaitFor(since, "IxnenorPOSPrinter1 bitmap");
            // PrePrintText buffers a line and PrintText prints it together with its own line as
            // one ticket. That ticket must be taller than the one-line ticket and must leave the
            // buffer empty.
            Assert.True(Height(ticket) > oneLine, ticket);
            Assert.Equal("", BizPrinter.GetInstance().GetPrePrinterBuffer());
        }

        [Fact]
        public unsafe void QueuesTicketsFromTextFilesAndPointers()
        {
            Printer();
            BizPrinter printer = BizPrinter.GetInstance();
            int since = OPOSPOSPrinter.Journal.Length;
            // A ticket text file that does not exist gives 1.
            Assert.Equal(1, printer.BeginPrint("no such ticket.txt", BizPrinter.Aligenment.LEFT));

            string ticket = Path.GetTempFileName();
            File.WriteAllText(ticket, "Kundenbeleg\n");
            // The pointer overloads take a NUL-terminated byte string in the default encoding,
            // hence the "\0" appended before pinning with fixed.
            fixed (byte* path = Encoding.Default.GetBytes(ticket + "\0"))
            {
                Assert.Equal(0, printer.PintTextFileBitmap(path, 0));
            }
            WaitFor(since, "IxnenorPOSPrinter1 bitmap");
            Assert.Single(Since(since));

            fixed (byte* text = Encoding.Default.GetBytes("Brezel\r\n\0"))
            {
                Assert.Equal(0, printer.PrintText(text, 42));
            }
            Assert.Equal("Brezel" + Environment.NewLine, printer.GetPrePrinterBuffer());
            fixed (byte* text = Encoding.Default.GetBytes("Summe\r\n1,02\0"))
            {
                printer.PrintText(text, 42);
            }
            // Only a trailing line break is replaced by Environment.NewLine: "Brezel\r\n" became
            // "Brezel" plus NewLine, while "Summe\r\n1,02" keeps its inner \r\n and gains a
            // NewLine.
            Assert.Equal("Brezel" + Environment.NewLine + "Summe\r\n1,02" + Environment.NewLine, printer.GetPrePrinterBuffer());
            printer.ClearPrePrintBuffer();
            Assert.Equal("", printer.GetPrePrinterBuffer());
            // A ticket that fails to print leaves the queue, so the next one still prints.
            printer.KHPrintText(null, BizPrinter.Aligenment.LEFT);
            Assert.Equal(0, printer.KHPrintText("Summe", BizPrinter.Aligenment.RIGHT));
            // since + 1 skips the text-file ticket, so only the Summe ticket can end the wait.
            WaitFor(since + 1, "IxnenorPOSPrinter1 bitmap");
        }

        [Fact]
        public unsafe void PrintsBitmaps()
        {
            BizOposPrinter printer = Printer();
            int since = OPOSPOSPrinter.Journal.Length;
            printer.PrintTicketBitmap(Picture(120, 80), 0, 0);
            Assert.StartsWith("IxnenorPOSPrinter1 bitmap 120x80 ", Since(since).Single());

            string picture = Picture(60, 40);
            fixed (byte* path = Encoding.Default.GetBytes(picture + "\0"))
            {
                BizPrinter.GetInstance().printBitmap(path, 60, -2);
                BizPrinter.GetInstance().PrintBitmap(path);
            }
            // since + 1 skips the 120x80 entry; printBitmap and PrintBitmap with the same path
            // each add one 60x40 entry.
            Assert.Equal(2, Since(since + 1).Count(e => e == "IxnenorPOSPrinter1 bitmap 60x40 " + picture));
            Assert.Equal(0, printer.GetLastResult());

            BizPrinter.GetInstance().PrintBitmap("no such picture.bmp", 0, 0);
            Assert.Equal(OposDevice.NoFile, printer.GetResultCode());
            Assert.NotEqual("", printer.ErrorString());
        }

        [Fact]
        public void PrintsAPictureOnALabel()
        {
            BizOposPrinter printer = Printer();
            string picture = Picture(200, 100);
            int since = OPOSPOSPrinter.Journal.Length;
            printer.SetLabelPrintBLDXml(Layout(51));
            printer.PrintLabelBitmap(picture);
            Assert.Equal("IxnenorPOSPrinter1 page: ^[51;[bitmap 1: 200x100 " + picture + "]", Since(since).Single());

            since = OPOSPOSPrinter.Journal.Length;
            BizPrinter.GetInstance().PrintImageOnLabel(picture, true);
            Assert.Equal("IxnenorPOSPrinter1 page: ^[51;[bitmap 1: 200x100 " + picture + "]", Since(since).Single());

            printer.SetLabelPrintBLDXml("no such layout.xml");
            Assert.Equal(OposDevice.Failure, printer.GetLastResult());
        }

        [Fact]
        public void PrintsAPriceLabel()
        {
            Printer();
            BizPrinter printer = BizPrinter.GetInstance();
            Product product = new Product("4711", "Emmentaler", "Emm.", "400638133393", "1", "kg", "", "", "", 0.475, 12.99, "", "13.12.26");
            printer.SetLabelLayout(Layout(1, 5, 7, 27, 73, 31));
            int since = OPOSPOSPrinter.Journal.Length;
            printer.PrintLabel(product);
            // Fields appear in layout order: 1 is the weight 0.475, 5 the price 12.99/kg, 7 the
            // total 0.475 × 12.99 = 6.17025 rounded to 6.17, 27 the date, 73 the name and 31 the
            // barcode number, the last two behind escape sequences.
            Assert.Equal("IxnenorPOSPrinter1 page: ^[1; 0.475 | ^[5; 12.99/kg | ^[7; 6.17 | ^[27; 13.12.26 | "
                + "^[73; ESC|45fTEmmentaler | ^[31;ESC|*34Rs104h000w000a-2t-13d400638133393e", Since(since).Single());

            printer.SetLabelLayout(Layout());
            since = OPOSPOSPrinter.Journal.Length;
            printer.PrintLabel(product);
            // A layout with no fields prints no page at all.
            Assert.Empty(Since(since));
        }

        [Fact]
        public void SendsPrinterSettings()
        {
            BizOposPrinter printer = Printer();
            printer.SetLog(false);
            int since = OPOSPOSPrinter.Journal.Length;
            printer.SetPaperWidth(58);
            printer.SetPaperType(12);
            printer.SetPaperType(3);
            printer.SetPrinterMode(2);
            printer.SetPrinterMode(3);
            printer.SetLearningMode();
            printer.PrinterFeed();
            BizPrinter.GetInstance().SetReversingDistance();
            Assert.Equal(new[] { "38 464", "49 12", "19 2", "1 0", "25 0", "23 80" },
                Since(since).Select(e => e.Substring("IxnenorPOSPrinter1 DirectIO ".Length).Trim()));

            BizPrinter.GetInstance().CheckPrinterHeadTemperature();
            Assert.Equal("Check the printer head temperature:38", BizPrinter.GetInstance().SysInfo);
            BizPrinter.GetInstance().CheckHealth();
            Assert.Equal(0, printer.GetLastResult());
            Assert.Equal("", printer.ErrorString());
            BizPrinter.GetInstance().PrintNormal("Kundenbeleg");
            BizPrinter.GetInstance().PrintRecLineChars(1, 42);
            Assert.Equal(0, printer.GetResultCode());

            printer.Close();
            Assert.Equal(0, printer.GetLastResult());
            Assert.Equal(OposDevice.Disabled, BizPrinter.GetInstance().SetReversingDistance());
        }

        [Fact]
        public void EachOfTwoPrintersPrintsItsOwnTickets()
        {
            BizDualPrinter dual = BizDualPrinter.GetInstance();
            dual.Printer1.Initialize();
            dual.Printer2.Initialize();
            int since = OPOSPOSPrinter.Journal.Length;
            dual.Printer2.PrintText("Kasse 2", 42);
            WaitFor(since, "IxnenorPOSPrinter2 bitmap");
            // Each printer journals under its own device name, so a print on Printer2 must not
            // produce any IxnenorPOSPrinter1 entry.
            Assert.DoesNotContain(Since(since), e => e.StartsWith("IxnenorPOSPrinter1"));

            since = OPOSPOSPrinter.Journal.Length;
            for (int k = 0; k < 3; k++)
            {
                dual.Printer1.PrintText("1", 42);
                dual.Printer2.PrintText("Kasse zwei, ein langer Bon " + k, 42);
            }
            Stopwatch watch = Stopwatch.StartNew();
            while (Since(since).Count(e => e.Contains(" bitmap ")) < 6 && watch.ElapsedMilliseconds < 15000)
            {
                System.Threading.Thread.Sleep(50);
            }
            int[] widths1 = Since(since).Where(e => e.StartsWith("IxnenorPOSPrinter1 bitmap")).Select(Width).ToArray();
            int[] widths2 = Since(since).Where(e => e.StartsWith("IxnenorPOSPrinter2 bitmap")).Select(Width).ToArray();
            Assert.Equal(3, widths1.Length);
            Assert.Equal(3, widths2.Length);
            // Printer1 prints "1" and Printer2 prints long text, so every Printer1 ticket must be
            // narrower than every Printer2 ticket; any mix-up of texts between the printers breaks
            // this.
            Assert.True(widths1.Max() < widths2.Min(), string.Join(" ", widths1) + " / " + string.Join(" ", widths2));
        }
    }
}
