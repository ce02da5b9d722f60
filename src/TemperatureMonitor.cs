using System;
using System.Collections.Generic;

namespace Service.TemperatureMonitor
{
	/// <summary>
	/// Settings and runtime state for one probe. The service changes TempThreshold,
	/// TempThresholdMessageSent and Locked on a background loop.
	/// </summary>
	public class TemperatureMonitor
	{
		public int Id { get; set; }
		public decimal Offset { get; set; } //Offset to increase or decrease displayed temp
		public decimal Max { get; set; } //Max temp we want before shutting cabinet
		public string Min { get; set; } //Min temp we want before raising an alert
		public int Shutdown { get; set; } //Minutes above max temp before shutting cabinet
		/// <summary>
		/// Reused for two things: when the heat period started (max rule), and when the next
		/// low-temperature alert may go out (min rule).
		/// </summary>
		public DateTime TempThreshold { get; set; }
		public bool Locked { get; set; } //Is this monitoring area shutdown
		public List<string> AreaNames { get; set; } //What areas/doors are controlled by this monitor

        /// <summary>
        /// Defaults to DateTime.MinValue, so the first max warning is sent at once.
        /// </summary>
        public DateTime TempThresholdMessageSent { get; set; }

        public TemperatureMonitor(int id)
		{
			Id = id;
			AreaNames = new List<string>();
			TempThreshold = DateTime.Now;
		}
	}
}
