// Stand-in for the OPOS interop's scale and the weighing scale behind it: the goods on the
// platter are the static Platter weight in grams, its only input; capacity 15 kg.
using System.Globalization;

namespace POS.Devices
{
    public interface OPOSScale
    {
        int ResultCode { get; }
        int ResultCodeExtended { get; }
        bool DeviceEnabled { get; set; }
        bool ZeroValid { get; set; }
        int ScaleLiveWeight { get; }
        int TareWeight { get; set; }
        decimal UnitPrice { get; set; }
        int Open(string deviceName);
        int ClaimDevice(int timeout);
        int ReleaseDevice();
        int Close();
        int DirectIO(int command, ref int data, ref string text);
        int ReadWeight(out int weightData, int timeout);
        int ZeroScale();
    }

    public class OPOSScaleClass : OposDevice, OPOSScale
    {
        /// <summary>Grams on the platter.</summary>
        public static int Platter;

        const int Capacity = 15000, Underflow = 10025, Overflow = 10024;

        int zero, tare, lastNet;
        bool zeroValid;
        decimal unitPrice;

        int Net { get { return Platter - zero - tare; } }

        public int ScaleLiveWeight { get { return Net; } }

        public int TareWeight
        {
            get { return tare; }
            set { if (Ready()) { tare = value; Done(Success); } }
        }

        public bool ZeroValid
        {
            get { return zeroValid; }
            set { if (Ready()) { zeroValid = value; Done(Success); } }
        }

        public decimal UnitPrice
        {
            get { return unitPrice; }
            set { if (Ready()) { unitPrice = value; Done(Success); } }
        }

        public int ZeroScale()
        {
            if (!Ready())
            {
                return ResultCode;
            }
            zero = Platter;
            tare = 0;
            return Done(Success);
        }

        /// <summary>
        /// ReadWeight here answers at once and ignores both the timeout and ZeroValid, so a zero
        /// weight gives 112 even when ZeroValid is true. The OPOS scale instead waits up to the
        /// timeout for a stable weight and, with ZeroValid true, reports zero as a valid weight.
        /// </summary>
        public int ReadWeight(out int weightData, int timeout)
        {
            weightData = 0;
            if (!Ready())
            {
                return ResultCode;
            }
            weightData = Net;
            return Done(Net != 0 ? Success : Timeout, "no weight");
        }

        /// <summary>17 initialises, 18 takes the price calculation mode, 800 gives "state|unit|tare|net".</summary>
        public int DirectIO(int command, ref int data, ref string text)
        {
            if (!Ready())
            {
                return ResultCode;
            }
            switch (command)
            {
                case 17:
                    return Done(Success);
                case 18:
                    return Done(text == "0" || text == "1" || text == "2" ? Success : Illegal, "price calculation mode");
                case 800:
                    int gross = Platter - zero;
                    if (gross < 0 || gross > Capacity)
                    {
                        return Done(Extended, "out of range", gross < 0 ? Underflow : Overflow);
                    }
                    int state = Net == 0 ? 3 : Net != lastNet ? 4 : 0;
                    lastNet = Net;
                    text = string.Format(CultureInfo.InvariantCulture, "{0}|2|{1:0.000}|{2:0.000}", state, tare / 1000m, Net / 1000m);
                    return Done(Success);
                default:
                    return Done(Illegal, "unknown command");
            }
        }
    }
}
