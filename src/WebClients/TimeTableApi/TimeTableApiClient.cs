using System.Net.Http.Headers;
using System.Text.Json;

namespace SOLNOZO.Export.Gtfs.St.WebClients.TimeTableApi;

/// <summary>
/// Client of the national timetable web API (in the shape NSwag gives it)
/// </summary>
public class TimeTableApiClient
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly string _baseUrl;
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeTableApiClient"/> class.
    /// </summary>
    public TimeTableApiClient(string baseUrl, HttpClient httpClient)
    {
        _baseUrl = baseUrl.TrimEnd('/');
        _httpClient = httpClient;
    }

    /// <summary>
    /// Gets the version of the API.
    /// </summary>
    public async Task<string> VersionAsync()
    {
        using var response = await _httpClient.GetAsync($"{_baseUrl}/api/version");
        return await ReadAsync<string>(response);
    }

    /// <summary>
    /// Imports a GTFS feed of the company.
    /// </summary>
    public async Task ImportAsync(int companyNumber, FileParameter file)
    {
        using var response = await PostFileAsync("import", companyNumber, file);
        await ReadAsync<object>(response);
    }

    /// <summary>
    /// Imports a GTFS feed of the company and returns its warnings.
    /// </summary>
    public async Task<ImportSuccessResponse> Import2Async(int companyNumber, FileParameter file)
    {
        using var response = await PostFileAsync("import2", companyNumber, file);
        return await ReadAsync<ImportSuccessResponse>(response);
    }

    /// <summary>
    /// Starts an import of a GTFS feed that the server finishes on its own.
    /// </summary>
    public async Task<ImportSuccessResponse> StartImportAsync(int companyNumber, FileParameter file)
    {
        using var response = await PostFileAsync("start-import", companyNumber, file);
        return await ReadAsync<ImportSuccessResponse>(response);
    }

    /// <summary>
    /// Gets the state of the company's latest import.
    /// </summary>
    public async Task<ImportStateResponse> ImportStateAsync(int companyNumber)
    {
        using var response = await _httpClient.GetAsync($"{_baseUrl}/api/import-state/{companyNumber}");
        return await ReadAsync<ImportStateResponse>(response);
    }

    private async Task<HttpResponseMessage> PostFileAsync(string operation, int companyNumber, FileParameter file)
    {
        using var content = new MultipartFormDataContent();
        var fileContent = new StreamContent(file.Data);
        fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse(file.ContentType ?? "application/octet-stream");
        content.Add(fileContent, "file", file.FileName ?? "file");
        return await _httpClient.PostAsync($"{_baseUrl}/api/{operation}/{companyNumber}", content);
    }

    private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
    {
        string body = await response.Content.ReadAsStringAsync();
        int status = (int)response.StatusCode;
        if (response.IsSuccessStatusCode)
            return string.IsNullOrEmpty(body) ? default : JsonSerializer.Deserialize<T>(body, JsonOptions);

        ErrorResponseExtended error = null;
        try
        {
            error = JsonSerializer.Deserialize<ErrorResponseExtended>(body, JsonOptions);
        }
        catch (JsonException)
        {
        }
        if (error?.Message != null || error?.Errors != null)
            throw new ApiException<ErrorResponseExtended>("The HTTP status code of the response was not expected (" + status + ").", status, body, error, null);
        throw new ApiException("The HTTP status code of the response was not expected (" + status + ").", status, body, null);
    }
}

/// <summary>
/// A file sent to the API
/// </summary>
public class FileParameter
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FileParameter"/> class.
    /// </summary>
    public FileParameter(Stream data, string fileName, string contentType)
    {
        Data = data;
        FileName = fileName;
        ContentType = contentType;
    }

    /// <summary>
    /// Content of the file
    /// </summary>
    public Stream Data { get; }

    /// <summary>
    /// Name of the file
    /// </summary>
    public string FileName { get; }

    /// <summary>
    /// Content type of the file
    /// </summary>
    public string ContentType { get; }
}

/// <summary>
/// An unexpected answer of the API
/// </summary>
public class ApiException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ApiException"/> class.
    /// </summary>
    public ApiException(string message, int statusCode, string response, Exception innerException)
        : base(message + "\n\nStatus: " + statusCode + "\nResponse: \n" + response, innerException)
    {
        StatusCode = statusCode;
        Response = response;
    }

    /// <summary>
    /// HTTP status code of the answer
    /// </summary>
    public int StatusCode { get; }

    /// <summary>
    /// Body of the answer
    /// </summary>
    public string Response { get; }
}

/// <summary>
/// An unexpected answer of the API with its typed body
/// </summary>
public class ApiException<TResult> : ApiException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ApiException{TResult}"/> class.
    /// </summary>
    public ApiException(string message, int statusCode, string response, TResult result, Exception innerException)
        : base(message, statusCode, response, innerException)
    {
        Result = result;
    }

    /// <summary>
    /// Body of the answer
    /// </summary>
    public TResult Result { get; }
}
