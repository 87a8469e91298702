// Stand-in for the Windows Service Control Manager, compiled into the program only off Windows,
// where Mono's System.ServiceProcess.ServiceController throws NotImplementedException.
// The installed services are the files in the folder named by SERVICES_DIR (default: "services" in
// the temp folder); a file holds its service's status word, so a service can be changed from
// outside, e.g. "echo Running > $SERVICES_DIR/TelevisService".
using System.IO;

namespace System.ServiceProcess
{
	public class ServiceController
	{
		/// <summary>
		/// How long a StartPending or StopPending service takes to settle.
		/// </summary>
		private static readonly TimeSpan PENDING_TIME = TimeSpan.FromSeconds(3);

		private string _path;
		private ServiceControllerStatus? _status;

		public ServiceController(string name)
		{
			string folder = Environment.GetEnvironmentVariable("SERVICES_DIR");
			if (string.IsNullOrEmpty(folder))
				folder = Path.Combine(Path.GetTempPath(), "services");
			_path = Path.Combine(folder, name);
		}

		/// <summary>
		/// Read on first use and kept until Refresh, as the real class does.
		/// </summary>
		public ServiceControllerStatus Status
		{
			get
			{
				if (_status == null)
					_status = ReadStatus();
				return _status.Value;
			}
		}

		public void Refresh()
		{
			_status = null;
		}

		public void Start()
		{
			ChangeStatus(ServiceControllerStatus.Stopped, ServiceControllerStatus.StartPending);
		}

		public void Stop()
		{
			ChangeStatus(ServiceControllerStatus.Running, ServiceControllerStatus.StopPending);
		}

		private void ChangeStatus(ServiceControllerStatus from, ServiceControllerStatus to)
		{
			ServiceControllerStatus current = ReadStatus();
			if (current != from)
				throw new InvalidOperationException(string.Format("Service {0} is {1}, not {2}.", Path.GetFileName(_path), current, from));
			File.WriteAllText(_path, to.ToString());
		}

		/// <summary>
		/// Reads the service's file; a pending state older than PENDING_TIME is settled and written back.
		/// </summary>
		private ServiceControllerStatus ReadStatus()
		{
			if (!File.Exists(_path))
				throw new InvalidOperationException(string.Format("Service {0} was not found on computer '.'.", Path.GetFileName(_path)));

			ServiceControllerStatus status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(_path).Trim());
			if ((status == ServiceControllerStatus.StartPending || status == ServiceControllerStatus.StopPending)
				&& DateTime.UtcNow - File.GetLastWriteTimeUtc(_path) >= PENDING_TIME)
			{
				status = (status == ServiceControllerStatus.StartPending ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped);
				File.WriteAllText(_path, status.ToString());
			}
			return status;
		}
	}
}
