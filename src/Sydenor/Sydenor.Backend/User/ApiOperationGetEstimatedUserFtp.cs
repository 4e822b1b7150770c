/*
 * Requests the estimated FTP from user/ftpreckoning and parses the result's string form as an int,
 * returning 0 when that text is not a whole number.
 */
using Sydenor.Backend.Api;

namespace Sydenor.Backend.User
{
    /// <summary>
    /// Gets estimated ftp for the user.
    /// </summary>
    public class ApiOperationGetEstimatedUserFtp : ApiOperation<int>
    {
        protected override string Uri => "user/ftpreckoning";

        protected override int ParseResult(object obj)
        {
            if (int.TryParse(obj.ToString(), out var ftp))
                return ftp;
            return 0;
        }
    }
}
