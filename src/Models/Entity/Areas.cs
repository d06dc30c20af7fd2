using SOLNOZO.Export.Gtfs.St.Helpers;
using TDBaseEnumLib;
using TDConfigLib;
using TDTimeTableLib;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity;

/// <summary>
/// Areas class
/// </summary>
public static class Areas
{
    /// <summary>
    /// Areas
    /// </summary>
    /// <param name="_networkCol"></param>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="firstNetwork"></param>
    /// <param name="usedNetworks">Used networks from method Result</param>
    /// <returns></returns>
    public static List<dynamic> Get(DateTime from, DateTime to, IDSCol _networkCol, out short firstNetwork, out List<KeyValuePair<short, IDS>> usedNetworks)
    {
        //General state
        firstNetwork = 0;
        var lstAreas = new List<dynamic>();
        var lstAreaIds = new HashSet<int>();
        //Out parameter
        usedNetworks = new List<KeyValuePair<short, IDS>>();

        //Make areas list
        foreach (KeyValuePair<int, ZonyODIS> item in TMTRoot.Instance.ZonyCol)
        {
            //Is deleted zone ?
            //200122 Zones validity Edit from-to > export from-to
            if (item.Value.Del == 0 && item.Value.PlatnostEditOd<to && item.Value.PlatnostEditDo>from && !lstAreaIds.Contains(item.Value.Cislo))
            {
                lstAreaIds.Add(item.Value.Cislo);
                /*01:IDS Bratislava
                    02:IDS Považie
                    03:IDS Východ
                    04:IDS Sever
                    05:IDS Juh
                    06:MHD
                 */
                if (_networkCol.TryGetValue(item.Value.IDS, out IDS network))
                {
                    if (!usedNetworks.Any(n=>n.Key==network.IDSid))
                    {
                        usedNetworks.Add(new KeyValuePair<short, IDS>(network.IDSid, network));
                    }
                }

                //Add to zone to GTFS list
                lstAreas.Add(new
                {
                    area_id = item.Value.Cislo,
                    area_name = item.Value.Nazov,
                    area_color = item.Value.Farba1,
                    network_id = network?.NetworkID % 1000 ?? 0
                });
                if (firstNetwork == 0)
                {
                    firstNetwork= (short)(network?.NetworkID % 1000 ?? 0);
                }
            }
        }
        return lstAreas;
    }
}
