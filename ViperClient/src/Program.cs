/*
 * Loads the settings, runs the main window until it closes, then saves the settings.
 */
using System;
using System.Windows.Forms;

namespace ViperClient
{
	public class Program
	{
		[STAThread]
		public static void Main()
		{
			Settings.Load();
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
			Settings.Save();
		}
	}
}
