using System.Collections.Generic;

namespace Service.Device
{
	public interface ISensorBoard
	{
		/// <summary>
		/// One reading per probe id in offsets, with that probe's offset already applied; null for
		/// a probe that is offline.
		/// </summary>
		Dictionary<int, decimal?> GetTemperatures(Dictionary<int, decimal?> offsets);
	}
}
