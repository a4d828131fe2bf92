// A sale at the counter, as a point-of-sale program does it: weigh the goods, print their price
// label and the receipt, open the cash drawer. The devices are the stand-ins in stubs/POS.Devices.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Ixnenor.NORMELOR.MilaTor;
using POS.Devices;

namespace Example
{
    static class Program
    {
        static int Main(string[] args)
        {
            int grams;
            double pricePerKg;
            // Both arguments must parse, or the usage is printed and the exit code is 1. The price
            // is read with the invariant culture, so "475 12.99" gives 475 g at 12.99 per kg under
            // any locale.
            if (args.Length != 2 || !int.TryParse(args[0], out grams)
                || !double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out pricePerKg))
            {
                Console.WriteLine("usage: mono Example.exe <grams on the scale> <price per kg>");
                return 1;
            }

            OPOSScaleClass.Platter = grams;
            BizOposScale scale = new BizOposScale();
            scale.Initialize();
            scale.SetPrice(pricePerKg);
            Console.WriteLine("ReadWeight: " + scale.ReadWeight() + " g");
            double weight;
            int state;
            scale.GetCurrentWeightAndState(out weight, out state);
            Console.WriteLine("weight " + weight + " kg, state " + state);

            BizOposPrinter printer = new BizOposPrinter();
            printer.Initialize();
            BizPrinter.GetInstance().SetLabelLayout("PriceLabel.xml");
            BizPrinter.GetInstance().PrintLabel(new Product("4711", "Emmentaler", "Emm.", "400638133393", "1", "kg", "",
                "", "", weight, pricePerKg, "", DateTime.Now.ToString("dd.MM.yy")));
            // The journal length before printing lets the loop below look only at entries added
            // after it. The loop polls every 50 ms and gives up after 10 s.
            int printed = OPOSPOSPrinter.Journal.Length;
            printer.PrePrintText("Emmentaler " + weight + " kg", 42);
            // Rounded to cents: 0.475 kg at 12.99 per kg is 6.17025, printed as 6.17.
            printer.PrintText("Summe " + Math.Round(weight * pricePerKg, 2));
            Stopwatch watch = Stopwatch.StartNew();
            while (!OPOSPOSPrinter.Journal.Skip(printed).Any() && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(50);
            }

            BizOposCashDrawer drawer = new BizOposCashDrawer();
            drawer.Initialize();
            drawer.OpenDrawer(1000, 500, 100, 100);
            Console.WriteLine("after open and wait, drawer open: " + drawer.DrawerOpened());
            drawer.OpenDrawer();
            Console.WriteLine("after open, drawer open: " + drawer.DrawerOpened());

            scale.Close();
            printer.Close();
            drawer.Close();
            Console.WriteLine("printer journal:");
            foreach (string entry in OPOSPOSPrinter.Journal)
            {
                Console.WriteLine("  " + entry);
            }
            return 0;
        }
    }
}
