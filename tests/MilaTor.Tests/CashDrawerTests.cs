using Ixnenor.NORMELOR.MilaTor;
using Xunit;

// The library's classes are process-wide singletons over devices, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MilaTor.Tests
{
    public class CashDrawerTests
    {
        [Fact]
        public void OpensTheDrawerAndWaitsUntilItIsShut()
        {
            BizOposCashDrawer drawer = new BizOposCashDrawer();
            drawer.Initialize();
            Assert.Equal(0, drawer.GetLastResult());
            Assert.False(drawer.DrawerOpened());

            drawer.OpenDrawer(1000, 500, 100, 100);
            Assert.False(drawer.DrawerOpened());
            Assert.Equal(0, drawer.GetLastResult());

            drawer.OpenDrawer();
            Assert.True(drawer.DrawerOpened());

            // An open drawer is not opened again, so the call does not wait for it to shut.
            drawer.OpenDrawer(1000, 500, 100, 100);
            Assert.True(drawer.DrawerOpened());

            drawer.Close();
            Assert.Equal(0, drawer.GetLastResult());
            Assert.False(BizCashDrawer.GetInstance().DeviceEnabled);
        }
    }
}
