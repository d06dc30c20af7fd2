using Microsoft.Data.SqlClient;

namespace SOLNOZO.Export.Gtfs.St.Monitoring;

/// <summary>
/// Level of a state written into the monitor table
/// </summary>
public enum LogLevel
{
    Info,
    Error
}

/// <summary>
/// Writes the state of a program instance into the monitor table of the Winad database.
/// </summary>
/// <remarks>
/// Each write runs off the caller's thread and its failure is dropped,
/// so a monitor write never holds up or breaks an export or import.
/// </remarks>
public class MonitorUpdater
{
    private const string Key = "ProgramID = @ProgramID AND FirmaID = @FirmaID AND MachineName = @MachineName AND InstanceID = @InstanceID";

    private string _connectionString;
    private int _programId;
    private int _companyId;
    private string _machineName;
    private string _instanceId;
    private string _version;

    /// <summary>
    /// Keeps the identity of the monitored instance.
    /// </summary>
    public void Init(string connectionString, int programId, int companyId, string machineName, string instanceId, string version)
    {
        _connectionString = connectionString;
        _programId = programId;
        _companyId = companyId;
        _machineName = machineName;
        _instanceId = instanceId;
        _version = version;
    }

    /// <summary>
    /// Sets the status time of the instance's row.
    /// </summary>
    public void UpdateStatusDatetime()
    {
        Write("StatusDT = GETDATE()");
    }

    /// <summary>
    /// Sets the level, operation, message and time of the instance's row.
    /// </summary>
    public void UpdateState(LogLevel logLevel, string operation, string message)
    {
        Write("LogLevel = @LogLevel, Operation = @Operation, Message = @Message, StateDT = GETDATE()",
            new SqlParameter("@LogLevel", (int)logLevel), new SqlParameter("@Operation", operation), new SqlParameter("@Message", message));
    }

    private void Write(string setColumns, params SqlParameter[] parameters)
    {
        string sql = $"IF NOT EXISTS (SELECT 1 FROM dbo.Monitor WHERE {Key}) "
            + "INSERT INTO dbo.Monitor (ProgramID, FirmaID, MachineName, InstanceID) VALUES (@ProgramID, @FirmaID, @MachineName, @InstanceID); "
            + $"UPDATE dbo.Monitor SET Version = @Version, {setColumns} WHERE {Key}";
        _ = Task.Run(async () =>
        {
            try
            {
                using var connection = new SqlConnection(_connectionString);
                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@ProgramID", _programId);
                command.Parameters.AddWithValue("@FirmaID", _companyId);
                command.Parameters.AddWithValue("@MachineName", _machineName);
                command.Parameters.AddWithValue("@InstanceID", _instanceId);
                command.Parameters.AddWithValue("@Version", _version);
                command.Parameters.AddRange(parameters);
                await connection.OpenAsync();
                await command.ExecuteNonQueryAsync();
            }
            catch (Exception)
            {
                // A monitor write must never break the export or import.
            }
        });
    }
}
