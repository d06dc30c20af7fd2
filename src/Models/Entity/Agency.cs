using SOLNOZO.Export.Gtfs.St.Helpers;
using TDBaseEnumLib;
using TDConfigLib;
using TimeZoneConverter;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity;

/// <summary>
/// Agency of the ST network
/// </summary>
internal static class Agencies
{
    /// <summary>
    /// Get agencies 
    /// </summary>
    /// <param name="agencyId"></param>
    /// <param name="agencyName"></param>
    /// <returns></returns>
    public static List<dynamic> Get(short agencyId = 0, string agencyName = "")
    {
        //Time zone from OS
        string tzId = getTimeZone(0);

        var lstRet = new List<dynamic>();
        if (agencyId == 0)
        {
            lstRet.Add(new { agency_id = TDConfig.Prevadzka.CisloStrojcek, agency_name = TDConfig.Firma.Nazov, agency_url = string.Empty, agency_timezone = tzId });
        }
        else
        {
            lstRet.Add(new { agency_id = agencyId, agency_name = agencyName, agency_url = string.Empty, agency_timezone = tzId });
        }
        return lstRet;
    }

    #region "Timezone from OS"

    /// <summary>
    /// Get IANA time zone (Linux)
    /// </summary>
    /// <param name="countryCode"></param>
    ///<remarks>
    /// IANA - Internet Assigned Numbers Authority
    /// The local Windows time zone is converted for the generic region "001".
    /// </remarks>
    /// <returns></returns>
    private static string getTimeZone(int countryCode)
    {
        return TimeZoneInfo.Local.HasIanaId ? TimeZoneInfo.Local.Id : TZConvert.WindowsToIana(TimeZoneInfo.Local.Id, "001");
    }
    #endregion
}
