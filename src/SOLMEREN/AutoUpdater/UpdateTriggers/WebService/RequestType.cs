namespace SOLMEREN.AutoUpdater.UpdateTriggers.WebService
{
    //These enums need to be mapped to the number values on the installation server

    public enum RequestType
    {
        GetUpdateScript = 0,
    }

    /// <summary>
    /// Explicit numbers keep each status value fixed if members are added or reordered.
    /// </summary>
    public enum ResponseStatus
    {
        Failure = 0,
        Success = 1,
        UpToDate = 2,
        Error = 3
    }
}
