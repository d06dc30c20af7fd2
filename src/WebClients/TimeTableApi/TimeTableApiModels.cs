namespace SOLNOZO.Export.Gtfs.St.WebClients.TimeTableApi;

/// <summary>
/// Error answer of the API
/// </summary>
public class ErrorResponseExtended
{
    /// <summary>
    /// Message of the error
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Each fault found
    /// </summary>
    public ICollection<ErrorDetail> Errors { get; set; }
}

/// <summary>
/// One fault of an error answer
/// </summary>
public class ErrorDetail
{
    /// <summary>
    /// Message of the fault
    /// </summary>
    public string Message { get; set; }
}

/// <summary>
/// Answer of a successful import
/// </summary>
public class ImportSuccessResponse
{
    /// <summary>
    /// Message of the import
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Warnings found in the feed
    /// </summary>
    public ICollection<string> Warnings { get; set; }
}

/// <summary>
/// State of an import
/// </summary>
public enum ImportState
{
    Processing = 0,
    Finished = 1,
    Failed = 2
}

/// <summary>
/// Answer to the question for the state of the latest import
/// </summary>
public class ImportStateResponse
{
    /// <summary>
    /// State of the import
    /// </summary>
    public ImportState State { get; set; }

    /// <summary>
    /// Description of the state
    /// </summary>
    public string StatusInfo { get; set; }

    /// <summary>
    /// Message of the error of a failed import
    /// </summary>
    public string ErrorMessage { get; set; }

    /// <summary>
    /// Number of the import batch
    /// </summary>
    public string BatchNumber { get; set; }

    /// <summary>
    /// Warnings found in the feed
    /// </summary>
    public ICollection<string> Warnings { get; set; }
}
