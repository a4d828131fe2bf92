/*
 * Wraps one OPOS scale, opened under a fixed device name, behind a lazily created single instance
 * that logs through the shared LogManager whenever LogEnable is set. Initilize must run first: it
 * creates, opens, claims and enables the device and sends the price mode, and most other members
 * use _scale with no null check. Weight and state reads send DirectIO command 800, split its reply
 * on '|' and index the fields by ScaleCurrentStatusIndex, while underflow and overflow are
 * recognised from ResultCodeExtended. The last weight, state and a stability counter live in
 * fields, so successive polls depend on each other. Close and Dispose disable, release and close
 * the device.
 */
using System;


namespace Ixnenor.NORMELOR.MilaTor
{
    public class BizScale : IDisposable
    {
        /// <summary>
        /// Positions of the fields in the '|'-separated reply of DirectIO 800, so NET_WEIGHT = 3
        /// selects the fourth field, e.g. "0|1|0.10|1.25" gives net weight 1.25.
        /// </summary>
        public enum ScaleCurrentStatusIndex
        {
            STATE = 0,
            WEIGHT_UNIT = 1,
            TARE = 2,
            NET_WEIGHT = 3
        }
        /// <summary>
        /// Null until Initilize runs; each Initilize disposes the previous device and builds a new
        /// one.
        /// </summary>
        private POS.Devices.OPOSScale _scale; 
        private const string DEVICE_NAME = "IxnenorScale1";

        /// <summary>
        /// ResultCodeExtended values for out-of-range weight; GetCurrentScaleStatusValue returns
        /// them as the value itself, so GetCurrentWeight can hand back 10025 or 10024 in place of a
        /// weight.
        /// </summary>
        public const int WEIGHT_UNDERFLOW = 10025;
        public const int WEIGHT_OVERFLOW = 10024;

        /// <summary>
        /// The weight, -999, that the weight readers give for an underload.
        /// </summary>
        public static readonly decimal UNDERLOAD_INFO_VALUE = -999;

        public const int SCAL_PCM_SELF_SERVICE = 0; // Customer operated
        public const int SCAL_PCM_PRICE_LABELING = 1; // Employee operated for pricing
        public const int SCAL_PCM_OPERATOR = 2; // Employee operated for system

        /// <summary>
        /// Codes of this wrapper, not OPOS codes: PARAMETER_ERROR comes from
        /// SetPriceCalculationMode on a mode outside 0..2, and BIZ_OPOS_EXCEPTION is returned where
        /// an exception was caught, including as the weight from GetCurrentWeight and LiveWeight.
        /// </summary>
        public const int PARAMETER_ERROR = 255;
        public const int BIZ_OPOS_OK = 240;
        public const int BIZ_OPOS_EXCEPTION = 254;

        /// <summary>
        /// Return value of the most recent OPOS call made here (Open, ClaimDevice, DirectIO,
        /// ReadWeight, ZeroScale, ReleaseDevice or Close), exposed as LastResult.
        /// </summary>
        private int _lastRes;
        /// <summary>
        /// -1 marks that no mode has been stored; Initilize and SetPriceCalculationMode store the
        /// mode they send with DirectIO 18.
        /// </summary>
        private int _priceCalculationMode = -1;
        private int _weightCount = 0;
        /// <summary>
        /// Result text of the last operation; Initilize and SetPriceCalculationMode append to it,
        /// most other methods overwrite it, and GetCurrentWeightUnit and GetCurrentTare log
        /// whatever the status read left here.
        /// </summary>
        private string _sysInfo;
        private bool _logEnable;
        /// <summary>
        /// Last net weight seen by polling; both GetCurrentWeightAndState overloads compare against
        /// _weight, while GetCurrentScaleState compares against _weightPrevious.
        /// </summary>
        private double _weight = 0.0D;
        private double _weightPrevious = 0.0D;
        private LogManager _logManager;
        private static BizScale instance = null;
        /// <summary>
        /// Creates the single instance on first call; the constructor opens no device, so Initilize
        /// is still needed before any device access.
        /// </summary>
        public static BizScale GetInstance()
        {
            if (instance == null)
            {
                instance = new BizScale();
            }
            return instance;
        }
        /// <summary>
        /// Private so instances come only from GetInstance; logging starts off and IsInit starts
        /// false.
        /// </summary>
        private BizScale()
        {
            _sysInfo = "\nNew Scale:\n";
            _logEnable = false;
            _bInit = false;
            _logManager = LogManager.GetInstance();
        }
        /// <summary>
        /// Passes through the device's last OPOS result code; reading it before Initilize throws
        /// NullReferenceException because _scale is null.
        /// </summary>
        public int ResultCode
        {
            get
            {
                return _scale.ResultCode;
            }
        }

