using System;
using System.Data;
using System.Reflection;


namespace Viper
{
	/// <summary>
	/// Summary description for FrameworkConfig.
	/// </summary>
	public static class FrameworkConfig
	{
		/// <summary>
		/// Read the xml settings file into memory.
		/// </summary>
		/// <returns></returns>
		private static DataSet ReadFile()
		{
			// Any failure to read or parse the file surfaces as a BusinessException whose inner
			// exception holds the cause.
			try
			{
				DataSet conStrings = new DataSet();
                // The settings file sits beside the assembly and is named after its CodeBase with
                // ".Config" appended; CodeBase is a URI, which ReadXml accepts as a location.
                conStrings.ReadXml(Assembly.GetExecutingAssembly().CodeBase + ".Config");
				return conStrings;
			}
			catch (Exception e)
			{
				throw new BusinessException("FrameworkConfig.ReadFile()", e, "Application settings file is unavailable.");
			}
		}

		/// <summary>
		/// Return a requested setting value.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
        private static string GetValue(string key)
        {
            try
            {
                // The whole file is reread on every property access, so edits to it take effect
                // without a restart.
                DataSet ds = ReadFile();
                // Only the first row of the "Config" table is consulted; a missing table, row or
                // column lands in the catch below.
                return ds.Tables["Config"].Rows[0][key].ToString();
            }
            catch (Exception exception)
            {
                throw new BusinessException(
                    "FrameworkConfig.GetValue(" + key + ")", exception,
                    "Unable to retrieve settings for '" + key + "'");
            }
        }
		
		/// <summary>
		/// Return default database connection string.
		/// </summary>
		public static string _DefaultConStr { get { return GetValue("DefaultConStr"); } }
		/// <summary>
		/// Return default command timeout.
		/// </summary>
		public static string _DefaultCommandTimeout { get { return GetValue("DefaultCommandTimeout"); } }

		/// <summary>
		/// Return developer email address.
		/// </summary>
		public static string _DeveloperEmail { get { return GetValue("DevEmail"); } }
		/// <summary>
		/// Return SMTP email server.
		/// </summary>
		public static string _SMTPServer { get { return GetValue("SMTPServer"); } }
	}
}
