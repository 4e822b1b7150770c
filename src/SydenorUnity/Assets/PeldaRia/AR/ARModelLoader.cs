/*
 * Loads character prefabs from Resources on first request and caches them by path. The cache is a
 * static dictionary shared by every caller for the whole run of the app.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.AR
{
	/// <summary>
	/// Loads (once) the prefabs of the riders' and runners' models.
	/// </summary>
	public static class ARModelLoader
	{
		private const string BikerMaleTrainingPath = "Models/Characters/BikerMaleTraining";
		private const string BikerFemaleTrainingPath = "Models/Characters/BikerFemaleTraining";
		private const string BikerFakeShadowPath = "Models/Characters/BikerFakeShadow";
		private const string RunnerMaleTrainingPath = "Models/Characters/RunnerMaleTraining";
		private const string RunnerFemaleTrainingPath = "Models/Characters/RunnerFemaleTraining";

		/// <summary>
		/// Keyed by resource path; an entry that is null is loaded again on the next request.
		/// </summary>
		private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		public static GameObject GetBikerMaleTrainingPrefab() => GetPrefab(BikerMaleTrainingPath);

		public static GameObject GetBikerFemaleTrainingPrefab() => GetPrefab(BikerFemaleTrainingPath);

		public static GameObject GetBikerFakeShadowPrefab() => GetPrefab(BikerFakeShadowPath);

		public static GameObject GetRunnerMaleTrainingPrefab() => GetPrefab(RunnerMaleTrainingPath);

		public static GameObject GetRunnerFemaleTrainingPrefab() => GetPrefab(RunnerFemaleTrainingPath);

		private static GameObject GetPrefab(string path)
		{
			// The null test uses Unity's equality, so a prefab that was destroyed or never found
			// is loaded again instead of being returned stale.
			if (!prefabs.TryGetValue(path, out var prefab) || prefab == null)
			{
				// Gives null when no resource exists at the path. That null is stored and
				// returned, so callers must handle it.
				prefab = Resources.Load<GameObject>(path);
				prefabs[path] = prefab;
			}

			return prefab;
		}
	}
}
