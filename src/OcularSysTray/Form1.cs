/*
 * Runs as an invisible form whose only visible part is a tray icon with a context menu. The
 * constructor builds the UI, then calls Module1 to create the mutex, enumerate devices and enable
 * mouse reporting. Last it creates the Notification, and WndProc forwards every window message to
 * it. Menu clicks and a tray double click map to Module1 calls, and Exit removes the mutex and the
 * notification before closing.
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
  
  public partial class Form1 : System.Windows.Forms.Form {
    
    private Notification notification;
    
    private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
    
    private System.Windows.Forms.NotifyIcon notifyIcon1;
    
    private System.Windows.Forms.ToolStripMenuItem Exit;
    
    private System.Windows.Forms.ToolStripMenuItem MouseReporting;
    
    private System.Windows.Forms.ToolStripMenuItem StartConfigUtility;
    
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    
    private System.Windows.Forms.ToolStripMenuItem SetRightClick;
    
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    
    private System.ComponentModel.IContainer components;
    
    public Form1() {
      try {
        this.InitializeComponent();
        Module1.CreateMutexObject();
        Module1.EnumOcularDevices();
        Module1.EnableMouseReporting();
        this.notification = new Notification(this);
        this.notification.CreateNotification();
      }
      catch {
        // If any setup step throws, this releases what InitializeComponent built and rethrows, so
        // the caller sees the original exception.
        base.Dispose(true);
        throw;
      }
    }
    
    protected override void WndProc(ref System.Windows.Forms.Message m) {
      this.notification.HandleNotification(ref m);
      base.WndProc(ref m);
    }
    
    void DisposeComponents() {
      if (components != null) {
        components.Dispose();
      }
    }
    
    /// <summary>
    /// Zero opacity, no taskbar button and the minimized state keep the form unseen while it still
    /// serves as the window that receives messages.
    /// </summary>
    void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
      this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.StartConfigUtility = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.MouseReporting = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.SetRightClick = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.Exit = new System.Windows.Forms.ToolStripMenuItem();
      this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
      this.contextMenuStrip1.SuspendLayout();
      this.SuspendLayout();
      this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
          this.StartConfigUtility,
          this.toolStripSeparator1,
          this.MouseReporting,
          this.toolStripSeparator2,
          this.SetRightClick,
          this.toolStripSeparator3,
          this.Exit});
      this.contextMenuStrip1.Name = "contextMenuStrip1";
      this.contextMenuStrip1.Size = new System.Drawing.Size(211, 110);
      this.StartConfigUtility.Image = ((System.Drawing.Image)(resources.GetObject("StartConfigUtility.Image")));
      this.StartConfigUtility.Name = "StartConfigUtility";
      this.StartConfigUtility.Size = new System.Drawing.Size(210, 22);
      this.StartConfigUtility.Text = "Start Configuration Utility";
      this.StartConfigUtility.Click += new System.EventHandler(this.StartConfigUtility_Click);
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(207, 6);
      this.MouseReporting.Checked = true;
      this.MouseReporting.CheckOnClick = true;
      this.MouseReporting.CheckState = System.Windows.Forms.CheckState.Checked;
      this.MouseReporting.Name = "MouseReporting";
      this.MouseReporting.Size = new System.Drawing.Size(210, 22);
      this.MouseReporting.Text = "Mouse Reporting Enabled";
      this.MouseReporting.Click += new System.EventHandler(this.MouseReporting_Click);
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(207, 6);
      this.SetRightClick.Name = "SetRightClick";
      this.SetRightClick.Size = new System.Drawing.Size(210, 22);
      this.SetRightClick.Text = "One Time Right Click";
      this.SetRightClick.Click += new System.EventHandler(this.SetRightClick_Click);
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new System.Drawing.Size(207, 6);
      this.Exit.Image = ((System.Drawing.Image)(resources.GetObject("Exit.Image")));
      this.Exit.Name = "Exit";
      this.Exit.Size = new System.Drawing.Size(210, 22);
      this.Exit.Text = "Exit";
      this.Exit.Click += new System.EventHandler(this.Exit_Click);
      this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
      this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
      this.notifyIcon1.Text = "Ocular Mini Control";
      this.notifyIcon1.Visible = true;
      this.notifyIcon1.DoubleClick += new System.EventHandler(this.SetRightClick_Click);
      this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseClick);
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(284, 262);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Name = "Form1";
      this.Opacity = 0D;
      this.ShowInTaskbar = false;
      this.Text = "Form1";
      this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
      this.contextMenuStrip1.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    
    private void Exit_Click(System.Object sender, System.EventArgs e) {
      Module1.DeleteMutexObject();
      this.notification.DeleteNotification();
      // Mono's NotifyIcon does not join the components container, so Dispose would miss it and
      // its finalizer would reach the closed display at shutdown.
      this.notifyIcon1.Dispose();
      this.Close();
    }
    
    private void StartConfigUtility_Click(System.Object sender, System.EventArgs e) {
      // The executable is found next to this program, not in the current working directory.
      System.Diagnostics.Process.Start(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "ConfigUtility.exe"));
    }
    
    private void MouseReporting_Click(System.Object sender, System.EventArgs e) {
      // CheckOnClick has already flipped Checked before Click fires, so an unchecked item here
      // means the user just turned reporting off.
      if (sender == this.MouseReporting && !this.MouseReporting.Checked) {
        this.MouseReporting.Checked = false;
        Module1.DisableMouseReporting();
        this.MouseReporting.Text = "Mouse Reporting Disabled";
      }
      else {
        this.MouseReporting.Checked = true;
        Module1.EnableMouseReporting();
        this.MouseReporting.Text = "Mouse Reporting Enabled";
      }
    }

    private void notifyIcon1_MouseClick(System.Object sender, System.Windows.Forms.MouseEventArgs e) {
      if (e.Button == System.Windows.Forms.MouseButtons.Left) {
        // A left click opens the same menu as a right click by calling NotifyIcon's non-public
        // ShowContextMenu through reflection.
        typeof(System.Windows.Forms.NotifyIcon).GetMethod("ShowContextMenu", (BindingFlags.Instance | BindingFlags.NonPublic)).Invoke(this.notifyIcon1, new object[0]);
      }
    }
    
    private void SetRightClick_Click(System.Object sender, System.EventArgs e) {
      Module1.OneTimeRightClick();
    }
    
    protected override void Dispose(bool disposing) {
      if (disposing) {
        try {
          this.DisposeComponents();
        }
        finally {
          // The finally block runs the base disposal even when disposing the components throws.
          base.Dispose(true);
        }
      }
      else {
        base.Dispose(false);
      }
    }
  }
}
