// Stand-in for the sensor board, a device that is not rebuilt here. It reads raw probe readings
// from a text file of id=value lines, read again on every call, so they can be edited while the
// program runs.
using Service.Configuration;
using System.Collections.Generic;
using System.Globalization;

namespace Service.Device
{
	public class StandInSensorBoard : ISensorBoard
	{
		private ConfigurationService readings;

		public StandInSensorBoard(string path)
		{
			readings = new ConfigurationService(path);
		}

		public Dictionary<int, decimal?> GetTemperatures(Dictionary<int, decimal?> offsets)
		{
			var temperatures = new Dictionary<int, decimal?>();
			foreach (var offset in offsets)
			{
				// A probe without a number in the file is offline.
				temperatures[offset.Key] = decimal.TryParse(readings.GetValue(offset.Key.ToString()), NumberStyles.Number, CultureInfo.InvariantCulture, out var value)
					? value + offset.Value : null;
			}
			return temperatures;
		}
	}
}
