using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// Activities of the logged user: stored locally until uploaded and imported by the API.
    /// </summary>
    public interface IActivityManager
    {
        void Init();

        IReadOnlyList<ActivityData> GetAllNotImported();

        void Save(ActivityData activity);

        void StartImport(ActivityData activity);

        bool IsSending(int localId);

        Task<ActivityApiData> GetActivityFromApi(int id, CancellationToken token);

        void DeleteActivity(ActivityData activity);
    }
}
