using System.Collections.Generic;
using System.Linq;

namespace Service.Device
{
	/// <summary>
	/// Holds the devices handed to it and returns the one of the type asked for.
	/// </summary>
	public class DeviceService : IDeviceService
	{
		private List<object> devices;

		public DeviceService(params object[] devices)
		{
			this.devices = devices.ToList();
		}

		public T GetDevice<T>()
		{
			return devices.OfType<T>().FirstOrDefault();
		}
	}
}
