/*
 * Wraps one OPOS cash drawer control as a single shared object that is created on first request. A
 * caller gets it with GetInstance and must call Initialize before the drawer methods, because
 * those read the control that Initialize creates. Initialize opens, claims and enables the device
 * named by DEVICE_NAME, and Dispose (or Close) reverses those steps; after Dispose, Initialize can
 * run again on the same object. Every operation keeps the text of its steps in _sysInfo and its
 * result code in _lastRes. When LogEnable is true, that text is written to the cash drawer log
 * through LogManager.
 */
using System;
using POS.Devices;

namespace Ixnenor.NORMELOR.MilaTor
{
    public class BizCashDrawer : IDisposable
    {
        /// <summary>
        /// Created by the first GetInstance call and returned to every later caller, so all callers
        /// share one device session and its state.
        /// </summary>
        private static BizCashDrawer instance;

        /// <summary>
        /// Null until the first Initialize. ResultCode, ResultCodeExtended, DrawerOpened and the
        /// OpenDrawer overloads read it without a check.
        /// </summary>
        OPOSCashDrawer _cashDrawer;
        int _lastRes;
        /// <summary>
        /// Each operation starts it with "=" and appends its later steps with "+=", so it describes
        /// only the latest operation.
        /// </summary>
        string _sysInfo;
        bool _logEnable;
        bool _bInit;

        LogManager _logManager;

        private const string DEVICE_NAME = "IxnenorCashDrawer1";

        /// <summary>
        /// Read live from the control, so it gives the outcome of the most recent call on the
        /// device, which can differ from LastResult.
        /// </summary>
        public int ResultCode
        {
            get
            {
                return _cashDrawer.ResultCode;
            }
        }

        public int ResultCodeExtended
        {
            get { return _cashDrawer.ResultCodeExtended; }
        }

        public int LastResult
        {
            get
            {
                return _lastRes;
            }
        }

        public string SysInfo
        {
            get
            {
                return _sysInfo;
            }
        }

        public bool LogEnable
        {
            get
            {
                return _logEnable;
            }
            set
            {
                _logEnable = value;
            }
        }

        /// <summary>
        /// Returns false before the first Initialize instead of reading an absent control.
        /// </summary>
        public bool DeviceEnabled
        {
            get
            {
                if (_cashDrawer == null)
                    return false;
                return _cashDrawer.DeviceEnabled;
            }
        }

        public bool IsInit
        {
            get { return _bInit; }
        }

        public static BizCashDrawer GetInstance()
        {
            if (instance == null)
            {
                instance = new BizCashDrawer();
            }

            return instance;
        }

        /// <summary>
        /// Does not touch the device, and logging starts off; only Initialize connects to the
        /// drawer.
        /// </summary>
        private BizCashDrawer()
        {
            _sysInfo = "New CashDrawer:";
            _logEnable = false;
            _bInit = false;

            _logManager = LogManager.GetInstance();
        }

        /// <summary>
        /// Closes a device opened before, then runs Open, ClaimDevice and DeviceEnabled in that
        /// order, stopping at the first nonzero ResultCode and returning it; LastResult holds the
        /// same. IsInit becomes true only when every step succeeds. Returns 254 if any step throws.
        /// </summary>
        public int Initialize()
        {
            int nRet = BizScale.BIZ_OPOS_EXCEPTION;

            try
            {
                // Reinitializing tears down the previous session first and clears IsInit. Dispose
                // catches its own exceptions, so a failed teardown does not stop the new Open.
                if (_cashDrawer != null)
                {
                    Dispose();
                }
                _cashDrawer = new OPOSCashDrawerClass();
                _lastRes = _cashDrawer.Open(DEVICE_NAME);

                // Starting the trace here means the log written on an early return holds every
                // step of this attempt, up to the one that failed.
                _sysInfo = "Open CashDrawer Logical Object:" + _cashDrawer.ResultCode.ToString() + "\n";

                if (_cashDrawer.ResultCode != 0)
                {
                    if (_logEnable)
                    {
                        _logManager.WriteLog(LogManager.LogFile.CashDrawer, _sysInfo);
                    }

                    return _cashDrawer.ResultCode;
                }

                // Under OPOS the claim timeout is in milliseconds, so this waits up to one second
                // for another holder to release the device.
                _lastRes = _cashDrawer.ClaimDevice(1000);

                _sysInfo += "Claim CashDrawer:" + _cashDrawer.ResultCode.ToString() + "\n";

                if (_cashDrawer.ResultCode != 0)
                {
                    if (_logEnable)
                    {
                        _logManager.WriteLog(LogManager.LogFile.CashDrawer, _sysInfo);
                    }

                    return _cashDrawer.ResultCode;
                }

                // Enabling is a property set with no return value, so its outcome is read back
                // from ResultCode.
                _cashDrawer.DeviceEnabled = true;
                _lastRes = _cashDrawer.ResultCode;

                _sysInfo += "Enable CashDrawer:" + _cashDrawer.ResultCode.ToString() + "\n";

                // Written whether enabling succeeded or not, because the trace already ends with
                // the enable result.
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.CashDrawer, _sysInfo);
                }

