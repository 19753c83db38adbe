// Stand-in for the product's FTP server engine: reads a plain name=value config file
// and hands the serving on to FubarDev.FtpServer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EnterpriseDT.Net.FtpServer.Config;
using EnterpriseDT.Util.Debug;
using FubarDev.FtpServer;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;

namespace EnterpriseDT.Net.FtpServer.Core
{
	/// <summary>
	/// Reads port and root from a name=value config file, with root taken relative to that file's
	/// folder, then Start serves root through FubarDev.FtpServer with anonymous login; Stop shuts
	/// the host down and sets the event that Join waits on.
	/// </summary>
	public class Server
	{
		private static readonly Logger log = Logger.GetLogger("Server");

		private string configFileName;
		private int port;
		private string root;
		private ServiceProvider provider;
		private ManualResetEvent stopped = new ManualResetEvent(true);

		// appTag is not used by this stand-in.
		public Server(string configFileName, string appTag)
		{
			if (!File.Exists(configFileName))
			{
				throw new ConfigException("Config file not found: " + configFileName);
			}
			this.configFileName = configFileName;
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(configFileName))
			{
				int equals = line.IndexOf('=');
				if (equals > 0)
				{
					values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
				}
			}
			string text;
			if (!values.TryGetValue("port", out text) || !int.TryParse(text, out port) || port < 1 || port > 65535)
			{
				throw new ConfigException("Bad port in config file " + configFileName);
			}
			values.TryGetValue("root", out text);
			root = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(configFileName)), text ?? ".");
		}

		public void Start()
		{
			ServiceCollection services = new ServiceCollection();
			services.Configure<DotNetFileSystemOptions>(delegate(DotNetFileSystemOptions options) { options.RootPath = root; });
			services.Configure<FtpServerOptions>(delegate(FtpServerOptions options) { options.Port = port; });
			services.AddFtpServer(delegate(IFtpServerBuilder builder) { builder.UseDotNetFileSystem().EnableAnonymousAuthentication(); });
			provider = services.BuildServiceProvider();
			provider.GetRequiredService<IFtpServerHost>().StartAsync(CancellationToken.None).Wait();
			stopped.Reset();
			log.Info("Serving " + root + " on port " + port);
		}

		public void Stop()
		{
			if (provider == null)
			{
				return;
			}
			provider.GetRequiredService<IFtpServerHost>().StopAsync(CancellationToken.None).Wait();
			provider.Dispose();
			provider = null;
			log.Info("Stopped serving " + root + " on port " + port);
			stopped.Set();
		}

		public void Join(string prefix)
		{
			if (!string.IsNullOrEmpty(prefix))
			{
				System.Console.WriteLine(prefix);
			}
			stopped.WaitOne();
		}

		public override string ToString()
		{
			return "server " + configFileName + " on port " + port;
		}
	}
}
