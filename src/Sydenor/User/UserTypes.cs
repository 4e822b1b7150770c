/*
 * User manager contract that joins refresh, settings and user data access. It is editable for both
 * UserSettingsData and UserData, so a Save lambda whose parameter type is not given can be
 * ambiguous between the two overloads.
 */
using System.Threading.Tasks;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.User
{
    public interface IUserManager : IRefreshable, IDataEditable<UserSettingsData>, IDataEditable<UserData>
    {
        UserSettingsData GetSettings();

        UserData GetUser();

        Task<int> GetEstimatedUserFtp();

        Task<UserData> RefreshUser();
    }

    public enum UserGender
    {
        Male = 0,
        Female = 1
    }
}
