// Stand-in for the maker's configuration utility, which cannot be had: a plain window titled
// "Configuration Utility", so that the tray program's menu item has a program to start.
using System;
using System.Windows.Forms;

internal static class ConfigUtility
{
    [STAThread]
    private static void Main()
    {
        Application.Run(new Form { Text = "Configuration Utility" });
    }
}
