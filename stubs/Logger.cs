// Stand-in for the product's logging utility: hands each call on to log4net.
using System;
using EnterpriseDT.Net.FtpServer.Common;
using log4net;

namespace EnterpriseDT.Util.Debug
{
	public class Logger
	{
		private ILog log;

		private Logger(ILog log)
		{
			this.log = log;
		}

		public static Logger GetLogger(string name)
		{
			return new Logger(LogManager.GetLogger(typeof(Logger).Assembly, name));
		}

		// The tag is printed by the "%property{tag}" of the log4net pattern.
		public static void SetTag(ILogTag tag)
		{
			GlobalContext.Properties["tag"] = tag.Tag;
		}

		public static void ClearTag()
		{
			GlobalContext.Properties.Remove("tag");
		}

		public void Info(string message)
		{
			log.Info(message);
		}

		public void Warn(string message)
		{
			log.Warn(message);
		}

		public void Error(string format, Exception e, params object[] args)
		{
			log.Error(string.Format(format, args), e);
		}
	}
}
