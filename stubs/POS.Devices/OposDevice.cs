// Stand-in for the OPOS Common Control Objects' .NET interop: what every device does with its
// Open, ClaimDevice, DeviceEnabled, ReleaseDevice and Close, and the OPOS result codes. Not the
// real interop; the devices are not here.
namespace POS.Devices
{
    public abstract class OposDevice
    {
        public const int Success = 0, Closed = 101, NotClaimed = 103, Disabled = 105, Illegal = 106,
            NoFile = 109, Failure = 111, Timeout = 112, Extended = 114;

        protected string device = "";
        protected string errorString = "";
        bool opened, claimed, enabled;
        int result, resultExtended;

        public int ResultCode { get { return result; } }

        public int ResultCodeExtended { get { return result == Extended ? resultExtended : 0; } }

        public bool DeviceEnabled
        {
            get { return enabled; }
            set
            {
                if (value && !claimed)
                {
                    Done(NotClaimed, "not claimed");
                    return;
                }
                enabled = value;
                Done(Success);
            }
        }

        public int Open(string deviceName)
        {
            device = deviceName;
            opened = true;
            return Done(Success);
        }

        public int ClaimDevice(int timeout)
        {
            if (!opened)
            {
                return Done(Closed, "closed");
            }
            claimed = true;
            return Done(Success);
        }

        public int ReleaseDevice()
        {
            claimed = enabled = false;
            return Done(Success);
        }

        public int Close()
        {
            opened = claimed = enabled = false;
            return Done(Success);
        }

        /// <summary>Gives 105 and false while the device is not enabled.</summary>
        protected bool Ready()
        {
            if (!enabled)
            {
                Done(Disabled, "disabled");
            }
            return enabled;
        }

        protected int Done(int code, string reason = "", int extended = 0)
        {
            result = code;
            resultExtended = extended;
            errorString = code == Success ? "" : reason;
            return code;
        }
    }
}
