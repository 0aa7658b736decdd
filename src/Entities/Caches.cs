/*
 * Keeps in-memory version counters per licence for agencies, houses and admins. A counter is
 * created at 0 on its first read and goes up by one on each increment. The counters last only as
 * long as the process, and DataResponse reads them.
 */
using System.Collections.Generic;

namespace ObdaLin.Entities
{
	public static class Caches
    {
		private static Dictionary<int, int> AgenciesVersions { get; } = new Dictionary<int, int>();
		private static Dictionary<int, int> HousesVersions { get; } = new Dictionary<int, int>();
		private static Dictionary<int, int> AdminsVersions { get; } = new Dictionary<int, int>();

		public static int Agencies_GetVersion(int licId) => GetEntityVersion(AgenciesVersions, licId);
		public static void Agencies_IncVersion(int licId) => IncVersion(AgenciesVersions, licId);

		public static int Houses_GetVersion(int licId) => GetEntityVersion(HousesVersions, licId);
		public static void Houses_IncVersion(int licId) => IncVersion(HousesVersions, licId);

		public static int Admins_GetVersion(int licId) => GetEntityVersion(AdminsVersions, licId);
		public static void Admins_IncVersion(int licId) => IncVersion(AdminsVersions, licId);

		/// <summary>
		/// Reading an unknown licence stores and returns 0. So the first read after start gives 0
		/// and the first increment gives 1.
		/// </summary>
		private static int GetEntityVersion(Dictionary<int, int> entityDict, int licId)
        {
			// Requests run on several threads at once, so each read and increment holds the lock.
			lock (entityDict)
				if (entityDict.ContainsKey(licId)) return entityDict[licId];
				else
				{
					entityDict[licId] = 0;
					return 0;
				}
        }
		/// <summary>
		/// Takes the same lock that GetEntityVersion takes. C# locks are reentrant, so the nested
		/// lock does not deadlock, and the read plus the write happen as one step. Example: version
		/// 3 becomes 4.
		/// </summary>
		private static void IncVersion(Dictionary<int, int> entityDict, int licId) { lock (entityDict) entityDict[licId] = GetEntityVersion(entityDict, licId) + 1; }
	}
}
