// Stand-in for the product's config error.
using System;

namespace EnterpriseDT.Net.FtpServer.Config
{
	public class ConfigException : Exception
	{
		public ConfigException(string message) : base(message)
		{
		}
	}
}
