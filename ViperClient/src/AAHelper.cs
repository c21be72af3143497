using System;
using System.Configuration;
using System.Net;

namespace ViperClient
{
	public class AAHelper
	{
		/// <summary>
		/// Whether the address of the setting internetTestUrl answers within two seconds.
		/// </summary>
		public static bool TestInternetConnection()
		{
			try
			{
				HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["internetTestUrl"]);
				Request.Method = "HEAD";
				Request.Timeout = 2000;
				Request.GetResponse().Close();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
