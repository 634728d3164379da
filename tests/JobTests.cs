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
    }
}
