namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// State of the import of an uploaded activity into the API.
    /// </summary>
    public enum ActivityImportState
    {
        Importing,
        Success,
        Error,
    }
}
