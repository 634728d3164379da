using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>The rules Upgrade and the resume rest on: brand_chk, the compares in status() and medriver(), the choice.</summary>
    public class RuleTests
    {
        /// <summary>Every store holds a marker; the resume clears the one of the brand that brand_chk finds.</summary>
        [Theory]
        [InlineData(new[] { "Smart Update" }, "mefw_update.exe", "G")]
        [InlineData(new[] { "Drivers Update" }, "mefw_update.exe", "A")]
        [InlineData(new[] { "Smart Update" }, "setup.exe", "empty")]
        [InlineData(new[] { "Smart Update", "Drivers Update" }, "mefw_update.exe", null)]
        public void BrandChoosesTheMarkerStore(string[] folders, string exe, string brand)
        {
            using (var machine = new Machine())
            {
                foreach (string folder in folders)
                {
                    machine.Folder(folder, exe);
                }
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + Machine.SmartUpdate, "return", "1");
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + Machine.DriversUpdate, "return", "1");
                Registry.CurrentUser.CreateSubKey(Machine.Marker).Close();
                machine.Start();
                string cleared = Machine.Value(Machine.SmartUpdate, "return") == "0" ? "G"
                    : Machine.Value(Machine.DriversUpdate, "return") == "0" ? "A"
                    : !Machine.MarkerSet ? "empty" : null;
                Assert.Equal(brand, cleared);
                Assert.Equal(brand != null, machine.Control<CheckBox>("checkBox1").Checked);
            }
        }

        [Theory]
        [InlineData("1.55.65.9", "11.7.0.1040", "SetupME.exe")]   // older service, dots: choice 2
        [InlineData("1,56,0,0", "11.7.0.1040", "FWUpdLcl64.exe")] // newer service, commas: choice 4
        [InlineData(null, "11.7.0.1040", "SetupME.exe")]          // no service: choice 2
        [InlineData("1,55,66,0", "11.6.0.1200", "SetupME.exe")]   // older driver: choice 1
        [InlineData("1,55,66,0", "12.0.0.0", "FWUpdLcl64.exe")]   // newer driver: choice 4
        [InlineData("1,55,66,0", null, "SetupME.exe")]            // no ME device: choice 1
        public void UpgradeInstallsUnlessServiceAndDriverAreCurrent(string service, string driver, string tool)
        {
            using (var machine = new Machine(service: service, driver: driver))
            {
                machine.Start();
                machine.Upgrade();
                Assert.StartsWith(tool + " ", machine.WaitFor(".exe"));
            }
        }
    }
}
