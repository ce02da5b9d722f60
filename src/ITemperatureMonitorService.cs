/*
 * Declares the contract for watching temperature probes: per-probe readings, lock checks and
 * resets, start and stop, and string events for alerts, lockouts and probes going offline.
 */
using System;
using System.Collections.Generic;

namespace Service.TemperatureMonitor
{
	public interface ITemperatureMonitorService
	{
		event EventHandler<string> TemperatureLockoutTriggered;
        event EventHandler<string> TemperatureUnlockoutTriggered;
        event EventHandler<string> TemperatureUnderMinTemp;
        event EventHandler<string> TemperatureThresholdExceeded;
        event EventHandler <string> ProbeGoesOffline;
		event EventHandler ServiceStarted;
		
		List<TemperatureMonitor> TemperatureMonitors { get; }
		/// <summary>
		/// Keys are probe ids; a null value marks a probe with no reading.
		/// </summary>
		Dictionary<int, decimal?> GetTemperatures();
		void ResetAllTempLocks();
		void ResetTempSensorLock(int id);
		bool IsTempSensorLocked(int id);
		void Start();
		void Stop();
	}
}