        public int ResultCodeExtended
        {
            get
            {
                return _scale.ResultCodeExtended;
            }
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
        /// True only once Initilize has run to its end without an exception; Dispose sets it back
        /// to false.
        /// </summary>
        public bool IsInit
        {
            get
            {
                return _bInit;
            }
        }

        public bool ZeroValid
        {
            get
            {
                return _scale.ZeroValid;
            }
            set
            {
                _scale.ZeroValid = value;
            }
        }
        /// <summary>
        /// Returns the live weight, but 0 when the read leaves a nonzero ResultCode and
        /// BIZ_OPOS_EXCEPTION (254) when it throws, so 0 and 254 can both appear where no valid
        /// weight was read.
        /// </summary>
        public int LiveWeight
        {
            get
            {
                try
                {
                    int value = _scale.ScaleLiveWeight;
                    if (_scale.ResultCode != 0)
                    {
                        value = 0;
                    }
                    // ScaleLiveWeight is read a second time for the log text, so the logged value
                    // comes from a separate read of the device.
                    _sysInfo = "Get Scale LiveWeight ResultCode:" + _scale.ResultCode + "LiveWeight:" + _scale.ScaleLiveWeight.ToString() + "\n";
                    if (_logEnable)
                    {
                        _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
                    }
                    return value;
                }
                catch (Exception ex)
                {
                    if (_logEnable)
                    {
                        // The inner exception's message when there is one, else the exception's own.
                        _logManager.WriteLog(LogManager.LogFile.Scale, "LiveWeight:" + (ex.InnerException ?? ex).Message);
                    }
                    return BIZ_OPOS_EXCEPTION;
                }
            }
        }

        /// <summary>
        /// Write-only; the result code goes only into _sysInfo and the log, and exceptions are
        /// swallowed, so callers learn whether the tare took only by reading ResultCode.
        /// </summary>
        public int Tare
        {
            set
            {
                try
                {
                    _scale.TareWeight = value;
                    _sysInfo = "Set tare:" + value + " result code:" + _scale.ResultCode.ToString();
                    if (_logEnable)
                    {
                        _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
                    }
                }
                catch (Exception ex)
                {
                    if (_logEnable)
                    {
                        _logManager.WriteLog(LogManager.LogFile.Scale, "Set tare:" + (ex.InnerException ?? ex).Message);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false instead of throwing when no device has been created yet.
        /// </summary>
        public bool DeviceEnabled
        {
            get
            {
                if (_scale == null)
                {
                    return false;
                }
                else
                {
                    return _scale.DeviceEnabled;
                }
            }
        }

        /// <summary>
        /// Order matters: Open, then Claim, then enable, then DirectIO 17, then DirectIO 18 with
        /// the price mode. A device opened before is closed first. A failed Open or Claim returns
        /// early with IsInit still false.
        /// </summary>
        public void Initilize()
        {
            try
            {
                DateTime start = DateTime.Now;
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, "Begin init...");
                }
                // A second Initilize disposes the old device first; Dispose rethrows its
                // exceptions, which the catch below logs, and IsInit then stays false.
                if (_scale != null)
                {
                    Dispose();
                }
                _scale = new POS.Devices.OPOSScaleClass();
                // _lastRes keeps Open's return, but the check below decides on ResultCode.
                _lastRes = _scale.Open(DEVICE_NAME);
                _sysInfo = _sysInfo + "Open Scale:" + _scale.ResultCode.ToString() + "\n";
                _sysInfo = _sysInfo + "Open Scale time:" + (DateTime.Now - start).TotalSeconds.ToString() + "\n";
                if (_scale.ResultCode != 0)
                {
                    if (_logEnable)
                    {
                        _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
                    }
                    return;
                }
                // Waits up to 500 ms for exclusive access to the device.
                _lastRes = _scale.ClaimDevice(500);
                _sysInfo = _sysInfo + "Claim Scale:" + _scale.ResultCode.ToString() + "\n";
                if (_scale.ResultCode != 0)
                {
                    if (_logEnable)
                    {
                        _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
                    }
                    return;
                }
                // Enabled before the DirectIO calls; the DirectIO 17 result is recorded in
                // _sysInfo but not checked.
                _scale.DeviceEnabled = true;
                string Data = "";
                int Timeout = 1000;
                _lastRes = _scale.DirectIO(17, ref Timeout, ref Data); //init scale
                _sysInfo = _sysInfo + "DirectIO Scale:" + _scale.ResultCode.ToString() + "\n";
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
                    DateTime endTime = DateTime.Now;
                    TimeSpan elaspedTime = endTime - start;
                    // Seconds are TotalSeconds minus whole minutes, so 75.3 s is logged as m: 1 s:
                    // 15.3.
                    _logManager.WriteLog(LogManager.LogFile.Scale, "End init, time: m: " + elaspedTime.Minutes.ToString() + "s: " + (elaspedTime.TotalSeconds - elaspedTime.Minutes * 60).ToString() + "\n");
                }

                // The mode is set to price labeling here, replacing any mode stored by an earlier
                // SetPriceCalculationMode call.
                _priceCalculationMode = SCAL_PCM_PRICE_LABELING;
                Timeout = 3000;
                if (_priceCalculationMode != -1)
                {
                    Data = _priceCalculationMode.ToString();
                    _lastRes = _scale.DirectIO(18, ref Timeout, ref Data); //init scale
                    _sysInfo = _sysInfo + "SetPriceCalculationMode: " + _priceCalculationMode + " Result:" + _scale.ResultCode.ToString();
                }
                // Reached even when DirectIO 17 or 18 failed, since only the Open and Claim
                // results stop initialization.
                _bInit = true;
            }
            catch (Exception ex)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, "Init Scale:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Accepts 0 to 2 only: 3 returns PARAMETER_ERROR (255) without touching the device, while
        /// a valid mode is stored before DirectIO 18 runs and so stays stored even if the device
        /// rejects it. Returns the device ResultCode, 0 on success, or 254 on an exception.
        /// </summary>
        public int SetPriceCalculationMode(int priceCalMode)
        {
            try
            {
                int Timeout = 3000;
                string Data = "";
                if (priceCalMode < SCAL_PCM_SELF_SERVICE || priceCalMode > SCAL_PCM_OPERATOR)
                {
                    _sysInfo = "Set PriceCalculationMode parameter error.";
                    return PARAMETER_ERROR;
                }
                _priceCalculationMode = priceCalMode;
                Data = priceCalMode.ToString();
                _lastRes = _scale.DirectIO(18, ref Timeout, ref Data); //init scale
                _sysInfo = _sysInfo + "SetPriceCalculationMode: " + _priceCalculationMode + " Result:" + _scale.ResultCode.ToString();
                return _scale.ResultCode;
            }
            catch (Exception ex)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, "SetPriceCalculationMode:" + ex.Message);
                }
                return BIZ_OPOS_EXCEPTION;
            }
        }

