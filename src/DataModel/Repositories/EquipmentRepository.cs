/*
 * Stores temperature-locked area names as rows of a single SQLite table keyed by area, opening a
 * new connection for each statement. The constructor creates the table when it is absent, so a new
 * file works at once. Locking inserts and ignores duplicates, unlocking deletes, and a check
 * counts rows.
 */
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using System.Linq;

namespace DataModel.Repositories
{
	/// <summary>
	/// Keeps the temperature-locked areas in a SQLite database file, so a lock outlives a restart.
	/// </summary>
	public class EquipmentRepository : IEquipmentRepository
	{
		private string connectionString;

		public EquipmentRepository(string path)
		{
			connectionString = new SqliteConnectionStringBuilder { DataSource = path }.ToString();
			Execute("CREATE TABLE IF NOT EXISTS TempLockedAreas (Area TEXT PRIMARY KEY)");
		}

		public void SetTempLockByAreas(List<string> areas, bool locked)
		{
			var sql = locked ? "INSERT OR IGNORE INTO TempLockedAreas (Area) VALUES ($area)" : "DELETE FROM TempLockedAreas WHERE Area = $area";
			areas.ForEach(area => Execute(sql, area));
		}

		public bool IsTempProbeLocked(List<string> areas)
		{
			// Stops at the first locked area; an empty list gives false.
			return areas.Any(area => (long)Execute("SELECT COUNT(*) FROM TempLockedAreas WHERE Area = $area", area) > 0);
		}

		public void ResetTempLocks()
		{
			Execute("DELETE FROM TempLockedAreas");
		}

		private object Execute(string sql, string area = null)
		{
			using (var connection = new SqliteConnection(connectionString))
			{
				connection.Open();
				var command = connection.CreateCommand();
				command.CommandText = sql;
				if (area != null)
				{
					command.Parameters.AddWithValue("$area", area);
				}
				// Gives the COUNT for the check, and null for statements that return no rows.
				return command.ExecuteScalar();
			}
		}
	}
}
