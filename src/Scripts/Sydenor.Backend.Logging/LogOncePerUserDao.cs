/*
 * Keeps log-once hashes under a storage key built from the user id, so each user has a separate
 * set; RemoveAll deletes only that user's key.
 */
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Logging {
	public class LogOncePerUserDao : LogOnceBaseDao {
		private readonly int userId;

		public LogOncePerUserDao(int userId) {
			this.userId = userId;
		}

		protected override string GetKey() {
			return StorageManager.CreateUserKey(this.userId, new object[] { "log", "userLogOnce" });
		}

		public override void RemoveAll() {
			storage.Delete(GetKey());
		}
	}
}
