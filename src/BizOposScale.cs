/*
 * Forwards scale requests through BizOposScaleInterface to the shared BizScale. Initialize fetches
 * the scale and starts it, and every other member except SetLog uses it without a null check.
 * GetTare and GetCurrentWeight convert the scale's decimal values to the interface's int and
 * double types.
 */
using System.Runtime.InteropServices;

namespace Ixnenor.NORMELOR.MilaTor
{
    [ClassInterface(ClassInterfaceType.None)]
    public class BizOposScale : BizOposScaleInterface
    {
        private BizScale _scale;

        public void Initialize()
        {
            _scale = BizScale.GetInstance();

            _scale.Initilize();
       }

        public void SetLog(bool bEnable)
        {
            if (_scale != null)
            {
                _scale.LogEnable = bEnable;
            }
        }

        public void SetPrice(double price)
        {
            _scale.SetPrice(price);
        }

        public void SetTare(int weight)
        {
            _scale.Tare = weight;
        }

        public int GetTare()
        {
            decimal tare = _scale.GetCurrentTare();
            // Multiplies by 1000 and truncates toward zero. For example, a tare of 0.2505 becomes
            // 250.5 and then 250.
            return (int)(tare * 1000);
        }

        public double ReadWeight()
        {
            return _scale.ReadWeight();
        }

        public double LiveWeight()
        {
            return _scale.LiveWeight;
        }

        public double GetCurrentWeight()
        {
            return (double)_scale.GetCurrentWeight();
        }

        public int GetCurrentScaleState()
        {
            return _scale.GetCurrentScaleState();
        }

        public bool IsWeightStable()
        {
            return _scale.IsWeightStable();
        }

        public bool IsWeightZero()
        {
            return _scale.IsWeightZero();
        }

        public void ZeroScale()
        {
            _scale.ZeroScale();
        }

        /// <summary>
        /// Weight and state come from two separate calls, so they are read at slightly different
        /// moments.
        /// </summary>
        public void GetCurrentWeightAndState(out double weight, out int state)
        {
            weight = GetCurrentWeight();

            state = GetCurrentScaleState();

        }

        public void Close()
        {
            _scale.Dispose();
        }

        public int GetLastResult()
        {
            return _scale.LastResult;
        }

        public string GetLastError()
        {
            // Gives the numeric result code as text, not a message.
            return _scale.LastResult.ToString();
        }
    }
}
