/*
 * Tests the monitor service end to end through files. Each test writes a settings file and a
 * sensor-readings file into its own temporary folder, then builds the service on them.
 * Event-driven tests start the lockout loop, wait for an event flag with a time limit, and stop
 * the service before asserting. Lock tests seed or inspect the SQLite file directly through a
 * second repository on the same path, which shows that locks are shared through the database.
 */
using DataModel.Repositories;
using Service.Configuration;
using Service.Device;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Service.TemperatureMonitor.Tests
{
	/// <summary>
	/// Runs the service on the real settings reader, device holder with the stand-in board and
	/// equipment database, each on its file in a fresh temporary folder, as the program joins them.
	/// </summary>
	public class TemperatureMonitorServiceTests
	{
		/// <summary>
		/// Upper bound for waiting on events from the background loop; SpinUntil returns false on
		/// timeout, which fails the assert.
		/// </summary>
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own folder and
		/// database.
		/// </summary>
		private string folder = Directory.CreateTempSubdirectory().FullName;

		private string SettingsPath => Path.Combine(folder, "settings.txt");
		private string DatabasePath => Path.Combine(folder, "equipment.db");

		/// <summary>
		/// Probe n controls "Door n" and "Shelf n", with Max 90 + n, Min 30 + n and Shutdown n.
		/// A setting in overrides comes first, so it wins over the default.
		/// </summary>
		private void WriteSettings(params string[] overrides)
		{
			// GetValue returns the first matching line, so the overrides placed before the
			// defaults take effect.
			var lines = overrides.Concat(Enumerable.Range(1, 5).SelectMany(n => new[]
			{
				$"TEMPMONITOR_{n}_AREAS=Door {n}, Shelf {n}",
				$"TEMPMONITOR_{n}_MAX={90 + n}",
				$"TEMPMONITOR_{n}_MIN={30 + n}",
				$"TEMPMONITOR_{n}_SHUTDOWN={n}"
			}));
			File.WriteAllLines(SettingsPath, lines);
		}

		private TemperatureMonitorService CreateService(string sensors, params string[] settings)
		{
			WriteSettings(settings);
			var sensorsPath = Path.Combine(folder, "sensors.txt");
			File.WriteAllText(sensorsPath, sensors);
			return new TemperatureMonitorService(new DeviceService(new StandInSensorBoard(sensorsPath)),
				new ConfigurationService(SettingsPath), new EquipmentRepository(DatabasePath));
		}

		/// <summary>
		/// All probes read 70, above every min (31 to 35) and below every max (91 to 95), so no
		/// rule fires.
		/// </summary>
		private const string NormalReadings = "1=70\n2=70\n3=70\n4=70\n5=70\n";

		[Fact]
		public void StartBuildsFiveMonitorsFromTheSettings()
		{
			var service = CreateService(NormalReadings);
			List<TemperatureMonitor> started = null;
			service.ServiceStarted += (sender, e) => started = service.TemperatureMonitors;

			service.Start();

			Assert.NotNull(started);
			Assert.Equal(new[] { 1, 2, 3, 4, 5 }, started.Select(x => x.Id));
			foreach (var monitor in started)
			{
				var n = monitor.Id;
				Assert.Equal(new[] { $"Door {n}", $"Shelf {n}" }, monitor.AreaNames);
				Assert.Equal(90 + n, monitor.Max);
				// Min is exposed as text, so it is compared with the string form of the number.
				Assert.Equal((30 + n).ToString(), monitor.Min);
				Assert.Equal(n, monitor.Shutdown);
			}
		}

		[Fact]
		public void GetTemperaturesAppliesOffsetsAndShowsOfflineProbesAsOff()
		{
			// Probe 1 reads 70 + 2 = 72. Probe 2 has no offset and stays 70.5. Probe 3 has no
			// number, so it is offline: null, shown as OFF.
			var service = CreateService("1=70\n2=70.5\n3=\n4=70\n5=70\n", "TEMPMONITOR_1_OFFSET=2");
			service.Start();

			var temps = service.GetTemperatures();
			Assert.Equal(72m, temps[1]);
			Assert.Equal(70.5m, temps[2]);
			Assert.Null(temps[3]);
			Assert.Equal("Current Temperatures T1: 72°F T2: 70.5°F T3: OFF T4: 70°F T5: 70°F ", service.TempLogOutput(temps));

			// A changed offset applies on the next read, without a restart.
			WriteSettings("TEMPMONITOR_1_OFFSET=-3.5");
			// The same 70 with the new offset: 70 + (-3.5) = 66.5.
			Assert.Equal(66.5m, service.GetTemperatures()[1]);
		}

		[Fact]
		public void OfflineProbeRaisesProbeGoesOffline()
		{
			var service = CreateService("1=70\n2=70\n3=\n4=70\n5=70\n");
			string message = null;
			service.ProbeGoesOffline += (sender, text) => message = text;
			service.Start();
			service.StartCheckLockout();

			Assert.True(SpinWait.SpinUntil(() => message != null, Wait));
			service.Stop();
			Assert.Equal("Temperature Probe #3 is OFFLINE", message);
		}

		[Fact]
		public void HotProbeWarnsLocksAfterShutdownAndCountsDownWithMenuOpen()
		{
			// Probe 1 is hot with Shutdown 0, probe 2 is hot with Shutdown 5.
			var service = CreateService("1=95\n2=95\n3=70\n4=70\n5=70\n", "TEMPMONITOR_1_SHUTDOWN=0", "TEMPMONITOR_2_SHUTDOWN=5");
			var exceeded = new List<string>();
			string locked = null;
			service.TemperatureThresholdExceeded += (sender, text) => { lock (exceeded) exceeded.Add(text); };
			service.TemperatureLockoutTriggered += (sender, text) => locked = text;
			service.Start();
			service.IsOperatorMenuOpen = true;
			service.StartCheckLockout();

			// Waits for both the lock of probe 1 and a countdown value for probe 2.
			Assert.True(SpinWait.SpinUntil(() => locked != null && service.CountDownForLockout[2] != null, Wait));
			service.Stop();
			Assert.Contains("Temperature Probe #1 Max Temperature Value Exceeded - Max: 91° Current: 95°", exceeded);
			Assert.Equal("Max Temperature (91)° Exceeded shutdown time limit for Door 1, Shelf 1", locked);
			Assert.True(service.IsTempSensorLocked(1));
			// Locks are stored per area, so either of probe 1's areas is found on its own.
			Assert.True(new EquipmentRepository(DatabasePath).IsTempProbeLocked(new List<string> { "Shelf 1" }));

			// Probe 2 has about five minutes left and is not locked yet.
			Assert.InRange(double.Parse(service.CountDownForLockout[2]), 280, 300);
			Assert.False(service.IsTempSensorLocked(2));
		}

		[Fact]
		public void ColdProbeRaisesTemperatureUnderMinTemp()
		{
			// Probe 1's min is not a number, which turns its min rule off and leaves the loop running.
			var service = CreateService("1=70\n2=70\n3=70\n4=34\n5=70\n", "TEMPMONITOR_1_MIN=forty");
			string message = null;
			service.TemperatureUnderMinTemp += (sender, text) => message = text;
			service.Start();
			service.StartCheckLockout();

			Assert.True(SpinWait.SpinUntil(() => message != null, Wait));
			service.Stop();
			Assert.Equal("Min Temperature Exceeded - (34)° Door 4, Shelf 4", message);
		}

		[Fact]
		public void StoredLockIsSeenByANewService()
		{
			// The lock is written before the service exists; "Shelf 2" belongs to probe 2, so only
			// that probe shows as locked.
			new EquipmentRepository(DatabasePath).SetTempLockByAreas(new List<string> { "Shelf 2" }, true);
			var service = CreateService(NormalReadings);
			service.Start();

			Assert.True(service.IsTempSensorLocked(2));
			Assert.False(service.IsTempSensorLocked(1));
		}

		[Fact]
		public void ResetTempSensorLockUnlocksOneProbeAndIgnoresAnUnknownId()
		{
			var repository = new EquipmentRepository(DatabasePath);
			repository.SetTempLockByAreas(new List<string> { "Door 1", "Door 2" }, true);
			var service = CreateService(NormalReadings);
			var messages = new List<string>();
			service.TemperatureUnlockoutTriggered += (sender, text) => messages.Add(text);
			service.Start();
			Assert.True(service.IsTempSensorLocked(1));

			service.ResetTempSensorLock(1);
			// Id 9 matches no monitor and raises no event, so exactly one message is expected.
			service.ResetTempSensorLock(9);

			Assert.Equal(new[] { "Tempature Probe #1 is unlocked" }, messages);
			Assert.False(service.TemperatureMonitors[0].Locked);
			Assert.False(repository.IsTempProbeLocked(new List<string> { "Door 1" }));
			Assert.True(service.IsTempSensorLocked(2));
		}

		[Fact]
		public void ResetAllTempLocksClearsTheRepositoryAndTheMonitors()
		{
			var repository = new EquipmentRepository(DatabasePath);
			var areas = new List<string> { "Door 1", "Shelf 3", "Door 5" };
			repository.SetTempLockByAreas(areas, true);
			var service = CreateService(NormalReadings);
			service.Start();
			Assert.True(service.IsTempSensorLocked(1));

			service.ResetAllTempLocks();

			// False over all three areas means no row remains.
			Assert.False(repository.IsTempProbeLocked(areas));
			Assert.False(service.IsTempSensorLocked(1));
		}
	}
}
