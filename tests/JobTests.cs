using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>One test a job of ../shared/JOBS.md.</summary>
    public class JobTests
    {
        [Fact]
        public void Job2_NorranoOpensTheNoticeWindow()
        {
            using (var machine = new Machine())
            {
                machine.Start();
                Assert.True(machine.Form.Visible);
                Assert.StartsWith("Notice!!", machine.Control<Label>("label1").Text);
                Assert.Equal("I Agreed.", machine.Control<CheckBox>("checkBox1").Text);
                Assert.Equal("Upgrade", machine.Control<Button>("btn_go").Text);
                Assert.Equal("Exit", machine.Control<Button>("btn_exit").Text);
                Assert.False(machine.Form.ControlBox);
            }
        }

        [Fact]
        public void Job5_NothingToUpdateFlashesAtOnce()
        {
            using (var machine = new Machine(service: "1,55,66,0", driver: "11.7.0.1040"))
            {
                machine.Start();
                machine.Upgrade();
                Assert.Equal("FWUpdLcl64.exe -f " + machine.Bin + " -FORCERESET -allowsv\n", machine.WaitFor("FWUpdLcl64"));
            }
        }

        [Fact]
        public void Job8_MarkerResumesLockedAndFlashes()
        {
            using (var machine = new Machine())
            {
                Registry.CurrentUser.CreateSubKey(Machine.Marker).Close();
                machine.Start();
                Assert.True(machine.Control<CheckBox>("checkBox1").Checked);
                Assert.False(machine.Control<CheckBox>("checkBox1").Enabled || machine.Control<Button>("btn_go").Enabled || machine.Control<Button>("btn_exit").Enabled);
                Assert.False(Machine.MarkerSet);
                Assert.Equal("FWUpdLcl64.exe -f " + machine.Bin + " -FORCERESET -allowsv\n", machine.WaitFor("FWUpdLcl64"));
            }
        }

        [Fact]
        public void Job9_OtherCloseClearsTheMarker()
        {
            using (var machine = new Machine())
            {
                machine.Start();
                Registry.CurrentUser.CreateSubKey(Machine.Marker).Close();
                machine.Form.Close();
                Assert.False(Machine.MarkerSet);
            }
        }
    }
}
