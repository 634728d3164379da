/*
 * Checks the machine's manufacturer and model through WMI, works out which update folder is
 * installed, and reads a registry marker that says whether this run resumes after a reboot. On a
 * resumed run the constructor clears the marker and flashes the firmware straight away. Otherwise
 * the user ticks the box and clicks Upgrade, which calls go: it finds the .bin file, checks the
 * service and driver versions, and then either flashes or runs the setup program. In the setup
 * case a timer waits for setup to end and then reboots, and FormClosing writes the resume marker.
 * The brand field must be set before return_key, fileGet and recordControl run, because all three
 * branch on it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows.Forms;

namespace meFW
{
    public partial class Form1 : Form
    {
        bool icls;                                               // Service is exist or not
        string target;                                                  // Service version
        string standard = "1,55,66,0";                                  // MeFW2 command line version : 1,55,66,0
        bool service_u = false;                                          // Service does'nt need to update ? Default:false

        bool driver_u = true;                                           // Driver does need to update ? default:true
        string exe = Application.StartupPath + "\\SetupME.exe";        // Me client driver execute file path
        string tool = Application.StartupPath + "\\FWUpdLcl64.exe";    // Upgrade tool path

        string Service_name = "Intel(R) Capability Licensing Service TCP IP Interface"; // Service name

        /// <summary>
        /// Set by status to 1, 2 or 3 (run the setup program) or 4 (flash directly); install
        /// switches on it.
        /// </summary>
        int choice = 0;         
        string binpath;         // ME firmware file path
        /// <summary>
        /// Set only by timer1_Tick once setup has ended; FormClosing turns it into the "1" marker.
        /// </summary>
        bool force_flag = false;
        /// <summary>
        /// Path stored in the registry for a later launch; filled by fileGet during go.
        /// </summary>
        string force_exe = null;
        /// <summary>
        /// True when return_key finds the resume marker, which sends the constructor into the flash
        /// path.
        /// </summary>
        bool need = false;
        /// <summary>
        /// "0" clears and "1" sets the resume marker in recordControl.
        /// </summary>
        string onOFF = null;
        /// <summary>
        /// "G", "A" or "empty" from brand_chk; it stays null when both update folders exist, and
        /// then no brand branch matches anywhere.
        /// </summary>
        string brand = null;
        /// <summary>
        /// Set by manuf for the listed models; it chooses which branch flash takes.
        /// </summary>
        bool msgShow = false;

        /// <summary>
        /// brand_chk must run before return_key, which reads brand. A resumed run clears the marker
        /// with "0" before flashing, so a later start does not flash again. Flashing happens inside
        /// the constructor, before Application.Run shows the form.
        /// </summary>
        public Form1()
        {
            // The match is exact and case-sensitive; any other value ends the process before the
            // form is built.
            if (manuf() == "NORRANO")
            {
                brand_chk(out brand);
                return_key(out need);

                InitializeComponent();
                // Hides the title-bar close button, so the Exit button and shutdowns are the only
                // ways to close.
                this.ControlBox = false;
                label1.Text = "Notice!!\r\nPlease save your documents and close all program windows before executing this upgrade.\nAfter firmware upgrade is completed, the system will automatically shutdown without warning.\nPlease DO NOT press keyboard, click mouse during upgrade process.";
                if (need)
                {
                    checkBox1.Checked = true;
                    checkBox1.Enabled = false;
                    btn_go.Enabled = false;
                    btn_exit.Enabled = false;
                    getBin(out binpath);
                    onOFF = "0";
                    recordControl(ref onOFF);
                    flash();
                }
            }
            else
            {
                MessageBox.Show("Only support NORRANO brand!!", "ME Firmware upgrade");
                Environment.Exit(Environment.ExitCode);
            }
        }

        /// <summary>
        /// Reads Win32_ComputerSystem; if there are several rows, the last one wins. Sets msgShow
        /// as a side effect and returns the Manufacturer string.
        /// </summary>
        string manuf()
        {
            string result = null;
            string model = null;
            ManagementObjectSearcher mos = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_computersystem");
            foreach (ManagementObject os in mos.Get())
            {
                result = os["Manufacturer"].ToString();
                model = os["Model"].ToString();
            }
            if (model == "P15FV5" || model == "P15FR5" || model == "P15FV7" || model == "P15FR7" || model == "P16G" || model == "P17FV5" || model == "P17FR5"
                || model == "P17FV7" || model == "Q25NV5" || model == "Sabre 15" || model == "Sabre 17" || model == "SabrePro 15" || model == "P45W" || model == "P47W")
            {
                msgShow = true;
            }
            return result;
        }

        /// <summary>
        /// Gives "G" when only the first folder exists and the first .exe in its temp folder has
        /// "mefw" in its path, "A" for the same test on the second folder, and "empty" when neither
        /// folder exists or the test fails.
        /// </summary>
        void brand_chk(out string output)
        {
            string result = null;
            bool smartUpdate = Directory.Exists(@"C:\Program Files\Smart Update");
            bool driverUpdate = Directory.Exists(@"C:\Program Files\Drivers Update");

            if (smartUpdate && !driverUpdate)
            {
                string[] files = Directory.GetFiles(@"C:\Program Files\Smart Update\temp", "*.exe");
                if (files.Length > 0)
                {
                    // files[0] is a full path, so the length test covers the whole path, and
                    // Contains is case-sensitive; only the first file returned is tested.
                    if (files[0].Length >= 8 && files[0].Contains("mefw"))
                    {
                        result = "G";
                    }
                    else
                    {
                        result = "empty";
                    }
                }
                else
                {
                    result = "empty";
                }
            }
            else if (!smartUpdate && driverUpdate)
            {
                string[] files = Directory.GetFiles(@"C:\Program Files\Drivers Update\temp", "*.exe");
                if (files.Length > 0)
                {
                    if (files[0].Length >= 8 && files[0].Contains("mefw"))
                    {
                        result = "A";
                    }
                    else
                    {
                        result = "empty";
                    }
                }
                else
                {
                    result = "empty";
                }
            }
            else if (!smartUpdate && !driverUpdate)
            {
                result = "empty";
            }
            output = result;
        }

        /// <summary>
        /// For "G" or "A" the answer comes from the "return" value under that brand's HKLM key,
        /// where "1" means resume. For "empty" it comes from whether a MeFwUpdate subkey exists
        /// under HKCU\Software, matched case-insensitively.
        /// </summary>
        void return_key(out bool output)
        {
            bool result = false;
            // Both keys start at the hive roots, so the Close calls below still have an object
            // when no branch opens a subkey.
            Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey reg_current = Microsoft.Win32.Registry.CurrentUser;
            if (brand == "G")
            {
                reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\SmartUpdate", true);
            }
            else if (brand == "A")
            {
                reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\DriversUpdate", true);
            }
            if (brand == "G" || brand == "A")
            {
                if (reg.GetValue("return").ToString() == "1")
                {
                    result = true;
                }
                else if (reg.GetValue("return").ToString() == "0")
                {
                    result = false;
                }
            }
            else if (brand == "empty")
            {
                reg_current = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);
                foreach (string name in reg_current.GetSubKeyNames())
                {
                    if (string.Equals(name, "MeFwUpdate", StringComparison.OrdinalIgnoreCase))
                    {
                        result = true;
                        break;
                    }
                }
            }
            reg.Close();
            reg_current.Close();
            output = result;
        }

        /// <summary>
        /// Takes the first .bin file in the program folder and throws IndexOutOfRangeException when
        /// there is none.
        /// </summary>
        void getBin(out string output)
        {
            string result = null;
            result = Directory.GetFiles(Application.StartupPath, "*.bin")[0];
            output = result;
        }

        /// <summary>
        /// Scans the service subkeys for Service_name, ignoring case. It reads ImagePath, strips
        /// the surrounding quotes and returns that file's ProductVersion. When no match is found,
        /// service_exist is false and ver is null.
        /// </summary>
        void serviceCheck(out bool service_exist, out string ver)        // check CLS service exist or not
        {
            string result = null;
            bool service_ck = false;
            string target_key = @"SYSTEM\CurrentControlSet\Services";
            Microsoft.Win32.RegistryKey reg1 = Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey service_key = Microsoft.Win32.Registry.LocalMachine;

            reg1 = reg1.OpenSubKey(target_key, true);
            foreach (string names in reg1.GetSubKeyNames())
            {
                if (string.Equals(names, Service_name, StringComparison.OrdinalIgnoreCase))
                {
                    service_ck = true;
                    service_key = service_key.OpenSubKey(target_key + "\\" + names, true);
                    result = FileVersionInfo.GetVersionInfo(service_key.GetValue("ImagePath").ToString().Trim(new char[] { '\"' })).ProductVersion;
                    break;
                }
            }
            reg1.Close();
            service_key.Close();
            service_exist = service_ck;
            ver = result;
        }

        /// <summary>
        /// Sets service_u by comparing target with standard part by part, where the first part that
        /// differs decides; a missing service forces an update. It then sets driver_u and maps the
        /// two flags to choice.
        /// </summary>
        void status()    // confirm ME firmware upgrade is to do or not ? service / driver
        {
            if (icls && target != null)      // CLS already exist and target is not null
            {
                string[] standardAry = standard.Split(',');     // CLS tool version : 1,55,66,0
                // If target has neither ',' nor '.', this array keeps four nulls.
                // Convert.ToInt32(null) returns 0, so the first comparison is 1 > 0 and service_u
                // becomes true.
                string[] targetAry = new string[4];
                if (target.Contains(","))     // target format : a,b,c,d
                {
                    targetAry = target.Split(',');
                }
                else if (target.Contains("."))    // target format : a.b.c.d
                {
                    targetAry = target.Split('.');
                }

                for (int i = 0; i < 4; i++)      // compare
                {
                    int s = Convert.ToInt32(standardAry[i]);
                    int t = Convert.ToInt32(targetAry[i]);
                    if (s == t)
                    {
                        service_u = false;
                        continue;
                    }
                    else if (s > t)    // s > t : service does need to update
                    {
                        service_u = true;
                        break;
                    }
                    else if (s < t)    // s < t : service doesn't need to update
                    {
                        service_u = false;
                        break;
                    }
                }
            }
            else
            {
                service_u = true;
            }
            
            // driver_u stays at its default of true unless a PnP device with this exact trimmed
            // name exists; in that case medriver decides from the installed driver version.
            ManagementObjectSearcher mos2 = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity");
            foreach (ManagementObject os in mos2.Get())
            {
                if (os["Name"] != null)
                {
                    string name = os["Name"].ToString().Trim();
                    if (name == "Intel(R) Management Engine Interface")
                    {
                        driver_u = false;
                        medriver();
                        break;
                    }
                }
            }

            if (service_u == false && driver_u == true)		// driver update only
            {
                choice = 1;      // Execute SetupMe.exe
            }
            else if (service_u == true && driver_u == false)		// service update only
            {
                choice = 2;      // Execute SetupMe.exe
            }
            else if (service_u == true && driver_u == true)		// service and driver update
            {
                choice = 3;      // Execute SetupMe.exe
            }
            else if (service_u == false && driver_u == false)		// nothing to update : start directly to upgrade ME firmware.
            {
                choice = 4;        // go to ME firmware upgrade process directly.
            }
        }

        /// <summary>
        /// Takes the PathName of the first system driver whose Description contains the first 11
        /// characters of DriverName. It reads that file's ProductVersion and compares it part by
        /// part with 11.7.0.1040; for example, 11.6.x gives 7&gt;6, so driver_u becomes true.
        /// </summary>
        void medriver()
        {
            string DriverName = "Intel(R) Management Engine Interface";
            string pathname = null;
            string description = null;
            string ver = null;

            ManagementObjectSearcher mos = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_SystemDriver");

            foreach (ManagementObject os in mos.Get())
            {
                if (os["Description"] != null)
                {
                    description = os["Description"].ToString().Trim();   // " Intel(R) Management Engine Interface"
                    if (description.Contains(DriverName.Substring(0, 11)))
                    {
                        pathname = os["PathName"].ToString();
                        break;
                    }
                }
            }
            // \SystemRoot\system32\DRIVERS\Intel_MEI59630.sys
            if (File.Exists(pathname))
            {
                ver = FileVersionInfo.GetVersionInfo(pathname).ProductVersion;  // Get target version
            }

            string[] standardAry = "11.7.0.1040".Split('.');  // ME driver 11.7.0.1040
            string[] targetAry = ver.Split('.');  // target version

            for (int i = 0; i < 4; i++)      // compare
            {
                int s = Convert.ToInt32(standardAry[i]);
                int t = Convert.ToInt32(targetAry[i]);
                if (s == t)
                {
                    driver_u = false;
                    continue;
                }
                else if (s > t)    // s > t : driver does need to update
                {
                    driver_u = true;
                    break;
                }
                else if (s < t)    // s < t : driver doesn't need to update
                {
                    driver_u = false;
                    break;
                }
            } 
        }

        /// <summary>
        /// Cases 1 to 3 do the same thing: start the setup program and start polling for its exit
        /// every 3000 ms. Case 4 flashes without installing anything.
        /// </summary>
        void install(ref int input)      // install ME client driver 
        {
            switch (input)
            {
                case 1:		// driver update only
                    Process.Start(exe);
                    timer1.Start();
                    break;
                
                case 2:		// serivce update only
                    Process.Start(exe);
                    timer1.Start();
                    break;

                case 3:		// serivce update and driver update
                    Process.Start(exe);
                    timer1.Start();
                    break;

                case 4:		// goto upgrade ME firmware directly.
                    flash();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The listed models get instructions, then the tool runs with -f and the .bin path, and
        /// the code waits for it before a shutdown with a 2-second delay. All other models run the
        /// tool with extra switches and do not wait.
        /// </summary>
        void flash()     // upgrade ME firmware process
        {
            if (msgShow)
            {
                MessageBox.Show("Please do following step after system shutdown.\n(1) Unplug AC.\n(2) Plug AC.\n(3) Switch on the Power.", "ME Firmware upgrade");
                Process tool_process = Process.Start(tool, "-f \"" + binpath + "\"");
                tool_process.WaitForExit();
                Process.Start("shutdown", "-s -t 2");
            }
            else if (msgShow == false)
            {
                Process.Start(tool, "-f \"" + binpath + "\" -FORCERESET -allowsv");
            }
        }

        /// <summary>
        /// Stops polling and asks for a restart in 2 seconds as soon as no process named SetupMe is
        /// running. It sets force_flag first so the closing handler records the resume marker.
        /// </summary>
        void timer1_Tick(object sender, EventArgs e)
        {
            if (Process.GetProcessesByName("SetupMe").Length == 0)
            {
                timer1.Stop();
                force_flag = true;
                Process.Start("shutdown", "-r -t 2");
            }
        }

        /// <summary>
        /// The order matters: binpath is used by flash, force_exe by recordControl when closing,
        /// and icls/target by status, which sets the choice that install reads.
        /// </summary>
        void go()
        {
            getBin(out binpath);
            fileGet(out force_exe);
            serviceCheck(out icls, out target);
            status();
            install(ref choice);
        }

        /// <summary>
        /// For "G" or "A" it returns the first .exe in that brand's temp folder; for "empty" it
        /// returns this program's own executable; for a null brand it returns null.
        /// </summary>
        void fileGet(out string output)
        {
            string result = null;

            if (brand == "G")      // C:\Program Files\Smart Update\temp : NORRANO MeFwUpdate.exe file
            {
                result = Directory.GetFiles(@"C:\Program Files\Smart Update\temp", "*.exe")[0];
            }
            else if (brand == "A")
            {
                result = Directory.GetFiles(@"C:\Program Files\Drivers Update\temp", "*.exe")[0];
            }
            else if (brand == "empty")
            {
                result = Process.GetCurrentProcess().MainModule.FileName;
            }
            output = result;
        }

        /// <summary>
        /// Both buttons share this handler and are told apart by their Name property.
        /// </summary>
        private void btn_click(object sender, EventArgs e)
        {
            string name = ((Button)sender).Name;
            switch (name)
            {
                case "btn_go":
                    if (checkBox1.Checked)
                    {
                        // Disabling the controls before go keeps them from being clicked again
                        // while the upgrade runs.
                        checkBox1.Enabled = false;
                        btn_go.Enabled = false;
                        btn_exit.Enabled = false;
                        go();
                    }
                    else if (!checkBox1.Checked)
                    {
                        MessageBox.Show("Please make [I Agreed] option to be checked.", "ME Firmware upgrade");
                    }
                    break;

                case "btn_exit":
                    Environment.Exit(Environment.ExitCode);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Records "1" only when the timer saw setup finish and requested the restart; every other
        /// close records "0".
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (force_flag)
            {
                onOFF = "1";
            }
            else if (!force_flag)
            {
                onOFF = "0";
            }
            recordControl(ref onOFF);
        }

        /// <summary>
        /// Opens the brand's HKLM key, or for "empty" makes sure HKCU RunOnce exists. "1" stores
        /// return=1 and force_exe for "G" or "A". For "empty" it adds a RunOnce value, which
        /// Windows runs once at the next logon, and creates the HKCU\Software\MeFwUpdate marker
        /// that return_key looks for. "0" resets the values or deletes that marker.
        /// </summary>
        void recordControl(ref string input)
        {
            Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey reg_current = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", true);
            Microsoft.Win32.RegistryKey reg_empty = Microsoft.Win32.Registry.CurrentUser;

            if (brand == "G")
            {
                reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\SmartUpdate", true);
            }
            else if (brand == "A")
            {
                reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\DriversUpdate", true);
            }
            else if (brand == "empty" && reg_current == null)
            {
                reg_current = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion", true);
                // reg_current now points at the CurrentVersion key, which is closed at the end.
                reg_current.CreateSubKey("RunOnce").Close();
            }

            if (input == "1")
            {
                if (brand == "G" || brand == "A")
                {
                    reg.SetValue("return", "1");
                    reg.SetValue("return_path", force_exe);
                }
                else if (brand == "empty")
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", true);
                    key.SetValue("MeFwUpdate", force_exe);
                    key.Close();

                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\MeFwUpdate").Close();
                }
            }
            else if (input == "0")
            {
                if (brand == "G" || brand == "A")
                {
                    reg.SetValue("return", "0");
                    reg.SetValue("return_path", "");
                }
                else if (brand == "empty")
                {
                    reg_empty = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);

                    foreach (string names in reg_empty.GetSubKeyNames())
                    {
                        if (string.Equals(names, "MeFwUpdate", StringComparison.OrdinalIgnoreCase))
                        {
                            reg_empty.DeleteSubKey("MeFwUpdate");
                            break;
                        }
                    }
                    reg_empty.Close();
                }
            }
            reg.Close();
            // The null-conditional call is needed because opening RunOnce returns null when the
            // key is missing and brand is not "empty".
            reg_current?.Close();
        }
    }
}
