// Stand-in for TDControls, the maker's library of controls: only the database password look-up,
// which in real life reads the maker's password store; here it hands back the password it is given.
namespace TDControls;

/// <summary>
/// Database passwords of the servers
/// </summary>
public static class TDAdminPasswd
{
    /// <summary>
    /// Gets the database password for the server.
    /// </summary>
    public static string GetTDAdminPasswdS(string password, string server) => password;
}
