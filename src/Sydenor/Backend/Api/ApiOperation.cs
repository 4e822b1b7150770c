namespace Sydenor.Backend.Api
{
    /// <summary>
    /// Operation of the Sydenor REST API without a result: sending gives <c>true</c> when the operation succeeded.
    /// </summary>
    public abstract class ApiOperation : ApiOperation<bool>
    {
        /// <param name="apiManager"><c>null</c> for the instance provided by <see cref="Caliburn.Micro.IoC"/></param>
        protected ApiOperation(ApiManager apiManager = null)
            : base(apiManager)
        {
        }

        protected override bool ParseResult(object obj)
        {
            return true;
        }
    }
}
