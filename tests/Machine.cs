using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Windows.Forms;
using meFW;
using Microsoft.Win32;

// One message loop and one registry: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The machine of one test: WMI answers (MEFW_WMI), the registry, the update folders in a new
    /// working directory, a firmware image beside meFW.exe and a new tool log (MEFW_LOG).
    /// </summary>
    class Machine : IDisposable
    {
        public const string SmartUpdate = @"SOFTWARE\WOW6432Node\SmartUpdate";
        public const string DriversUpdate = @"SOFTWARE\WOW6432Node\DriversUpdate";
        public const string Marker = @"Software\MeFwUpdate";
        const string Service = @"SYSTEM\CurrentControlSet\Services\Intel(R) Capability Licensing Service TCP IP Interface";
        public static readonly string App = Application.StartupPath;
        public readonly string Bin = Path.Combine(App, "fw.bin");
        public Form1 Form;
        public int Messages;
        readonly string dir = Path.Combine(Path.GetTempPath(), "meFW-" + Path.GetRandomFileName());
        System.Windows.Forms.Timer answer;

        static Machine()
        {
            // The shutdown stand-in lies beside meFW.exe.
            Environment.SetEnvironmentVariable("PATH", App + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <param name="service">ProductVersion of the licensing service's file; null: no service.</param>
        /// <param name="driver">ProductVersion of the ME driver's file; null: no ME device.</param>
        public Machine(string maker = "NORRANO", string model = "N850HJ", string service = null, string driver = null)
        {
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            Environment.SetEnvironmentVariable("MEFW_LOG", Path.Combine(dir, "mefw.log"));
            Environment.SetEnvironmentVariable("MEFW_WMI", Path.Combine(dir, "wmi.ini"));
            string wmi = "[Win32_ComputerSystem]\nManufacturer=" + maker + "\nModel=" + model + "\n";
            if (driver != null)
            {
                wmi += "[Win32_PnPEntity]\nName=Intel(R) Management Engine Interface\n"
                    + "[Win32_SystemDriver]\nDescription= Intel(R) Management Engine Interface\nPathName=" + Pe("driver", driver) + "\n";
            }
            File.WriteAllText(Path.Combine(dir, "wmi.ini"), wmi);

            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WOW6432Node", false);
            Registry.LocalMachine.DeleteSubKeyTree(Service, false);
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services").Close();
            Registry.CurrentUser.DeleteSubKeyTree(Marker, false);
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion").DeleteSubKeyTree("RunOnce", false);
            if (service != null)
            {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + Service, "ImagePath", "\"" + Pe("service", service) + "\"");
            }

            foreach (string old in Directory.GetFiles(App, "*.bin"))
            {
                File.Delete(old);
            }
            File.WriteAllText(Bin, "");
        }

        /// <summary>A PE file whose ProductVersion is version.</summary>
        string Pe(string name, string version)
        {
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, dir);
            builder.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyInformationalVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { version }));
            builder.DefineDynamicModule(name, name + ".dll");
            builder.DefineVersionInfoResource();
            builder.Save(name + ".dll");
            return Path.Combine(dir, name + ".dll");
        }

        /// <summary>C:\Program Files\&lt;name&gt; with exe in its temp folder, as Mono names them here.</summary>
        public void Folder(string name, string exe)
        {
            string folder = @"C:\Program Files\" + name;
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(folder + @"\temp");
            // Mono's files would turn the backslashes into folders: touch keeps the names as they are.
            Command("touch", "\"" + folder + @"\temp/" + exe + "\"");
        }

        public static string Value(string key, string name)
        {
            return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + key, name, null);
        }

        public static bool MarkerSet
        {
            get { return Registry.CurrentUser.OpenSubKey(Marker) != null; }
        }

        public void Start()
        {
            Form = new Form1();
            Form.Show();
            Pump(200);
        }

        public T Control<T>(string name) where T : Control
        {
            return (T)Form.Controls[name];
        }

        public void Upgrade()
        {
            Control<CheckBox>("checkBox1").Checked = true;
            Control<Button>("btn_go").PerformClick();
        }

        /// <summary>Closes every message box as it opens, counting them in Messages.</summary>
        public void AnswerMessages()
        {
            answer = new System.Windows.Forms.Timer { Interval = 300 };
            answer.Tick += (sender, e) =>
            {
                foreach (Form message in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToArray())
                {
                    Messages++;
                    message.Close();
                }
            };
            answer.Start();
        }

        public string Log
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("MEFW_LOG");
                return File.Exists(path) ? File.ReadAllText(path) : "";
            }
        }

        /// <summary>Runs the message loop until the log holds text, for 10 s at the most.</summary>
        public string WaitFor(string text)
        {
            for (int i = 0; i < 200 && !Log.Contains(text); i++)
            {
                Pump(50);
            }
            return Log;
        }

        static void Pump(int milliseconds)
        {
            Application.DoEvents();
            Thread.Sleep(milliseconds);
            Application.DoEvents();
        }

        /// <summary>Starts the built meFW.exe in a child process and gives its window's id.</summary>
        public static Process Run(out string window)
        {
            Process app = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(App, "meFW.exe") + "\"") { UseShellExecute = false });
            window = "";
            for (int i = 0; i < 100 && window == ""; i++)
            {
                Thread.Sleep(200);
                window = Command("xdotool", "search --onlyvisible --name \"ME Firmware upgrade\"");
            }
            Thread.Sleep(500);
            return app;
        }

        public static string Command(string file, string arguments)
        {
            Process command = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = command.StandardOutput.ReadToEnd();
            command.WaitForExit();
            return output.Trim();
        }

        public void Dispose()
        {
            if (answer != null)
            {
                answer.Dispose();
            }
            if (Form != null)
            {
                Form.Dispose();
                Pump(100);
            }
        }
    }
}
