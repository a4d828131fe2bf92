using System.Linq;
using System.Text.RegularExpressions;
using Ixnenor.NORMELOR.MilaTor;
using POS.Devices;
using Xunit;

namespace MilaTor.Tests
{
    public class ScaleTests
    {
        static BizOposScale Scale(int grams)
        {
            OPOSScaleClass.Platter = grams;
            BizOposScale scale = new BizOposScale();
            scale.Initialize();
            return scale;
        }

        [Fact]
        public void WeighsTheGoodsOnTheScale()
        {
            BizOposScale scale = Scale(475);
            string openTime = Regex.Matches(BizScale.GetInstance().SysInfo, @"Open Scale time:(\S+)").Cast<Match>().Last().Groups[1].Value;
            Assert.True(double.Parse(openTime) >= 0, openTime);
            scale.SetPrice(12.99);
            Assert.Equal(475, scale.ReadWeight());
            Assert.Equal(475, scale.LiveWeight());
            // ReadWeight and LiveWeight give grams, GetCurrentWeight gives kilograms: 475 g is
            // 0.475.
            Assert.Equal(0.475, scale.GetCurrentWeight());
            double weight;
            int state;
            scale.GetCurrentWeightAndState(out weight, out state);
            Assert.Equal(0.475, weight);
            Assert.Equal(0, scale.GetLastResult());

            OPOSScaleClass.Platter = 0;
            Assert.Equal(-9999, scale.ReadWeight());
            Assert.Equal(OposDevice.Timeout.ToString(), scale.GetLastError());
            scale.Close();
            Assert.Equal(0, scale.GetLastResult());
        }

        [Fact]
        public unsafe void BizScaleGivesWeightAndStateInOneRead()
        {
            Scale(0);
            BizScale scale = BizScale.GetInstance();
            double weight;
            int state;
            scale.GetCurrentWeightAndState(out weight, out state);
            Assert.Equal(3, state);

            OPOSScaleClass.Platter = 250;
            // 250 differs from the last net weight of 0, so the state is 4; the same 250 read
            // again gives 0.
            scale.GetCurrentWeightAndState(out weight, out state);
            Assert.Equal(0.25, weight);
            Assert.Equal(4, state);
            scale.GetCurrentWeightAndState(out weight, out state);
            Assert.Equal(0, state);

            OPOSScaleClass.Platter = 20000;
            double pointerWeight;
            int pointerState;
            scale.GetCurrentWeightAndState(&pointerWeight, &pointerState);
            Assert.Equal(5, pointerState);
            Assert.Equal(999, pointerWeight);
            OPOSScaleClass.Platter = 300;
            scale.GetCurrentWeightAndState(&pointerWeight, &pointerState);
            Assert.Equal(0.3, pointerWeight);
            // 300 is compared with 250, the last net weight read in range, so the state is 4.
            Assert.Equal(4, pointerState);
        }

        [Fact]
        public void TellsSettlingStableZeroUnderAndOverflow()
        {
            BizOposScale scale = Scale(0);
            Assert.Equal(3, scale.GetCurrentScaleState());
            Assert.True(scale.IsWeightZero());

            OPOSScaleClass.Platter = 475;
            Assert.Equal(4, scale.GetCurrentScaleState());
            Assert.Equal(4, scale.GetCurrentScaleState());
            Assert.Equal(0, scale.GetCurrentScaleState());
            Assert.True(scale.IsWeightStable());
            Assert.False(scale.IsWeightZero());

            OPOSScaleClass.Platter = 500;
            Assert.False(scale.IsWeightStable());

            OPOSScaleClass.Platter = 20000;
            Assert.Equal(5, scale.GetCurrentScaleState());
            scale.ZeroScale();
            OPOSScaleClass.Platter = 0;
            // ZeroScale at 20000 makes that the zero point, so an empty platter sits 20000 g below
            // it: an underflow the test expects as state 2, stable but not zero.
            Assert.Equal(2, scale.GetCurrentScaleState());
            Assert.True(scale.IsWeightStable());
            Assert.False(scale.IsWeightZero());
        }

        [Fact]
        public void ZeroesAndTares()
        {
            BizOposScale scale = Scale(100);
            scale.ZeroScale();
            OPOSScaleClass.Platter = 400;
            scale.SetTare(50);
            Assert.Equal(50, scale.GetTare());
            // Net weight is platter minus zero point minus tare: 400 − 100 − 50 = 250 g, or 0.25
            // kg.
            Assert.Equal(0.25, scale.GetCurrentWeight());

            scale.ZeroScale();
            // ZeroScale takes the present 400 g as zero and clears the tare, so the weight falls
            // to 0.
            Assert.Equal(0, scale.GetTare());
            Assert.Equal(0, scale.GetCurrentWeight());
        }

        [Fact]
        public void TakesScaleSettings()
        {
            Scale(0);
            BizScale scale = BizScale.GetInstance();
            Assert.Equal(0, scale.SetPriceCalculationMode(BizScale.SCAL_PCM_SELF_SERVICE));
            Assert.Equal(BizScale.PARAMETER_ERROR, scale.SetPriceCalculationMode(7));
            Assert.Equal(2, scale.GetCurrentWeightUnit());
            scale.ZeroValid = true;
            Assert.True(scale.ZeroValid);
        }
    }
}
