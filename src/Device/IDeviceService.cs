/*
 * Contract for fetching a held device by its type.
 */
namespace Service.Device
{
	public interface IDeviceService
	{
		T GetDevice<T>();
	}
}
