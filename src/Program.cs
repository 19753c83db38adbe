using System;
using System.Collections.Generic;
using System.IO;
using EnterpriseDT.Net.FtpServer.Common;
using EnterpriseDT.Net.FtpServer.Config;
using EnterpriseDT.Net.FtpServer.Core;
using EnterpriseDT.Util.Debug;
using log4net.Config;
namespace EnterpriseDT.Net.FtpServer.Console
{
	class Program
	{
		private static readonly Logger log = Logger.GetLogger("Console");

		// used to distinguish errors that are logged from this tool
		private static ILogTag logTag = new LogTag("Console");

		private const string CONFIG_FILE_NAME = "config.sdf";

		static void Main(string[] args)
		{
            try
            {
                Logger.SetTag(logTag);

				// Setup logging
				string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				string mainDir = Path.Combine(
					appData,
					"Sample Vendor\\Complete FTP");
            	string logConfigFile = Path.Combine(mainDir, "Logs\\LogConfig.xml");
				if (File.Exists(logConfigFile))
				{
					try
					{
						XmlConfigurator.ConfigureAndWatch(new FileInfo(logConfigFile));
					}
					catch (Exception e)
					{
						log.Error("Error reading logging config ({0})", e, logConfigFile);
						// A bad log config file falls back to the default setup, so startup still
						// continues.
						XmlConfigurator.Configure();
					}
				}
				else
				{
					XmlConfigurator.Configure();
					
				}

				// Accepts only file argument (config file name) 
            	log.Info("ConfigPath = " + Settings.Default.ConfigPath);
				log.Info("User = " + Environment.UserName);

            	string configFileName;
            	// The config file is the first argument if given, then the ConfigPath setting
            	// unless it is "DEFAULT" in any case, then config.sdf in the current folder, then
            	// config.sdf in the shared data folder; otherwise the exception gives exit code 1.
            	if (args.Length > 0)
            	{
            		configFileName = args[0];
            	}
            	else if (Settings.Default.ConfigPath.ToUpper() != "DEFAULT")
				{
					configFileName = Settings.Default.ConfigPath;
				}
            	else if (File.Exists(Path.Combine(
					Directory.GetCurrentDirectory(), CONFIG_FILE_NAME)))
				{
					configFileName = Path.Combine(
						Directory.GetCurrentDirectory(), CONFIG_FILE_NAME);
				}
				else if (File.Exists(Path.Combine(
					mainDir, CONFIG_FILE_NAME)))
				{
					configFileName = Path.Combine(
						mainDir, CONFIG_FILE_NAME);
				}
            	else
				{
					throw new ConfigException("Cannot find config file.");
				}

            	string appTag = null;

            	List<Core.Server> servers = new List<Core.Server>();
            	servers.Add(new Core.Server(configFileName, appTag));

				foreach (Core.Server server in servers)
				{
					server.Start();
				}

#if DEBUG
				RunDebug(servers);
#else
				// Register handler to deal with Ctrl+C by stopping the server cleanly.
				System.Console.CancelKeyPress += delegate
				{
					foreach (Core.Server server in servers)
					{
						server.Stop();
					}
				};

            	string prefix = "Press Ctrl+C to stop";

				foreach (Core.Server server in servers)
				{
					server.Join(prefix);
					// Only the first Join gets the prompt, so it is shown once however many
					// servers there are.
					prefix = null;
				}
#endif

				Environment.ExitCode = 0;
            }
            catch (Exception ex)
            {
            	log.Error("Error while starting server", ex);

				Environment.ExitCode = 1;
            }
			// Runs after both success and failure, since the catch does not rethrow.
			Logger.ClearTag();

		}

		private static void RunDebug(List<Core.Server> servers)
		{
			log.Warn("Q=quit, 1-9=toggle server 1-9");
			Dictionary<int, bool> serverRunning = new Dictionary<int, bool>();
			for (int i = 0; i < servers.Count; i++)
			{
				// Every server counts as running at the start.
				serverRunning[i] = true;
			}

			bool running  = true;
			do
			{
				ConsoleKey key = System.Console.ReadKey().Key;
				if (key >= ConsoleKey.D1 && key <= ConsoleKey.D9)
				{
					// D1..D9 map to indexes 0..8, so key 3 toggles servers[2].
					ToggleServer(servers, serverRunning, key - ConsoleKey.D1);
				}
				else if (key == ConsoleKey.Q)
				{
					running = false;
				}
			} while (running);

			log.Warn("Quitting...");
			foreach (Core.Server server in servers)
			{
				server.Stop();
			}
			
			// All servers are stopped before any is joined, so no server waits on another's
			// shutdown.
			foreach (Core.Server server in servers)
			{
				server.Join("");
			}
		}

		private static void ToggleServer(List<Core.Server> servers, Dictionary<int, bool> serverRunning, int index)
		{
			if (index < servers.Count)
			{
				Core.Server s = servers[index];
				if (serverRunning[index])
				{
					log.Warn("Stopping " + s);
					s.Stop();
					log.Warn("Stopped " + s);
					serverRunning[index] = false;

				}
				else
				{
					log.Warn("Starting " + s);
					s.Start();
					log.Warn("Started " + s);
					serverRunning[index] = true;
				}
			}
			else
			{
				// Adds one so the message uses the same 1-based number as the key pressed.
				log.Warn("No such server: " + (index + 1));
			}
		}
	}
}
