/*
 * Runs the Quik program given by the first argument and attaches Trans2QuikDll to it. Once the
 * library reports it is connected, it logs in through Quik if a login and password were passed.
 * The main thread then waits on a shared lock for at most one minute for the LoggedIn state. Both
 * objects are disconnected in finally, so the process ends after that wait whatever happened.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using OBVENO.Common.Logging;
using OBVENO.QuikConnector;

namespace OBVENO.QuikStarter
{
	internal class Program
	{
		private static void Main(string[] args)
		{
			Logger.Init(LoggerType.Trace, "Quik", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SyveFen", "logs"));

			if (args.Length < 1)
			{
				Logger.LogError("Path to Quik not specified.");
				return;
			}

			var path = args[0];
			var login = "";
			var pwd = "";

			// Credentials are taken only when exactly three arguments are given; with two or four,
			// login and pwd stay empty and the Connected branch only logs a warning.
			if (args.Length == 3)
			{
				login = args[1];
				pwd = args[2];
			}

			// sync and connected are shared between the StateChanged handler and the main thread's
			// wait below.
			var sync = new object();
			var connected = false;

			var quik = new Quik
			{
				QuikPath = path
			};

			var trans2Quik = new Trans2QuikDll
			{
				QuikDirectory = Path.GetDirectoryName(path),
				DllName = "TRANS2QUIK.DLL"
			};

			trans2Quik.StateChanged += (state, error) =>
			{
				Logger.LogInfo("Trans2Quik state {0} message '{1}'.", state, error != null ? error.Message : string.Empty);

				try
				{
					switch (state)
					{
						case Trans2QuikState.Connected:
							// Rethrown so the catch below logs a failed connection the same way as
							// any other handler error.
							if (error != null) throw error;

							if (!trans2Quik.IsLoggedIn)
							{
								if (string.IsNullOrWhiteSpace(login) || string.IsNullOrWhiteSpace(pwd))
								{
									Logger.LogWarn("Login or password for Quik no specified.");
								}
								else
								{
									quik.Login(login, pwd);
								}
							}

							Logger.LogInfo("Connected.");
							break;
						case Trans2QuikState.Disconnected:
							Logger.LogInfo("Disconnected.");
							break;
						case Trans2QuikState.LoggedIn:
							Logger.LogInfo("LoggedIn.");

							// The flag is set under the lock before Pulse, so a LoggedIn that
							// arrives before the main thread reaches Wait is still seen by the
							// check below.
							lock (sync)
							{
								connected = true;
								Monitor.Pulse(sync);
							}

							break;
						default:
							throw new ArgumentOutOfRangeException("state");
					}
				}
				catch (Exception ex)
				{
					Logger.LogError("On trans2Quik state changed error.", ex);
				}
			};

			try
			{
				quik.Connect();
				trans2Quik.Connect();

				lock (sync)
				{
					// The wait ends on Pulse or after one minute; a timeout is not reported and
					// still leads straight to the finally block.
					if (!connected)
						Monitor.Wait(sync, TimeSpan.FromMinutes(1));
				}
			}
			catch (Exception e)
			{
				Logger.LogError("Error connecting to Quik", e);
			}
			finally
			{
				trans2Quik.Disconnect();
				quik.Disconnect();
			}
		}
	}
}
