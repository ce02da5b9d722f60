/*
 * String keys for the settings file: one log-interval key, then five keys for each of probes 1 to
 * 5 (areas, max, min, offset, shutdown). Each value equals its constant's name.
 * ConfigurationService compares a key with ordinal equality against the trimmed text before a
 * line's first '=', so a key in the file must match in case.
 */
namespace Service.Configuration.Enums
{
	/// <summary>
	/// Settings keys, each the name of its line in the settings file.
	/// </summary>
	public static class SettingNames
	{
		public const string TEMPERATURELOGINTERVAL = "TEMPERATURELOGINTERVAL";
		/// <summary>
		/// Areas is a comma-separated list such as "Door 1, Shelf 1", which the tests read back as
		/// the monitor's AreaNames.
		/// </summary>
		public const string TEMPMONITOR_1_AREAS = "TEMPMONITOR_1_AREAS";
		public const string TEMPMONITOR_1_MAX = "TEMPMONITOR_1_MAX";
		public const string TEMPMONITOR_1_MIN = "TEMPMONITOR_1_MIN";
		/// <summary>
		/// Offset is added to the raw reading: a reading of 70 with an offset of 2 gives 72.
		/// </summary>
		public const string TEMPMONITOR_1_OFFSET = "TEMPMONITOR_1_OFFSET";
		/// <summary>
		/// Shutdown is shown in minutes in the program's start message.
		/// </summary>
		public const string TEMPMONITOR_1_SHUTDOWN = "TEMPMONITOR_1_SHUTDOWN";
		public const string TEMPMONITOR_2_AREAS = "TEMPMONITOR_2_AREAS";
		public const string TEMPMONITOR_2_MAX = "TEMPMONITOR_2_MAX";
		public const string TEMPMONITOR_2_MIN = "TEMPMONITOR_2_MIN";
		public const string TEMPMONITOR_2_OFFSET = "TEMPMONITOR_2_OFFSET";
		public const string TEMPMONITOR_2_SHUTDOWN = "TEMPMONITOR_2_SHUTDOWN";
		public const string TEMPMONITOR_3_AREAS = "TEMPMONITOR_3_AREAS";
		public const string TEMPMONITOR_3_MAX = "TEMPMONITOR_3_MAX";
		public const string TEMPMONITOR_3_MIN = "TEMPMONITOR_3_MIN";
		public const string TEMPMONITOR_3_OFFSET = "TEMPMONITOR_3_OFFSET";
		public const string TEMPMONITOR_3_SHUTDOWN = "TEMPMONITOR_3_SHUTDOWN";
		public const string TEMPMONITOR_4_AREAS = "TEMPMONITOR_4_AREAS";
		public const string TEMPMONITOR_4_MAX = "TEMPMONITOR_4_MAX";
		public const string TEMPMONITOR_4_MIN = "TEMPMONITOR_4_MIN";
		public const string TEMPMONITOR_4_OFFSET = "TEMPMONITOR_4_OFFSET";
		public const string TEMPMONITOR_4_SHUTDOWN = "TEMPMONITOR_4_SHUTDOWN";
		public const string TEMPMONITOR_5_AREAS = "TEMPMONITOR_5_AREAS";
		public const string TEMPMONITOR_5_MAX = "TEMPMONITOR_5_MAX";
		public const string TEMPMONITOR_5_MIN = "TEMPMONITOR_5_MIN";
		public const string TEMPMONITOR_5_OFFSET = "TEMPMONITOR_5_OFFSET";
		public const string TEMPMONITOR_5_SHUTDOWN = "TEMPMONITOR_5_SHUTDOWN";
	}
}