        /// <summary>
        /// The double is converted to decimal for UnitPrice; with no try here, device exceptions
        /// reach the caller.
        /// </summary>
        public void SetPrice(double price)
        {
            _sysInfo = "";
            _scale.UnitPrice = Convert.ToDecimal(price);
            _sysInfo = "Set Price: " + _scale.ResultCode.ToString();
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
            }
        }
        /// <summary>
        /// Blocks up to 5000 ms; any nonzero result gives -9999 instead of the weight, a different
        /// number from the -999 and 254 used by the other reads.
        /// </summary>
        public int ReadWeight()
        {
            int weight;
            _lastRes = _scale.ReadWeight(out weight, 5000);
            _sysInfo = "ReadWeight: " + _scale.ResultCode.ToString() + "Weight:" + weight.ToString();
            if (_lastRes == 0)
            {
                return weight;
            }
            else
            {
                return -9999;
            }                
        }

        /// <summary>
        /// The outcome is kept only in LastResult and SysInfo; exceptions are logged and swallowed.
        /// </summary>
        public void ZeroScale()
        {
            try
            {
                DateTime start = DateTime.Now;
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, "Begin ZeroScale...");
                }
                _lastRes = _scale.ZeroScale();
                _sysInfo = "Set Zero: " + _scale.ResultCode.ToString();
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
                    DateTime endTime = DateTime.Now;
                    TimeSpan elaspedTime = endTime - start;
                    // Logs TotalSeconds whole, so 75.3 s shows as m: 1 s: 75.3, unlike the split
                    // form in Initilize.
                    _logManager.WriteLog(LogManager.LogFile.Scale, "End ZeroScale, time: m: " + elaspedTime.Minutes.ToString() + "s: " + elaspedTime.TotalSeconds.ToString() + "\n");
                }
            }
            catch (Exception ex)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, "ZeroScale:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 获取当前状态字符串
        /// </summary>
        /// <returns></returns>
        private string GetCurrentScaleStatus()
        {
            int Timeout = 1000;
            string Data = "";
            // Data holds the status reply after the call; nothing here catches exceptions, so they
            // reach the calling method.
            _lastRes = _scale.DirectIO(800, ref Timeout, ref Data);
            _sysInfo = "GetCurrentScaleStatus:" + Data + "ResultCode:" + _scale.ResultCode;
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
            }
            return Data;
        }

        /// <summary>
        /// 根据状态字符获取指定项的值
        /// ScaleCurrentStatusIndex状态定义中为天平获取到的status字串，包括当前状态，重量单位，皮重，净重
        /// typedef enum 
        /// {
        ///    TState = 0      Scale Operation Status
        ///    TUnit = 1       Used Weighing Unit
        ///    TTare = 2       Taring weight
        ///    TWeight = 3    Net weight
        ///  }ScaleCurrentStatus;
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        private Decimal GetCurrentScaleStatusValue(ScaleCurrentStatusIndex idx)
        {
            string barData = GetCurrentScaleStatus();
            decimal value = 0.00M;
            // An empty reply splits into one empty field, which the test below treats as missing
            // for every index.
            string[] info = barData.Split('|');
            // Example: NET_WEIGHT (3) needs at least 4 fields. An empty field, as in the empty
            // string of an under- or overflow, counts as missing.
            if ((int)idx + 1 <= info.Length && info[(int)idx] != "")
            {
                // Convert.ToDecimal parses with the current culture, so the field's decimal
                // separator must match it; a non-numeric field throws to the caller.
                value = Convert.ToDecimal(info[(int)idx]);
            }
            else
            {
                // A missing field with ResultCode 0 leaves value at 0, so an empty but successful
                // reply reads as zero.
                if (_scale.ResultCode != 0)
                {
                    if (_scale.ResultCodeExtended == WEIGHT_UNDERFLOW || _scale.ResultCodeExtended == WEIGHT_OVERFLOW)
                    {
                        // The extended code itself becomes the value, e.g. an overflow returns
                        // 10024.
                        value = _scale.ResultCodeExtended;
                    }
                    else
                    {
                        // Any other failure gives -999, the same number as UNDERLOAD_INFO_VALUE.
                        value = -999;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// 获取当前重量值
        /// </summary>
        /// <returns></returns>
        public Decimal GetCurrentWeight()
        {
            try
            {
                DateTime start = DateTime.Now;
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, "Begin GetCurrentWeight...");
                }
                // Any exception, including a failed parse of the weight field, makes this method
                // return 254.
                decimal returnValue = GetCurrentScaleStatusValue(ScaleCurrentStatusIndex.NET_WEIGHT);

                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, "weight=" + returnValue);
                    DateTime endTime = DateTime.Now;
                    TimeSpan elaspedTime = endTime - start;
                    _logManager.WriteLog(LogManager.LogFile.Scale, "End GetCurrentWeight, time: m: " + elaspedTime.Minutes.ToString() + "s: " + elaspedTime.TotalSeconds.ToString() + "\n");
                }
                return returnValue;
            }
            catch (Exception ex)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, "GetCurrentWeight:" + ex.Message);
                }
                return BIZ_OPOS_EXCEPTION;
            }
        }
        /// <summary>
        /// 获取当前重量单位
        /// </summary>
        /// <returns></returns>
        public Decimal GetCurrentWeightUnit()
        {
            // The unit field is parsed as a decimal; there is no try here, so a non-numeric field
            // throws to the caller.
            decimal returnValue = GetCurrentScaleStatusValue(ScaleCurrentStatusIndex.WEIGHT_UNIT);

            if (_logEnable)
            {
                // _sysInfo at this point is the status text set by GetCurrentScaleStatus.
                _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
            }
            return returnValue;
        }
        /// <summary>
        /// 获取当前皮重值
        /// </summary>
        /// <returns></returns>
        public Decimal GetCurrentTare()
        {
            DateTime start = DateTime.Now;
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Scale, "Begin GetCurrentTare...");
            }
            // Same reading as the unit but of the tare field, also without exception handling.
            decimal returnValue = GetCurrentScaleStatusValue(ScaleCurrentStatusIndex.TARE);

            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
                DateTime endTime = DateTime.Now;
                TimeSpan elaspedTime = endTime - start;
                _logManager.WriteLog(LogManager.LogFile.Scale, "End GetCurrentTare, time: m: " + elaspedTime.Minutes.ToString() + "s: " + elaspedTime.TotalSeconds.ToString() + "\n");
            }
            return returnValue;
        }

        /// <summary>
        /// Derives a state from the last two readings: underflow gives 2 with weight -999, overflow
        /// gives 5 with 999, a changed weight resets the counter and takes the device STATE field,
        /// a repeated zero gives 3, and a repeated nonzero weight gives 4 on its first repeat and 0
        /// from then on. Example: readings 1.2, 1.2, 1.2 return the device state, then 4, then 0.
        /// </summary>
        public int GetCurrentScaleState()
        {
            try
            {
                int Timeout = 1000;
                string Data = "";
                _lastRes = _scale.DirectIO(800, ref Timeout, ref Data);

                if (WEIGHT_UNDERFLOW == _scale.ResultCodeExtended)
                {
                    _state = 2;
                    _weight = (double)UNDERLOAD_INFO_VALUE;
                }
                else if (WEIGHT_OVERFLOW == _scale.ResultCodeExtended)
                {
                    // Only overflow resets the counter here; underflow leaves it unchanged.
                    stableCount = 0;
                    _state = 5;
                    _weight = 999;
                }
                else
                {
                    string[] info = Data.Split('|');
                    // A reply with fewer than four fields throws IndexOutOfRangeException, which
                    // the catch turns into state 254.
                    _weight = Convert.ToDouble(info[(int)ScaleCurrentStatusIndex.NET_WEIGHT]);
                    if (_weight == _weightPrevious)
                    {
                        if (_weight == 0.0D)
                        {
                            stableCount = 0;
                            _state = 3;
                        }
                        else
                        {
                            stableCount = stableCount + 1;
                            if (stableCount >= 2)
                            {
                                // Held at 2 so the counter stops growing during a long run of
                                // equal readings.
                                stableCount = 2;
                                _state = 0;
                            }
                            else
                            {
                                _state = 4;
                            }
                        }
                    }
                    else
                    {
                        stableCount = 0;
                        _weightPrevious = _weight;
                        _state = Convert.ToInt32(info[(int)ScaleCurrentStatusIndex.STATE]);
                    }
                }
                // Stored on every path, including underflow and overflow, so the next poll
                // compares against -999 or 999.
                _weightPrevious = _weight;
                return _state;
            }
            catch (Exception ex)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, "GetCurrentWeightAndState: " + ex.Message + "\n");
                }
                // After an error both state and weight are 254, and the next poll compares its
                // reading against 254.
                _state = BIZ_OPOS_EXCEPTION;
                _weight = BIZ_OPOS_EXCEPTION;
                _weightPrevious = _weight;
                return _state;
            }
        }

        /// <summary>
        /// Reads the device STATE field directly, without the counter logic, and returns true for
        /// any value but 4, including 0 from an empty successful reply and -999, 10024 or 10025
        /// from failures; a non-numeric field throws to the caller.
        /// </summary>
        public bool IsWeightStable()
        {
            bool bRet = false;
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Scale, "Begin check whether weight is stable...");
            }
            int state = (int)GetCurrentScaleStatusValue(ScaleCurrentStatusIndex.STATE);
            if (4 != state)
            {
                bRet = true;
            }
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Scale, "Scale status parameter:" + state + "\n");
            }
            return bRet;
        }

        /// <summary>
        /// True only when the device STATE field is 3; the same failure values as in IsWeightStable
        /// give false.
        /// </summary>
        public bool IsWeightZero()
        {
            bool bRet = false;
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Scale, "Begin check whether weight is zero...");
            }
            int state = (int)GetCurrentScaleStatusValue(ScaleCurrentStatusIndex.STATE);
            if (3 == state)
            {
                bRet = true;
            }
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Scale, "Scale status parameter:" + state + "\n");
            }
            return bRet;
        }

        /// <summary>
        /// Pointer form of the GetCurrentScaleState logic, sharing stableCount with it but
        /// comparing against and updating _weight; under- and overflow leave _weight unchanged.
        /// Both pointers must point to writable memory for the whole call.
        /// </summary>
        public unsafe void GetCurrentWeightAndState(double* weight, int* state)
        {
            try
            {
                int Timeout = 1000;
                string Data = "";
                _lastRes = _scale.DirectIO(800, ref Timeout, ref Data);

                if (WEIGHT_UNDERFLOW == _scale.ResultCodeExtended)
                {
                    *state = 2;
                    *weight = (double)UNDERLOAD_INFO_VALUE;
                }
                else if (WEIGHT_OVERFLOW == _scale.ResultCodeExtended)
                {
                    stableCount = 0;
                    *state = 5;
                    *weight = 999;
                }
                else
                {
                    string[] info = Data.Split('|');
                    *weight = Convert.ToDouble(info[(int)ScaleCurrentStatusIndex.NET_WEIGHT]);
                    // The stored weight is compared before it is replaced, so a repeat is detected
                    // only against the reading of the previous call.
                    if (_weight == *weight)
                    {
                        if (_weight == 0.0D)
                        {
                            stableCount = 0;
                            *state = 3;
                        }
                        else
                        {
                            stableCount = stableCount + 1;
                            if (stableCount >= 2)
                            {
                                stableCount = 2;
                                *state = 0;
                            }
                            else
                            {
                                *state = 4;
                            }
                        }
                    }
                    else
                    {
                        stableCount = 0;
                        _weight = *weight;
                        *state = Convert.ToInt32(info[(int)ScaleCurrentStatusIndex.STATE]);
                    }
                }
            }
            catch (Exception ex)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, "GetCurrentWeightAndState: " + ex.Message + "\n");
                }
                *state = BIZ_OPOS_EXCEPTION;
                *weight = BIZ_OPOS_EXCEPTION;
            }
        }

        /// <summary>
        /// Simpler form with no counter: a repeated nonzero weight gives 0 at once and a repeated
        /// zero gives 3. It shares _weight with the pointer overload, so mixing the two changes
        /// what each sees as the previous reading.
        /// </summary>
        public void GetCurrentWeightAndState(out double weight, out int state)
        {
            int Timeout = 1000;
            string Data = "";
            try
            {
                _lastRes = _scale.DirectIO(800, ref Timeout, ref Data); //get scale current status
                if (_scale.ResultCodeExtended == WEIGHT_UNDERFLOW)
                {
                    state = 2;
                    weight = (double)UNDERLOAD_INFO_VALUE;
                }
                else if (_scale.ResultCodeExtended == WEIGHT_OVERFLOW)
                {
                    // Unlike the other two polls, overflow here does not reset stableCount.
                    state = 5;
                    weight = 999; 
                }
                else
                {
                    string[] info = Data.Split('|');
                    weight = Convert.ToDouble(info[(int)ScaleCurrentStatusIndex.NET_WEIGHT]);
                    if (weight == _weight)
                    {
                        if (weight == 0.0D)
                        {
                            state = 3;
                        }
                        else
                        {
                            state = 0;
                        }
                    }
                    else
                    {
                        _weight = weight;
                        state = Convert.ToInt32(info[(int)ScaleCurrentStatusIndex.STATE]);
                    }
                }
            }
            catch (Exception ex)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, "GetCurrentWeightAndState: " + ex.Message + "\n");
                }
                state = BIZ_OPOS_EXCEPTION;
                weight = BIZ_OPOS_EXCEPTION;
            }
        }      

        /// <summary>
        /// Same as Dispose, including rethrowing its exceptions.
        /// </summary>
        public void Close()
        {
            Dispose();
        }
        #region IDisposable 成员
        /// <summary>
        /// Last state returned by GetCurrentScaleState; 254 after an error there.
        /// </summary>
        private int _state;
        private int _statePrevious;
        private DateTime _sdt;
        private DateTime _edt;
        private int _getWeightCount = 0;
        /// <summary>
        /// Count of consecutive equal nonzero readings, at most 2, shared by GetCurrentScaleState
        /// and the pointer GetCurrentWeightAndState.
        /// </summary>
        private int stableCount = 0;
        private bool _bInit;

        /// <summary>
        /// Disables, releases, then closes the device in that order, and logs then rethrows any
        /// exception, including the NullReferenceException when no device was ever created. _bInit
        /// is cleared first, so IsInit is false even when a later step fails.
        /// </summary>
        public void Dispose()
        {
            DateTime start = DateTime.Now;
            if (_logEnable)
            {
                _logManager.WriteLog(LogManager.LogFile.Scale, "Begin Dispose...");
            }
            try
            {
                _bInit = false;
                _scale.DeviceEnabled = false;
                _sysInfo = "Disable scale:" + _scale.ResultCode + "\n";
                _lastRes = _scale.ReleaseDevice();
                _sysInfo = _sysInfo + "Release scale Device:" + _scale.ResultCode + "\n";
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
                    _logManager.WriteLog(LogManager.LogFile.Scale, "Disable and Release scale OK.");
                }
                _lastRes = _scale.Close();              

                // Records Close's return value rather than ResultCode.
                _sysInfo = _sysInfo + "Close Scale:" + _lastRes;
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
                    DateTime endTime = DateTime.Now;
                    TimeSpan elaspedTime = endTime - start;
                    _logManager.WriteLog(LogManager.LogFile.Scale, "End Dispose, time: m: " + elaspedTime.Minutes.ToString() + "s: " + elaspedTime.TotalSeconds.ToString() + "\n");
                }
            }
            catch (Exception ex)
            {
                if (_logEnable)
                {
                    _logManager.WriteLog(LogManager.LogFile.Scale, ex.Message);
                }
                throw ex;
            }
        }

        #endregion
    }
}
