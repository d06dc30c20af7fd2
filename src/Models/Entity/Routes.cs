using SOLNOZO.Export.Gtfs.St.Helpers;
using TDBaseEnumLib;
using TDConfigLib;
using TDTimeTableLib;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity;

/// <summary>
/// Builds one GTFS route record per line version within the export range.
/// </summary>
internal static class Routes
{
    /// <summary>
    /// Routes
    /// </summary>
    /// <param name="lines"></param>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="agencyId"></param>
    /// <param name="linesNumberShorted"></param>
    /// <returns></returns>
    public static List<dynamic> Get(List<Line> lines, DateTime from, DateTime to, short agencyId, bool linesNumberShorted)
    {
        List<dynamic> gtfsRoutes = new List<dynamic>();

        foreach (Line l in lines)
        {
            // With more than one version, each version gets its own route, and the flag is passed
            // on so their route ids can differ.
            var lineVersions = LineVersions.GetVersions(l, from, to);
            bool multiVersions = lineVersions.Count> 1;
            foreach (var version in lineVersions)
            {
                gtfsRoutes.Add(new
                {
                    route_id = LineVersions.GetRouteId(version, multiVersions),                                 //An ID that is unique to the dataset, it can be used by trip. (unique, not null)
                    agency_id = agencyId,                                                 //ID on agency which operates the route (foreign key - agency.agency_id)
                    route_short_name = GetLineName(version.LineNumberText, version.TypLinkyID, linesNumberShorted),  //short name of a route (alphanumerical) usually marked on the publ. vehicle
                    route_long_name = version.Name,  //A full name of a route. It is more verbose or descriptive name, can contain direction of publ.transport
                    route_color = "",                                                     //optional: route used in client application, interpret as hex code
                    route_type = GetRouteType(version.StatistickyTypID, version.TypLinkyID) //!!!an ID on a type of publ. transport is composed of 3 digits
                });
            }
        }
        return gtfsRoutes;
    }

    /// <summary>
    /// Get short line number (should 3 - digit number)
    /// </summary>
    /// <param name="name"></param>
    /// <param name="lineType"></param>
    /// <param name="linesNumberShorted"></param>
    /// <returns></returns>
    private static string GetLineName(string name, byte lineType, bool linesNumberShorted)
    {
        //Only truly free transport (line type 1) is shortened
        if (linesNumberShorted && lineType == 1)
        {
            // Keeps the last three characters and then drops leading zeros. For example, "12045"
            // becomes "045" and then "45", and "007" becomes "7". A name made only of zeros ends
            // up empty.
            return (name.Length > 3 ? name.Substring(name.Length - 3, 3) : name).TrimStart('0');
        }
        else
        {
            return name; //not shorted
        }
    }

    /// <summary>
    /// Returns the GTFS transport type value to the value in the LineType field
    /// Overrides it by the value in the LineStatisticalType field
    /// </summary>
    /// <remarks>
    /// - SOLNOZO LineType:
    ///  1   Free transport (ODIS bus, ODIS tram, F-MHD bus, F-MHD trolley)
    ///  2   Bus
    ///  3   Actravelbus
    /// 
    /// - Ministry rules
    ///101	Railway Service
    ///102	Tram Service
    ///103	Water Transport Service
    ///104	Air Service
    ///200	Coach Service
    ///400	Urban Railway Service (Metro)
    ///700	Regular bus service
    ///701	Bus service
    ///702	High Speed Bus Service
    ///800	Trolley Bus Service
    ///1000	Cable Car Service
    /// </remarks>
    /// <param name="lineStatType"></param>
    /// <param name="lineType"></param>
    /// <returns></returns>
    static string GetRouteType(int lineStatType, byte lineType)
    {
        // Line type sets the default: 1 gives "704", 2 gives "701", 3 gives "702", and any other
        // value gives "701".
        string rt;
        //1   Free transport (ODIS bus, ODIS tram, F-MHD bus, F-MHD trolley)
        //2   Bus
        //3   Actravelbus
        //Check linetype
        if (lineType == 1) { rt = "704"; } else if (lineType == 2) { rt = "701"; } else if (lineType == 3) { rt = "702"; } else { rt = "701"; }
        // Only statistical types 101 to 104 override the line-type value. Any other statistical
        // type keeps the default set above.
        switch (lineStatType)
        {
            case 102:
                rt = "102";
                break;
            case 103:
                rt = "103";
                break;
            case 104:
                rt = "104";
                break;
            case 101:
                rt = "101";
                break;
        }
        return rt;
    }

}
