namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// State of the upload of an activity to the API.
    /// </summary>
    public enum ActivitySendState
    {
        Sending,
        Success,
        Error,
    }
}
