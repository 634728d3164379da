/*
 * Each test builds a new Machine inside a using block, so its WMI answers, registry keys, update
 * folders and empty tool log are set before the program runs and the form is disposed after. Most
 * tests show Form1 in this process and drive it by clicking controls and pumping the message loop.
 * The window tests instead start meFW.exe as a child process and send keys to it through xdotool.
 * The results are read from the tool log, the registry and the controls' state.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>What the program does, from the start to the resume after the restart: one test each.</summary>
    public class ProgramTests
    {
        [Fact]
        public void OtherMakerIsToldAndTheProcessExitsWithoutWindow()
        {
            using (new Machine(maker: "OTHER"))
            {
                string message;
                // Run polls xdotool for a visible window named "ME Firmware upgrade" up to 100
                // times at 200 ms, so an empty id means no window opened within about 20 s.
                using (var app = Machine.Run(out message))
                {
                    Assert.NotEqual("", message);
                    Machine.Command("xdotool", "key --window " + message + " Return");
                    // WaitForExit gives false if the process still runs after 10 s, so a window
                    // that ignores Return fails here instead of hanging.
                    Assert.True(app.WaitForExit(10000));
                }
            }
        }

        [Fact]
        public void NorranoOpensTheNoticeWindow()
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
        public void UpgradeUnagreedRemindsAndRunsNothing()
        {
            using (var machine = new Machine())
            {
                machine.Start();
                machine.AnswerMessages();
                // The click happens without ticking checkBox1; the AnswerMessages timer closes
                // each message box and counts it, so the one reminder must not block the click.
                machine.Control<Button>("btn_go").PerformClick();
                Assert.Equal(1, machine.Messages);
                Assert.Equal("", machine.Log);
                Assert.True(machine.Control<Button>("btn_go").Enabled && machine.Control<Button>("btn_exit").Enabled && machine.Control<CheckBox>("checkBox1").Enabled);
            }
        }

        [Fact]
        public void ExitEndsTheProcess()
        {
            using (new Machine())
            {
                string window;
                using (var app = Machine.Run(out window))
                {
                    // Focus starts on Upgrade; two tabs reach Exit.
                    Machine.Command("xdotool", "key --window " + window + " Tab Tab space");
                    Assert.True(app.WaitForExit(10000));
                }
            }
        }

        [Fact]
        public void NothingToUpdateFlashesAtOnce()
        {
            // With these service and driver versions the expected log is the single FWUpdLcl64
            // line with -FORCERESET -allowsv.
            using (var machine = new Machine(service: "1,55,66,0", driver: "11.7.0.1040"))
            {
                machine.Start();
                machine.Upgrade();
                Assert.Equal("FWUpdLcl64.exe -f " + machine.Bin + " -FORCERESET -allowsv\n", machine.WaitFor("FWUpdLcl64"));
            }
        }

        [Fact]
        public void ListedModelIsToldToPowerCycleThenFlashesAndShutsDown()
        {
            using (var machine = new Machine(model: "P15FV5", service: "1,55,66,0", driver: "11.7.0.1040"))
            {
                machine.Start();
                machine.AnswerMessages();
                machine.Upgrade();
                // For model P15FV5 the flash line has no -FORCERESET or -allowsv and is followed
                // by a shutdown line; the single counted message is the one closed by
                // AnswerMessages.
                Assert.Equal("FWUpdLcl64.exe -f " + machine.Bin + "\nshutdown -s -t 2\n", machine.WaitFor("shutdown"));
                Assert.Equal(1, machine.Messages);
            }
        }

        [Theory]
        [InlineData("Smart Update", Machine.SmartUpdate)]
        [InlineData("Drivers Update", Machine.DriversUpdate)]
        [InlineData(null, null)]
        public void InstallerThenRestartThenCloseWritesTheMarker(string folder, string key)
        {
            using (var machine = new Machine())
            {
                if (folder != null)
                {
                    machine.Folder(folder, "mefw_update.exe");
                    // The store's return value starts at "0" so that the later "1" can only come
                    // from the program.
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + key, "return", "0");
                }
                machine.Start();
                machine.Upgrade();
                // WaitFor returns the log as it stands once it holds "shutdown", or after 10 s.
                Assert.Equal("SetupME.exe \nshutdown -r -t 2\n", machine.WaitFor("shutdown"));
                // The marker and store values are checked only after Close, so they must be
                // written as the form closes.
                machine.Form.Close();
                if (key != null)
                {
                    Assert.Equal("1", Machine.Value(key, "return"));
                    // Folder made the file with touch, which keeps the forward slash in its name.
                    Assert.EndsWith(@"\temp/mefw_update.exe", Machine.Value(key, "return_path"));
                }
                else
                {
                    Assert.True(Machine.MarkerSet);
                    Assert.NotNull(Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "MeFwUpdate", null));
                }
            }
        }

        [Fact]
        public void MarkerResumesLockedAndFlashes()
        {
            using (var machine = new Machine())
            {
                // The marker exists before Start, so the form opens in the resume state.
                Registry.CurrentUser.CreateSubKey(Machine.Marker).Close();
                machine.Start();
                Assert.True(machine.Control<CheckBox>("checkBox1").Checked);
                Assert.False(machine.Control<CheckBox>("checkBox1").Enabled || machine.Control<Button>("btn_go").Enabled || machine.Control<Button>("btn_exit").Enabled);
                Assert.False(Machine.MarkerSet);
                Assert.Equal("FWUpdLcl64.exe -f " + machine.Bin + " -FORCERESET -allowsv\n", machine.WaitFor("FWUpdLcl64"));
            }
        }

        [Fact]
        public void OtherCloseClearsTheMarker()
        {
            using (var machine = new Machine())
            {
                machine.Start();
                // The marker is set only after the form has started, so the close is not the one
                // that follows an install.
                Registry.CurrentUser.CreateSubKey(Machine.Marker).Close();
                machine.Form.Close();
                Assert.False(Machine.MarkerSet);
            }
        }
    }
}
