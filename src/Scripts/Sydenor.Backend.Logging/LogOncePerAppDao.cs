/*
 * Keeps the app-wide log-once hashes under one fixed storage key; RemoveAll deletes that key.
 */
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Logging {
	public class LogOncePerAppDao : LogOnceBaseDao {
		protected override string GetKey() {
			return StorageManager.CreateKey(new object[] { "log", "appLogOnce" });
		}

		public override void RemoveAll() {
			storage.Delete(GetKey());
		}
	}
}
