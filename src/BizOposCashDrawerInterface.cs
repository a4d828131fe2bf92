/*
 * Contract for a cash drawer: set it up, switch logging, open it with or without beep settings,
 * check if open, close, read results.
 */
using System;

using POS.Devices;

namespace Ixnenor.NORMELOR.MilaTor
{
    public interface BizOposCashDrawerInterface
    {
        void Initialize();
        void SetLog(bool bEnable);
        void OpenDrawer();
        Boolean DrawerOpened();
        void OpenDrawer(int beep_time_out, int beep_frequency, int beep_duration,int beep_delay);
        void Close();
        int GetLastResult();
    }
}
