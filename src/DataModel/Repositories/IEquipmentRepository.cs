using System.Collections.Generic;

namespace DataModel.Repositories
{
	public interface IEquipmentRepository
	{
		void SetTempLockByAreas(List<string> areas, bool locked);
		/// <summary>
		/// True when any of the areas is temperature-locked.
		/// </summary>
		bool IsTempProbeLocked(List<string> areas);
		void ResetTempLocks();
	}
}
