namespace Service.Configuration
{
	public interface IConfigurationService
	{
		T GetValue<T>(string name, T defaultValue);
		/// <summary>
		/// The setting's value, or an empty string where there is none.
		/// </summary>
		string GetValue(string name);
	}
}
