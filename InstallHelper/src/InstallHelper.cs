/*
 * Creates or replaces UserCode.dat in a Viper folder under the common application data directory,
 * holding a fixed prefix followed by a new GUID, and shows any error in a message box.
 */
using System;
using System.Configuration.Install;
using System.Management;
using System.Security.Principal;
using System.Windows;
using System.Windows.Forms;
using System.IO;


namespace Viper
{
    public class InstallHelper
    {
        
        public static void CreateUserCode()
        {
            try
            {
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Viper"))
                {
                    // WriteAllText cannot create missing folders, so this must run first.
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Viper");
                }
                var codePrefix = "aca";
                var guid = Guid.NewGuid();
                // Overwrites any existing file, so each call replaces the previous code.
                File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Viper\UserCode.dat",
                    codePrefix+guid);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            


        }

    }
}
