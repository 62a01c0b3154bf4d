/*
 * Wraps one ServiceController for the EasyTuneEngineService name, created in the constructor and
 * shared by every member. Each operation first checks the current status and returns without
 * acting when the service is already in the target state or cannot pause. Start and Stop wait with
 * WaitForStatus and print errors, while Continue and Pause poll in one-second steps.
 */
using System;
using System.ServiceProcess;
using System.Threading;

namespace EngineInit
{
	public class EasyTuneEngineServiceControl
	{
		public string ServiceName { get; protected set; }
		private const string STR_NAME_SERVICE = "EasyTuneEngineService";
		/// <summary>
		/// Seconds passed to WaitForStatus in Start and Stop, and the number of one-second polls in
		/// Continue and Pause.
		/// </summary>
		private const int VAL_TIMEOUT_WAIT_FOR_STATUS = 3;

		private ServiceController m_serviceMgr;

		public EasyTuneEngineServiceControl()
		{
			ServiceName = STR_NAME_SERVICE;
			InitObjects(ServiceName);
		}

		public ServiceControllerStatus Status
		{
			get
			{
				if (m_serviceMgr == null)
				{
					return ServiceControllerStatus.Stopped;
				}
				// Refresh makes the returned value current rather than one cached from an earlier
				// read.
				m_serviceMgr.Refresh();
				return m_serviceMgr.Status;
			}
		}

		public void Start()
		{
			if (m_serviceMgr == null)
			{
				return;
			}

			m_serviceMgr.Refresh();
			// A service is started only from Stopped; pending or paused states return silently.
			if (m_serviceMgr.Status != ServiceControllerStatus.Stopped)
			{
				return;
			}

			try
			{
				m_serviceMgr.Start();
				// Waits at most 3 seconds; a timeout or start failure is written to the console.
				m_serviceMgr.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(VAL_TIMEOUT_WAIT_FOR_STATUS));
				Console.WriteLine("The {0} service status is now set to {1}.", ServiceName, m_serviceMgr.Status.ToString());
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("  Error: {0}", ex.Message));
			}
		}

		public void Stop()
		{
			if (m_serviceMgr == null)
			{
				return;
			}

			m_serviceMgr.Refresh();
			// Any state other than Stopped, including Paused or StartPending, gets a stop request.
			if (m_serviceMgr.Status == ServiceControllerStatus.Stopped)
			{
				return;
			}

			try
			{
				m_serviceMgr.Stop();
				m_serviceMgr.Refresh();
				m_serviceMgr.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(VAL_TIMEOUT_WAIT_FOR_STATUS));
				Console.WriteLine("The {0} service status is now set to {1}.", ServiceName, m_serviceMgr.Status.ToString());
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("  Error: {0}", ex.Message));
			}
		}

		public void Continue()
		{
			if (m_serviceMgr == null)
			{
				return;
			}

			// Continue and Pause have no catch, so they can throw; each waits at most 3 seconds
			// for the status to change.
			if (m_serviceMgr.CanPauseAndContinue == false)
			{
				return;
			}

			m_serviceMgr.Continue();
			int wait = 0;
			// The post-increment allows at most three sleeps: wait passes the check at 0, 1 and 2,
			// then fails at 3, so the status is printed after about 3 s whatever it is.
			while (m_serviceMgr.Status == ServiceControllerStatus.Paused && wait++ < VAL_TIMEOUT_WAIT_FOR_STATUS)
			{
				Thread.Sleep(1000);
				m_serviceMgr.Refresh();
			}
			Console.WriteLine("Status = " + m_serviceMgr.Status);
		}

		public void Pause()
		{
			if (m_serviceMgr == null)
			{
				return;
			}

			if (m_serviceMgr.CanPauseAndContinue == false)
			{
				return;
			}

			m_serviceMgr.Pause();
			int wait = 0;
			while (m_serviceMgr.Status != ServiceControllerStatus.Paused && wait++ < VAL_TIMEOUT_WAIT_FOR_STATUS)
			{
				Thread.Sleep(1000);
				m_serviceMgr.Refresh();
			}
			Console.WriteLine("Status = " + m_serviceMgr.Status);
		}

		public bool IsInstall()
		{
			var result = false;
			if (m_serviceMgr == null)
			{
				return result;
			}

			try
			{
				// The constructor does not check that the service exists, but reading Status does,
				// and any exception is treated as not installed.
				var status = m_serviceMgr.Status;
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		private void InitObjects(string serviceName)
		{
			if (m_serviceMgr == null)
			{
				m_serviceMgr = new ServiceController(serviceName);
			}
		}
	}
}
