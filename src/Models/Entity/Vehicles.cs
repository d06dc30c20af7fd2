using SOLNOZO.Export.Gtfs.St.Models.Entity.Enums;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity;

/// <summary>
/// Zde je výpočet a nastávení vlastností vozidel pro jízdní řády
/// </summary>
internal static class Vehicles
{
    public static List<object> Get(GtfsExporter owner, int order, string fileName, Action<GtfsExporterLogLevel, int, string, string, string> callback)
    {
        List<object> vehicles = new List<object>();

        foreach (KeyValuePair<int, TDBaseEnumLib.Vozidla> veh in owner.VehicleCol)
        {
            // Company number

            string companyNumber = owner.ForCompanyNumberToObu.ToString();

            // Vehicle type

            TDVozidlaLib.VyrobneTypy? vt = owner.VehicleModelCol.FirstOrDefault(i => i.Value.VyrobnyTypID == veh.Value.VyrobnyTypID).Value;

            if (vt == null)
            {
                callback(GtfsExporterLogLevel.Warning, order, fileName,
                    $"Vehicle production type not found for vehicle {veh.Value.ICV} - {veh.Value.SPZ}",
                    $"{DateTime.Now.ToString("HH:mm:ss")}");
            }

            // Vlastnost H1 = BSK (Bezkontaktní spínač)
            // Vlastnost pro vozidlo
            bool contactlessSensor = owner.VehiclePropertyValue.Get_VozVlastnostH1(veh.Value.VozidloSID, 314, 1);

            // Vlastnost pro vyrobní typ

            if (contactlessSensor == false && vt != null)
            {
                TDVozidlaLib.VyrTypVlastnostHodnota? valB = owner.VehicleModelPropertyValueCol.FirstOrDefault(x =>
                    x.Value.VyrobnyTypID == vt.VyrobnyTypID && x.Value.VyrTypVlastnostID == 1).Value;

                if (valB != null)
                {
                    if (valB.Hodnota1 == 1)
                        contactlessSensor = true;
                }
            }

            vehicles.Add(new { VehicleId = veh.Value.ICV,
                CompanyNumber = companyNumber,
                Spz = veh.Value.SPZ,
                Capacity = vt?.Obsaditelnost ?? 0,
                FuelType = vt?.TypPohonu ?? 0,
                BaseConsumption = vt == null ? 0f : (float)vt.ZakladnaSpotreba,
                VendumRatio = veh.Value.KoefSpotreby,
                ContactlessSensor = contactlessSensor == true ? 1 : 2,
            });
        }
        return vehicles;
    }
}
