/*
 * Hooks a form's window into device-change broadcasts for HID interfaces and, on an arrival or a
 * completed removal, has Module1 reopen its device list. CreateNotification registers the window
 * and keeps the returned handle in hDevNotify. HandleNotification is fed the window's messages,
 * and DeleteNotification gives the stored handle back. That handle is the only state shared
 * between registering and unregistering.
 */
namespace OcularSysTray {
  using System;
  using System.ComponentModel;
  using System.ComponentModel.Design;
  using System.Configuration;
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using Microsoft.Win32;
  using System.Windows.Forms;

  public class Notification : System.ComponentModel.Component {
    private System.Windows.Forms.Form form;
    private System.ComponentModel.Container components;
    /// <summary>
    /// Set by CreateNotification and stays null until that call succeeds. DeleteNotification
    /// unregisters it only when it is set.
    /// </summary>
    private unsafe void* hDevNotify;
    
    public Notification(System.Windows.Forms.Form aForm) {
      try {
        this.InitializeComponent();
        this.form = aForm;
      }
      catch {
        // If setup throws, the half-built component is disposed before the exception goes on.
        base.Dispose(true);
        throw;
      }
    }
    
    /// <summary>
    /// This constructor never sets form, so only the other constructor fits a later
    /// CreateNotification, which reads this.form.Handle.
    /// </summary>
    public Notification(System.ComponentModel.IContainer container) {
      try {
        container.Add(this);
        this.InitializeComponent();
      }
      catch {
        base.Dispose(true);
        throw;
      }
    }
    
    /// <summary>
    /// The failure text is carried in errMsg, not in Exception.Message.
    /// </summary>
    public class NotificationException : System.Exception {
      
      public System.String errMsg;
    }
    
    void DisposeComponents() {
      if (components != null) {
        components.Dispose();
      }
    }

    void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
    }
    
    private const int WM_DEVICECHANGE = 0x0219;
    
    private const int DBT_DEVICEARRIVAL = 0x8000;
    
    private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
    
    private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
    
    private const uint DEVICE_NOTIFY_WINDOW_HANDLE = 0;
    
    /// <summary>
    /// Registers the form's window for arrivals and removals of HID device interfaces.
    /// </summary>
    public unsafe void CreateNotification() {
      _DEV_BROADCAST_DEVICEINTERFACE_W filter = new _DEV_BROADCAST_DEVICEINTERFACE_W();
      // dbcc_size, dbcc_devicetype, dbcc_reserved, then dbcc_classguid at byte 12.
      int* header = (int*)&filter;
      // dbcc_size gets the whole structure's size and the type is device interface. dbcc_reserved
      // stays zero from the new struct.
      header[0] = sizeof(_DEV_BROADCAST_DEVICEINTERFACE_W);
      header[1] = DBT_DEVTYP_DEVICEINTERFACE;
      *(System.Guid*)(header + 3) = Module1.HidInterfaceGuid;
      // With DEVICE_NOTIFY_WINDOW_HANDLE the broadcasts reach the window as WM_DEVICECHANGE
      // messages, which HandleNotification then filters.
      this.hDevNotify = Module1.RegisterDeviceNotificationW((void*)this.form.Handle, &filter, DEVICE_NOTIFY_WINDOW_HANDLE);
      if (this.hDevNotify == null) {
        throw new NotificationException { errMsg = "RegisterDeviceNotification failed" };
      }
    }
    
    /// <summary>
    /// A device plugged in or pulled out makes the device list be read again.
    /// </summary>
    public void HandleNotification(ref System.Windows.Forms.Message m) {
      // Other device-change events, such as DBT_DEVNODES_CHANGED (7), are ignored. A removal
      // rereads the list as well, which closes every handle opened before, the pulled device's
      // included.
      if (m.Msg == WM_DEVICECHANGE && ((int)m.WParam == DBT_DEVICEARRIVAL || (int)m.WParam == DBT_DEVICEREMOVECOMPLETE)) {
        Module1.EnumOcularDevices();
      }
    }
    
    public unsafe void DeleteNotification() {
      if (this.hDevNotify != null) {
        Module1.UnregisterDeviceNotification(this.hDevNotify);
      }
    }
    
    protected override void Dispose(bool disposing) {
      if (disposing) {
        try {
          this.DisposeComponents();
        }
        finally {
          base.Dispose(true);
        }
      }
      else {
        base.Dispose(false);
      }
    }
  }
}
