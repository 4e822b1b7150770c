/*
 * Tracks which integer hashes have already been logged, once for the whole app and once per user,
 * saving each set through its DAO after every change. The app set is loaded in the constructor.
 * The user set is loaded only by SetUserId, and until then every per-user check returns false.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Sydenor.Backend.Logging {
	[UsedImplicitly]
	public class LogOnceManager {
		private LogOncePerUserDao userDao;
		private readonly LogOnceBaseDao appDao;
		private HashSet<int> loggedPerUser;

		private readonly HashSet<int> loggedPerApp = new HashSet<int>();

		public LogOnceManager() {
			this.appDao = new LogOncePerAppDao();
			LoadAppDao();
		}

		public void SetUserId(int userId) {
			// A negative id turns per-user tracking off: userDao becomes null, and LoadUserDao
			// then sets loggedPerUser to null as well.
			this.userDao = userId < 0 ? null : new LogOncePerUserDao(userId);
			LoadUserDao();
		}

		/// <summary>
		/// Returns true only the first time a hash is seen for the current user, and saves at once;
		/// returns false when no user is set or the hash is already known.
		/// </summary>
		public bool CheckAndAddLogPerUser(int hash) {
			if (this.userDao == null) {
				return false;
			}

			if (this.loggedPerUser.Contains(hash)) {
				return false;
			}

			this.loggedPerUser.Add(hash);
			SaveUserDao();
			return true;
		}

		public void ClearUserHashes() {
			this.loggedPerUser?.Clear();
			SaveUserDao();
		}

		public bool CheckAndAddLogPerApp(int hash) {
			if (this.loggedPerApp.Contains(hash)) {
				return false;
			}

			this.loggedPerApp.Add(hash);
			SaveAppDao();
			return true;
		}

		public void ClearAppHashes() {
			this.loggedPerApp.Clear();
			SaveAppDao();
		}

		#region Dao handling

		private void LoadUserDao() {
			loggedPerUser = userDao?.Load();
		}

		private void SaveUserDao() {
			userDao?.Save(this.loggedPerUser);
		}

		private void LoadAppDao() {
			loggedPerApp.UnionWith(appDao.Load());
		}

		private void SaveAppDao() {
			appDao?.Save(loggedPerApp);
		}

		#endregion
	}
}
