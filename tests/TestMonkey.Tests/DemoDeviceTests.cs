using System.Linq;
using System.Windows.Forms;
using Renmeza.Torridon.ModuleSelector;
using TestMonkey;
using Xunit;

namespace TestMonkey.Tests
{
    public class DemoDeviceTests
    {
        // The demo list has a row per shipped config, and opening one runs its screen on the model.
        [Fact]
        public void DemoPowerModuleOpensOnItsModel() => BreakerFixture.Ui(() =>
        {
            InternalController controller = BreakerFixture.NewController();
            var demos = controller.LoadDemoDevices();
            Assert.Equal(new[] { "QTL2100", "QTL2200", "QTL2300" }, demos.Select(d => d.PartNumber).OrderBy(p => p));

            AttachedDemoDevice power = demos.Single(d => d.PartNumber == "QTL2300");
            controller.DemoDeviceSelected(power, power.Versions[0]);
            PowerMainScreen screen = Application.OpenForms.OfType<PowerMainScreen>().Single();
            Assert.True(screen.Module.DemoMode);
            Assert.EndsWith("(Demo Mode)", screen.Text);
            // The controls show the config's model values (port 0 "12v" at 12000 mV).
            Assert.Equal(12000, ((NumericUpDown)screen.Controls.Find("numeric12vDcLevel", true).Single()).Value);
            screen.Close();
            controller.Close();
        });
    }
}
