using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The program's global functions: its entry point, the shared mutex, and the attached devices
/// with the commands written to them. Handles and blocks are passed as raw pointers, as the
/// native calls take them.
/// </summary>
internal static unsafe class Module1
{
    /// <summary>
    /// The device's vendor and product ids in the interface path's own form. A placeholder: the
    /// real ids are not known.
    /// </summary>
    private const string DeviceIds = "vid_1234&pid_0001";

    /// <summary>
    /// Command codes written as the first short of a usb_cmd_t. Placeholders, like the ids.
    /// </summary>
    private const short EnableMouseReportingCommand = 1;
    private const short DisableMouseReportingCommand = 2;
    private const short OneTimeRightClickCommand = 3;

    private const string MutexName = "OcularSysTray";

    internal static readonly Guid HidInterfaceGuid = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");

    private const uint DIGCF_PRESENT = 0x2;
    private const uint DIGCF_DEVICEINTERFACE = 0x10;
    private const uint GENERIC_WRITE = 0x40000000;
    private const uint FILE_SHARE_READ = 0x1;
    private const uint FILE_SHARE_WRITE = 0x2;
    private const uint OPEN_EXISTING = 3;
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

    private static Mutex mutex;

    /// <summary>
    /// Handles of the devices opened by the last EnumOcularDevices.
    /// </summary>
    private static readonly List<IntPtr> devices = new List<IntPtr>();

    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new OcularSysTray.Form1());
    }

    internal static void CreateMutexObject()
    {
        mutex = new Mutex(false, MutexName);
    }

    internal static void DeleteMutexObject()
    {
        mutex.Close();
    }

    /// <summary>
    /// Closes the devices opened before, then opens every present HID interface whose path holds
    /// the device's ids.
    /// </summary>
    internal static void EnumOcularDevices()
    {
        foreach (IntPtr device in devices)
        {
            CloseHandle((void*)device);
        }
        devices.Clear();
        Guid hidGuid = HidInterfaceGuid;
        void* deviceInfo = SetupDiGetClassDevsW((_GUID*)&hidGuid, null, null, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
        _SP_DEVICE_INTERFACE_DATA interfaceData = new _SP_DEVICE_INTERFACE_DATA();
        *(int*)&interfaceData = sizeof(_SP_DEVICE_INTERFACE_DATA);
        for (uint index = 0; SetupDiEnumDeviceInterfaces(deviceInfo, null, (_GUID*)&hidGuid, index, &interfaceData); index++)
        {
            uint size = 0;
            SetupDiGetDeviceInterfaceDetailW(deviceInfo, &interfaceData, null, 0, &size, null);
            byte* detail = (byte*)Marshal.AllocHGlobal((int)size);
            // cbSize is the fixed part's size; the path follows it at byte 4.
            *(int*)detail = sizeof(_SP_DEVICE_INTERFACE_DETAIL_DATA_W);
            if (SetupDiGetDeviceInterfaceDetailW(deviceInfo, &interfaceData, (_SP_DEVICE_INTERFACE_DETAIL_DATA_W*)detail, size, null, null))
            {
                char* path = (char*)(detail + 4);
                if (new string(path).IndexOf(DeviceIds, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    IntPtr device = (IntPtr)CreateFileW(path, GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE, null, OPEN_EXISTING, 0, null);
                    if (device != INVALID_HANDLE_VALUE)
                    {
                        devices.Add(device);
                    }
                }
            }
            Marshal.FreeHGlobal((IntPtr)detail);
        }
        SetupDiDestroyDeviceInfoList(deviceInfo);
    }

    internal static void EnableMouseReporting()
    {
        SendCommand(EnableMouseReportingCommand);
    }

    internal static void DisableMouseReporting()
    {
        SendCommand(DisableMouseReportingCommand);
    }

    internal static void OneTimeRightClick()
    {
        SendCommand(OneTimeRightClickCommand);
    }

    /// <summary>
    /// Writes one zeroed command block, its first short the code, to every open device.
    /// </summary>
    private static void SendCommand(short code)
    {
        usb_cmd_t command = new usb_cmd_t();
        *(short*)&command = code;
        foreach (IntPtr device in devices)
        {
            uint written;
            WriteFile((void*)device, &command, (uint)sizeof(usb_cmd_t), &written, null);
        }
    }

    [DllImport("setupapi")]
    private static extern void* SetupDiGetClassDevsW(_GUID* classGuid, char* enumerator, void* hwndParent, uint flags);

    [DllImport("setupapi")]
    private static extern bool SetupDiEnumDeviceInterfaces(void* deviceInfoSet, _SP_DEVINFO_DATA* deviceInfoData, _GUID* interfaceClassGuid, uint memberIndex, _SP_DEVICE_INTERFACE_DATA* deviceInterfaceData);

    [DllImport("setupapi")]
    private static extern bool SetupDiGetDeviceInterfaceDetailW(void* deviceInfoSet, _SP_DEVICE_INTERFACE_DATA* deviceInterfaceData, _SP_DEVICE_INTERFACE_DETAIL_DATA_W* deviceInterfaceDetailData, uint deviceInterfaceDetailDataSize, uint* requiredSize, _SP_DEVINFO_DATA* deviceInfoData);

    [DllImport("setupapi")]
    private static extern bool SetupDiDestroyDeviceInfoList(void* deviceInfoSet);

    [DllImport("kernel32")]
    private static extern void* CreateFileW(char* fileName, uint desiredAccess, uint shareMode, _SECURITY_ATTRIBUTES* securityAttributes, uint creationDisposition, uint flagsAndAttributes, void* templateFile);

    [DllImport("kernel32")]
    private static extern bool WriteFile(void* file, void* buffer, uint numberOfBytesToWrite, uint* numberOfBytesWritten, _OVERLAPPED* overlapped);

    [DllImport("kernel32")]
    private static extern bool CloseHandle(void* handle);

    [DllImport("user32")]
    internal static extern void* RegisterDeviceNotificationW(void* recipient, void* notificationFilter, uint flags);

    [DllImport("user32")]
    internal static extern bool UnregisterDeviceNotification(void* handle);
}
