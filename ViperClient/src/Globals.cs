namespace ViperClient
{
	/// <summary>
	/// What the whole client shares while it runs.
	/// </summary>
	public class Globals
	{
		/// <summary>
		/// The proxy of the connection to the search server; null while not connected.
		/// </summary>
		public static object RemotingConnection;

		public static string _UserName;

		public static string _FilePathAndName;
	}
}
