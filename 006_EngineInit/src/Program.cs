/*
 * Switches to the executable's directory and continues only if the engine service is installed. It
 * then writes a run-once entry for EngineRunOnce.exe under the service name and launches
 * GraphicsCardEngine.exe from the same directory. Each step prints its elapsed milliseconds, and a
 * failure in one step is printed without stopping the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace EngineInit
{
	class Program
	{
		static void Main(string[] args)
		{
			// path setting
			Gigabyte.SystemManagement.WorkingDirectory pathObj = new Gigabyte.SystemManagement.WorkingDirectory(false);
			pathObj.Change2ExeDirectory();

			if (args.Count() > 0)
			{
				// The comparison ignores case and checks only the first argument; ReadLine blocks
				// until Enter is pressed.
				if (string.Compare("-debug", args[0], true) == 0)
				{
					Console.WriteLine("debug, wait for space key");
					Console.ReadLine();
				}
			}

			var stopWatchMain = Stopwatch.StartNew();
			var stopWatch = new Stopwatch();
			// A missing service or any exception here ends the run silently, before any timing is
			// printed.
			try
			{
				var serviceControl = new EasyTuneEngineServiceControl();
				if (serviceControl.IsInstall() == false)
				{
					return;
				}
			}
			catch
			{
				return;
			}

			// Initialize EngineRunOnce
			Console.WriteLine("RunOnce initialization ...");
			stopWatch.Start();
			try
			{
				var path = Path.Combine(pathObj.ExeDirectory, "EngineRunOnce.exe");
				var writeRunOnceObj = new Gigabyte.SystemManagement.AppRunOnce();
				writeRunOnceObj.Write("EasyTuneEngineService", path);
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("  Error: {0}", ex));
			}
			finally
			{
				stopWatch.Stop();
				Console.WriteLine(string.Format("  Time: {0} ms", stopWatch.Elapsed.TotalMilliseconds));
			}

			Console.WriteLine("Run GraphicsCardEngine.exe ...");
			// Reset clears the first step's time, so this figure covers only the launch.
			stopWatch.Reset();
			stopWatch.Start();

			try
			{
				var processObj = new Gigabyte.SystemManagement.AppProcess();
				var exePath = Path.Combine(new[] { pathObj.ExeDirectory, "GraphicsCardEngine.exe" });
				processObj.Initialize(exePath);
				processObj.Start(true);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
			finally
			{
				stopWatch.Stop();
				Console.WriteLine(string.Format("  Time: {0}ms", stopWatch.Elapsed.TotalMilliseconds));
			}

			stopWatchMain.Stop();
			Console.WriteLine(string.Format("Time Consumption: {0} ms", stopWatchMain.Elapsed.TotalMilliseconds));
		}
	}
}
