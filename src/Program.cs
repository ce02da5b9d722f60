/*
 * Builds the temperature monitor service on files in the program's folder and prints every event
 * message to the console. It then starts monitoring and the lockout loop, and reads commands until
 * "quit" or end of input, stopping the service on exit.
 */
using DataModel.Repositories;
using Service.Configuration;
using Service.Device;
using Service.TemperatureMonitor;
using System;
using System.IO;

namespace Service
{
	/// <summary>
	/// Console start: runs the monitor on the settings, the stand-in sensor board and the equipment
	/// database beside the program, and takes the operator's commands from standard input.
	/// </summary>
	public class Program
	{
		private const string COMMANDS = "Commands: temps, locked N, reset N, resetall, menu, countdown, quit";

		public static void Main()
		{
			var folder = AppContext.BaseDirectory;
			var service = new TemperatureMonitorService(
				new DeviceService(new StandInSensorBoard(Path.Combine(folder, "sensors.txt"))),
				new ConfigurationService(Path.Combine(folder, "settings.txt")),
				new EquipmentRepository(Path.Combine(folder, "equipment.db")));

			EventHandler<string> print = (sender, message) => Console.WriteLine(message);
			service.TemperatureThresholdExceeded += print;
			service.TemperatureLockoutTriggered += print;
			service.TemperatureUnlockoutTriggered += print;
			service.TemperatureUnderMinTemp += print;
			service.ProbeGoesOffline += print;
			// Subscribed before Start, because Start raises ServiceStarted before it returns, as
			// the tests show.
			service.ServiceStarted += (sender, e) => service.TemperatureMonitors.ForEach(monitor => Console.WriteLine(
				$"Temperature Probe #{monitor.Id} - Areas: {string.Join(", ", monitor.AreaNames)} Max: {monitor.Max}° Min: {monitor.Min}° Shutdown: {monitor.Shutdown} min"));

			service.Start();
			service.StartCheckLockout();
			Console.WriteLine(COMMANDS);

			string line;
			// ReadLine gives null once standard input closes, which ends the loop like "quit".
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				// A command that takes a probe id is matched as "name N" once the id parses.
				var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				var id = 0;
				// "locked 3" becomes "locked N" with id 3. "locked x" or three words become empty
				// and fall to the default. A single word is used as is, so "reset" without an id
				// also prints the command list.
				var command = words.Length == 1 ? words[0] : words.Length == 2 && int.TryParse(words[1], out id) ? words[0] + " N" : string.Empty;
				switch (command)
				{
					case "temps":
						Console.WriteLine(service.TempLogOutput(service.GetTemperatures()));
						break;
					case "locked N":
						Console.WriteLine($"Temperature Probe #{id} locked: {service.IsTempSensorLocked(id)}");
						break;
					case "reset N":
						service.ResetTempSensorLock(id);
						break;
					case "resetall":
						service.ResetAllTempLocks();
						break;
					case "menu":
						service.IsOperatorMenuOpen = !service.IsOperatorMenuOpen;
						Console.WriteLine(service.IsOperatorMenuOpen ? "Operator menu open" : "Operator menu closed");
						break;
					case "countdown":
						foreach (var countDown in service.CountDownForLockout)
						{
							// A probe with no running countdown holds null.
							Console.WriteLine($"T{countDown.Key}: {countDown.Value ?? "no countdown"}");
						}
						break;
					default:
						Console.WriteLine(COMMANDS);
						break;
				}
			}
			// Stop runs after either exit from the loop, so the background checking ends before
			// Main returns.
			service.Stop();
		}
	}
}
