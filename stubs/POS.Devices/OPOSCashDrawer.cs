// Stand-in for the OPOS interop's cash drawer and the drawer behind it: it starts shut, and the
// cashier shuts it as soon as the program waits for that.
namespace POS.Devices
{
    public interface OPOSCashDrawer
    {
        int ResultCode { get; }
        int ResultCodeExtended { get; }
        bool DeviceEnabled { get; set; }
        bool DrawerOpened { get; }
        int Open(string deviceName);
        int ClaimDevice(int timeout);
        int ReleaseDevice();
        int Close();
        int OpenDrawer();
        int WaitForDrawerClose(int beepTimeout, int beepFrequency, int beepDuration, int beepDelay);
    }

    public class OPOSCashDrawerClass : OposDevice, OPOSCashDrawer
    {
        bool drawerOpened;

        public bool DrawerOpened { get { return drawerOpened; } }

        public int OpenDrawer()
        {
            if (!Ready())
            {
                return ResultCode;
            }
            drawerOpened = true;
            return Done(Success);
        }

        public int WaitForDrawerClose(int beepTimeout, int beepFrequency, int beepDuration, int beepDelay)
        {
            if (!Ready())
            {
                return ResultCode;
            }
            drawerOpened = false;
            return Done(Success);
        }
    }
}
