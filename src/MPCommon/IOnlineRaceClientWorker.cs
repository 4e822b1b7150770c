using MPCommon.Messages;

namespace MPCommon
{
    /// <summary>
    /// A <see cref="IRouteClientWorker"/> of an online race room, which exchanges split results too.
    /// </summary>
    public interface IOnlineRaceClientWorker : IRouteClientWorker
    {
        void FillSplitResults(SplitResultsMessage msg);

        /// <summary>
        /// Index of the split whose results are to be requested from the server, -1 for none.
        /// </summary>
        short RequestSplitResults();

        void UpdateSplitResults(SplitResultsMessage msg, RidersInfoRequestMessage infoRequestMsg);
    }
}