                if (_cashDrawer.ResultCode == 0)
                {
                    _bInit = true;
                }

                return _cashDrawer.ResultCode;
            }
            catch (Exception e)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.CashDrawer, "Init Cashdrawer:" + e.Message + "\n");
                }
                // Only this path stores the exception code in LastResult. IsInit stays false
                // because it is set only on full success.
                _lastRes = nRet;

                return nRet;
            }
        }

        /// <summary>
        /// Sets _sysInfo as a side effect, and reads the property again for the value it returns.
        /// </summary>
        public bool DrawerOpened()
        {
            if (_cashDrawer.DrawerOpened)
            {
                _sysInfo = "Drawer is opened.\n";
            }
            else
            {
                _sysInfo = "Drawer is closed\n";
            }

            return _cashDrawer.DrawerOpened;
        }

        /// <summary>
        /// Skips OpenDrawer when the drawer already reports open. Returns ResultCodeExtended when
        /// there is one, else ResultCode, and 254 on an exception.
        /// </summary>
        public int OpenDrawer()
        {
            int nRet = BizScale.BIZ_OPOS_EXCEPTION;

            try
            {
                if (_cashDrawer.DrawerOpened == false)
                {
                    // The code shown here comes from whatever call last ran on the device, not
                    // from OpenDrawer, which has not run yet.
                    _sysInfo = "Open Drawer" + _cashDrawer.ResultCode.ToString() + "\n";

                    _lastRes = _cashDrawer.OpenDrawer();

                    _sysInfo += "OpenDrawer finished: " + _lastRes.ToString() + "ResultCode:" + _cashDrawer.ResultCode.ToString() + " CodeExtend:" + _cashDrawer.ResultCodeExtended.ToString() + "\n";
                }
                else
                {
                    // LastResult is left unchanged on this branch, so it still holds the result of
                    // an earlier operation.
                    _sysInfo = "Drawer is open";
                }

                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.CashDrawer, _sysInfo);
                }

                // For example, with ResultCodeExtended 0 and ResultCode 0 it returns 0; if an
                // OpenDrawer failure leaves ResultCodeExtended nonzero, that value is returned
                // instead of ResultCode.
                return _cashDrawer.ResultCodeExtended != 0 ? _cashDrawer.ResultCodeExtended : _cashDrawer.ResultCode;
            }
            catch (Exception e)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.CashDrawer, "OpenDrawer:" + e.Message + "\n");
                }

                // Unlike Initialize, this does not update LastResult, so it keeps its earlier
                // value.
                return nRet;
            }

        }

        /// <summary>
        /// Opens the drawer and, only if OpenDrawer returned 0, calls WaitForDrawerClose with the
        /// beep settings. Under OPOS that call blocks until the drawer is closed. There is no
        /// try/catch, so exceptions reach the caller.
        /// </summary>
        public int OpenDrawer(int beepTimeout, int beepFrequency, int beepDuration, int beepDelay)
        {

            if (_cashDrawer.DrawerOpened == false)
            {
                _sysInfo = "Open Drawer" + _cashDrawer.ResultCode.ToString() + "\n";

                _lastRes = _cashDrawer.OpenDrawer();

	            if (_lastRes == 0)
                {
                  _lastRes = _cashDrawer.WaitForDrawerClose(beepTimeout, beepFrequency, beepDuration, beepDelay);
                }
            }
            else
            {
                _sysInfo = "Drawer is open";
            }

            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.CashDrawer, _sysInfo);
            }

            // Returns the code of the last device call, which is WaitForDrawerClose when it ran,
            // rather than LastResult.
            return _cashDrawer.ResultCode;
        }

        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// Tears down in reverse order: disable, release, close. At the first nonzero ResultCode it
        /// closes the device at once, which also releases it. IsInit is false afterwards.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _bInit = false;
                // If Initialize never ran, _cashDrawer is null and this throws. The catch below
                // only logs it.
                _cashDrawer.DeviceEnabled = false;
                _sysInfo = "Disable CashDrawer:"+_cashDrawer.ResultCode+"\n";

                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.CashDrawer, _sysInfo);
                }

                // A failed disable skips ReleaseDevice and closes at once. LastResult then holds
                // the Close result, not the disable error.
                if (_cashDrawer.ResultCode != 0)
                {
                    _lastRes = _cashDrawer.Close();
                    return;
                }
                _cashDrawer.ReleaseDevice();

                _sysInfo += "Release CashDrawer:"+_cashDrawer.ResultCode+"\n";
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.CashDrawer, _sysInfo);
                }

                if (_cashDrawer.ResultCode != 0)
                {
                    _lastRes = _cashDrawer.Close();
                    return;
                }
                // On this path only, the close result is appended to the trace and logged.
                _lastRes = _cashDrawer.Close();

                _sysInfo += "Close CashDrawer:"+_lastRes+"\n";
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.CashDrawer, _sysInfo);
                }
            }
            catch (Exception e)
            {
                // Exceptions are not rethrown, and LastResult keeps whatever the last completed
                // step stored.
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.CashDrawer, "Dispose:" + e.Message + "\n");
                }
            }

        }
    }
}
