using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using BRALATIA.Framework;

namespace BRALATIA.WinService
{
	/// <summary>
	/// The background service: runs BralatiaApp with the configuration and licence in the
	/// program's own folder. A failed Init or Start ends the service; BralatiaApp has written the
	/// reason to the event log.
	/// </summary>
	public class VSSActionService : ServiceBase
	{
		private BralatiaApp _app;

		public VSSActionService()
		{
			// The event-log source that BRALATIAEventLog writes under.
			this.ServiceName = "VSSActionService";
		}

		static void Main()
		{
			ServiceBase.Run(new VSSActionService());
		}

		protected override void OnStart(string[] args)
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			BralatiaApp.BaseDirectory = Path.GetDirectoryName(assembly.Location);
			_app = new BralatiaApp();
			_app.MagicArray = assembly.GetName().GetPublicKey();
			if (!_app.Init())
				throw new InvalidOperationException("VSSAction failed to initialize. See the event log.");
			if (!_app.Start())
			{
				_app.UnInit();
				throw new InvalidOperationException("VSSAction failed to start. See the event log.");
			}
		}

		protected override void OnStop()
		{
			_app.Stop();
			_app.UnInit();
		}
	}
}
