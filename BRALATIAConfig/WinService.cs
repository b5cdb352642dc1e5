using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BRALATIA.Framework;

namespace BRALATIAConfig
{
	/// <summary>
	/// Installs, uninstalls, starts, stops and queries the VSSAction service through the
	/// system's service control command (sc).
	/// </summary>
	public class WinService
	{
		private static string _serviceName = "VSSActionService";
		private static string _serviceFile = Path.Combine(Application.StartupPath, "Bralatia.WinService.EXE");
		// Start and stop wait at most this long for the service to reach the new state.
		private static int _waitSeconds = 30;

		public static bool Install()
		{
			return RunSc("create " + _serviceName + " binPath= \"" + _serviceFile + "\" start= auto") == 0;
		}

		public static bool UnInstall()
		{
			return RunSc("delete " + _serviceName) == 0;
		}

		public static bool Start()
		{
			if (RunSc("start " + _serviceName) != 0)
				return false;
			return WaitForState(true);
		}

		public static bool Stop()
		{
			if (RunSc("stop " + _serviceName) != 0)
				return false;
			return WaitForState(false);
		}

		public static bool Restart()
		{
			Stop();
			return Start();
		}

		public static bool IsRuning()
		{
			string output;
			return RunSc("query " + _serviceName, out output) == 0 && output.IndexOf("RUNNING") >= 0;
		}

		private static bool WaitForState(bool running)
		{
			for (int i = 0; i < _waitSeconds * 2; i++)
			{
				if (IsRuning() == running)
					return true;
				Thread.Sleep(500);
			}
			return false;
		}

		private static int RunSc(string arguments)
		{
			string output;
			return RunSc(arguments, out output);
		}

		/// <summary>
		/// Runs sc with the arguments and returns its exit code; -1 when it cannot be run.
		/// </summary>
		private static int RunSc(string arguments, out string output)
		{
			output = "";
			try
			{
				ProcessStartInfo info = new ProcessStartInfo("sc", arguments);
				info.UseShellExecute = false;
				info.RedirectStandardOutput = true;
				info.CreateNoWindow = true;
				Process process = Process.Start(info);
				output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					BRALATIADebugLog.Log("sc " + arguments + ": " + output);
				return process.ExitCode;
			}
			catch (Exception ex)
			{
				BRALATIADebugLog.Log(ex.Message);
				return -1;
			}
		}
	}
}
