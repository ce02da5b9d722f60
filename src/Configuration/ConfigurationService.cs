using System;
using System.Globalization;
using System.IO;

namespace Service.Configuration
{
	/// <summary>
	/// Reads a plain settings file of Name=Value lines. The file is read again on every call, so a
	/// changed setting applies on the next read without a restart.
	/// </summary>
	public class ConfigurationService : IConfigurationService
	{
		private string path;

		public ConfigurationService(string path)
		{
			this.path = path;
		}

		public T GetValue<T>(string name, T defaultValue)
		{
			var value = GetValue(name);
			return value == string.Empty ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}

		public string GetValue(string name)
		{
			foreach (var line in File.ReadAllLines(path))
			{
				var parts = line.Split('=', 2);
				if (parts.Length == 2 && parts[0].Trim() == name)
				{
					return parts[1].Trim();
				}
			}
			return string.Empty;
		}
	}
}
