/*
 * Exposes the shared BizCashDrawer through BizOposCashDrawerInterface, with no generated class
 * interface, for callers of that interface. Initialize must run first, because the other methods
 * use the object it fetches. The _bCashDrawer flag records whether Initialize succeeded, so Close
 * tears down only a device that was brought up.
 */
using System.Runtime.InteropServices;

namespace Ixnenor.NORMELOR.MilaTor
{
    [ClassInterface(ClassInterfaceType.None)]
    public class BizOposCashDrawer : BizOposCashDrawerInterface
    {
        BizCashDrawer _cashDrawer;

        /// <summary>
        /// True only after an Initialize whose LastResult was 0.
        /// </summary>
        bool _bCashDrawer;

        public void Initialize()
        {
            _bCashDrawer = false;
            _cashDrawer = BizCashDrawer.GetInstance();

            // Success is judged from LastResult, the result of the step that stopped Initialize
            // or of the last one.
            _cashDrawer.Initialize();

            if (_cashDrawer.LastResult == 0)
            {
                _bCashDrawer = true;
            }
        }

        public void SetLog(bool bEnable)
        {
            if (_cashDrawer != null)
            {
                _cashDrawer.LogEnable = bEnable;
            }
        }

        public void OpenDrawer()
        {
            _cashDrawer.OpenDrawer();
        }

        public bool DrawerOpened()
        {
            return _cashDrawer.DrawerOpened();
        }

        public void Close()
        {
            if (_bCashDrawer)
            {
                _cashDrawer.Dispose();
            }

            // When Dispose ran, the flag is cleared only if its final step left LastResult 0. When
            // Dispose was skipped, LastResult still holds an earlier result.
            if (_cashDrawer.LastResult == 0)
            {
                _bCashDrawer = false;
            }
        }

        public int GetLastResult()
        {
            return _cashDrawer.LastResult;
        }

        public void OpenDrawer(int beep_time_out, int beep_frequency, int beep_duration, int beep_delay)
        {
            _cashDrawer.OpenDrawer(beep_time_out, beep_frequency, beep_duration, beep_delay);
        }
    }
}
