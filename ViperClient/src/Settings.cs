/*
 * Keeps the client's settings in static fields. Load takes the server name from the lbUrl app
 * setting, then, when the settings file exists, takes it and the other connection values from that
 * file's four lines. Save writes those four lines back.
 */
using System;
using System.Configuration;
using System.IO;
using RemotingTypes;

namespace ViperClient
{
	/// <summary>
	/// The client's settings. The connection's are kept in a file in the user's application data,
	/// the user name and password only when they are to be remembered.
	/// </summary>
	public class Settings
	{
		public class Connection
		{
			public static bool RememberCredentials;
			public static int Port;
			public static string ServerName = "";
			public static string UserName = "";
			public static string Password = "";
		}

		public class Search
		{
			public static MasterDocument[] MasterDocuments;
			public static bool RestoreSession;
		}

		public static int AccountID;
		public static UserAccountType AccountType;

		private static string FileName
		{
			get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Viper"), "ViperClient.settings"); }
		}

		public static void Load()
		{
			Connection.ServerName = ConfigurationManager.AppSettings["lbUrl"];
			if (!File.Exists(FileName))
				return;
			string[] Lines = File.ReadAllLines(FileName);
			// The lines are, in order: whether to remember the credentials, the server name, the
			// user name and the password, which is the order Save writes them in. A file with
			// fewer lines, or a first line that bool.Parse rejects, makes Load throw.
			Connection.RememberCredentials = bool.Parse(Lines[0]);
			Connection.ServerName = Lines[1];
			Connection.UserName = Lines[2];
			Connection.Password = Lines[3];
		}

		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FileName));
			bool Remember = Connection.RememberCredentials;
			File.WriteAllLines(FileName, new string[] { Remember.ToString(), Connection.ServerName,
				Remember ? Connection.UserName : "", Remember ? Connection.Password : "" });
		}
	}
}
