/*
 * Drives Form1 through its menu items and window procedure, then checks each device file for the
 * commands it received. Every test gets a new temporary folder, named in STUB_HID_DEVICES, that
 * Dispose deletes along with its contents. Plug adds an empty file to that folder, and Commands
 * splits a file into 64-byte blocks and reads the first short of each. Item and Send reach Form1's
 * private members by reflection, so they depend on its field names and on WndProc.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using OcularSysTray;
using Xunit;

// Each test builds Form1 as the program does; the stand-in devices are files in a fresh folder.
public class Form1Tests : IDisposable
{
    const string Device = "hid#vid_1234&pid_0001#1";
    /// <summary>
    /// The same codes as Module1's enable, disable and one-time right-click commands.
    /// </summary>
    const short On = 1, Off = 2, RightClick = 3;
    readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public Form1Tests()
    {
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("STUB_HID_DEVICES", folder);
    }

    public void Dispose() => Directory.Delete(folder, true);

    string Plug(string name)
    {
        string path = Path.Combine(folder, name);
        File.WriteAllBytes(path, new byte[0]);
        return path;
    }

    // The first short of each 64-byte command a device received.
    static short[] Commands(string path)
    {
        byte[] bytes = File.ReadAllBytes(path);
        // 128 bytes gives two commands, read at offsets 0 and 64, while a 130-byte file fails
        // here.
        Assert.Equal(0, bytes.Length % 64);
        return Enumerable.Range(0, bytes.Length / 64).Select(i => BitConverter.ToInt16(bytes, i * 64)).ToArray();
    }

    /// <summary>
    /// A renamed menu field makes GetField return null, and the test then fails inside this lookup.
    /// </summary>
    static ToolStripMenuItem Item(Form1 form, string name) =>
        (ToolStripMenuItem)typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

    /// <summary>
    /// Invokes the protected WndProc directly with the given message and WParam. LParam is zero.
    /// </summary>
    static void Send(Form1 form, int msg, int wParam) =>
        typeof(Form1).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(form, new object[] { Message.Create(form.Handle, msg, (IntPtr)wParam, IntPtr.Zero) });

    [Fact]
    public void StartTurnsReportingOnForDevicesWithTheIdsOnly()
    {
        string device = Plug(Device);
        string other = Plug("hid#vid_9999&pid_0001#1");
        // Building the form alone sends one enable command, and only to the file whose name holds
        // the ids.
        using (new Form1())
        {
            Assert.Equal(new[] { On }, Commands(device));
            Assert.Empty(Commands(other));
        }
    }

    [Fact]
    public void MouseReportingTurnsReportingOffThenOn()
    {
        string device = Plug(Device);
        using (Form1 form = new Form1())
        {
            ToolStripMenuItem item = Item(form, "MouseReporting");
            // The first click disables and the second enables again, each changing the item's
            // text. With the start-up enable, the device sees 1, 2, 1.
            item.PerformClick();
            Assert.Equal("Mouse Reporting Disabled", item.Text);
            item.PerformClick();
            Assert.Equal("Mouse Reporting Enabled", item.Text);
            Assert.Equal(new[] { On, Off, On }, Commands(device));
        }
    }

    [Fact]
    public void OneTimeRightClickSendsItsCommand()
    {
        string device = Plug(Device);
        using (Form1 form = new Form1())
        {
            Item(form, "SetRightClick").PerformClick();
            Assert.Equal(new[] { On, RightClick }, Commands(device));
        }
    }

    [Fact]
    public void WithNoDeviceStartAndMenuItemsThrowNothing()
    {
        // With an empty folder no device is opened, and sending commands to none must throw
        // nothing.
        using (Form1 form = new Form1())
        {
            Item(form, "MouseReporting").PerformClick();
            Item(form, "SetRightClick").PerformClick();
        }
    }

    [Fact]
    public void DeviceArrivalAndRemovalReadTheDevicesAgain()
    {
        using (Form1 form = new Form1())
        {
            // The file is plugged after the form was built, so it is not open until a matching
            // message comes.
            string device = Plug(Device);
            Send(form, 0x0219, 0x0007);  // WM_DEVICECHANGE, DBT_DEVNODES_CHANGED
            // Neither a different device-change event nor another message carrying 0x8000 rereads
            // the list, so this click reaches no device.
            Send(form, 0x0200, 0x8000);  // another message with the arrival's WParam
            Item(form, "SetRightClick").PerformClick();
            Assert.Empty(Commands(device));

            Send(form, 0x0219, 0x8000);  // DBT_DEVICEARRIVAL
            Item(form, "SetRightClick").PerformClick();
            // Only the click made after arrival is recorded, because the start-up enable ran
            // before the file existed.
            Assert.Equal(new[] { RightClick }, Commands(device));

            string second = Plug("hid#vid_1234&pid_0001#2");
            File.Delete(device);
            // The reread opens only the second file, as the first is gone, so only the second gets
            // the next command.
            Send(form, 0x0219, 0x8004);  // DBT_DEVICEREMOVECOMPLETE
            Item(form, "SetRightClick").PerformClick();
            Assert.Equal(new[] { RightClick }, Commands(second));
        }
    }

    [Fact]
    public void StartConfigUtilityStartsTheUtility()
    {
        // The program starts the utility from its own folder, which under the test host is the
        // host's: the stand-in is put there for this test.
        string utilityPath = Path.Combine(Application.StartupPath, "ConfigUtility.exe");
        // True only when this test copies the executable itself, so a copy that was already there
        // is left in place afterwards.
        bool placed = !File.Exists(utilityPath);
        if (placed)
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConfigUtility.exe"), utilityPath);
        }
        try
        {
            using (Form1 form = new Form1())
            {
                Item(form, "StartConfigUtility").PerformClick();
                Process utility = null;
                // Polls up to 50 times at 100 ms, about five seconds, for a process whose command
                // line holds the utility's path.
                for (int i = 0; i < 50 && utility == null; i++, Thread.Sleep(100))
                {
                    utility = Process.GetProcesses().FirstOrDefault(p => CommandLine(p.Id).Contains(utilityPath));
                }
                Assert.NotNull(utility);
                utility.Kill();
            }
        }
        finally
        {
            if (placed)
            {
                File.Delete(utilityPath);
            }
        }
    }

    static string CommandLine(int pid)
    {
        // A process that ends between listing and reading gives an IOException and counts as not
        // matching.
        try { return File.ReadAllText("/proc/" + pid + "/cmdline"); }
        catch (IOException) { return ""; }
    }

    [Fact]
    public void ExitEndsTheProgram()
    {
        Form1 form = new Form1();
        // Exit is clicked once the form is shown, so Application.Run returns only if Exit closes
        // the form, which must then be disposed.
        form.Shown += (sender, e) => Item(form, "Exit").PerformClick();
        Application.Run(form);
        Assert.True(form.IsDisposed);
    }
}
