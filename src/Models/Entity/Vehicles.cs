/*
 * Builds one anonymous export record per vehicle in owner.VehicleCol, matching each vehicle to its
 * production type by VyrobnyTypID. A missing production type only logs a warning through callback,
 * and the record's capacity, fuel type and base consumption fall back to zero.
 */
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

            TDVozidlaLib.VyrobneTypy? vehicleModel = owner.VehicleModelCol.FirstOrDefault(i => i.Value.VyrobnyTypID == veh.Value.VyrobnyTypID).Value;

            // FirstOrDefault over the dictionary returns a default pair when no type matches, so
            // Value is null here.
            if (vehicleModel == null)
            {
                callback(GtfsExporterLogLevel.Warning, order, fileName,
                    $"Vehicle production type not found for vehicle {veh.Value.ICV} - {veh.Value.SPZ}",
                    DateTime.Now.ToString("HH:mm:ss"));
            }

            // Vlastnost H1 = BSK (Bezkontaktní spínač)
            // Vlastnost pro vozidlo
            bool contactlessSensor = owner.VehiclePropertyValue.Get_VozVlastnostH1(veh.Value.VozidloSID, 314, 1);

            // Vlastnost pro vyrobní typ

            if (contactlessSensor == false && vehicleModel != null)
            {
                // Fallback is checked only when the vehicle's own property is false: the
                // production type's value with property ID 1 turns the sensor on when Hodnota1 is
                // 1.
                TDVozidlaLib.VyrTypVlastnostHodnota? vehicleModelPropertyValue = owner.VehicleModelPropertyValueCol.FirstOrDefault(x =>
                    x.Value.VyrobnyTypID == vehicleModel.VyrobnyTypID && x.Value.VyrTypVlastnostID == 1).Value;

                if (vehicleModelPropertyValue != null)
                {
                    if (vehicleModelPropertyValue.Hodnota1 == 1)
                        contactlessSensor = true;
                }
            }

            // ContactlessSensor is written as 1 for true and 2 for false, not 1 and 0.
            vehicles.Add(new { VehicleId = veh.Value.ICV,
                CompanyNumber = companyNumber,
                Spz = veh.Value.SPZ,
                Capacity = vehicleModel?.Obsaditelnost ?? 0,
                FuelType = vehicleModel?.TypPohonu ?? 0,
                BaseConsumption = vehicleModel == null ? 0f : (float)vehicleModel.ZakladnaSpotreba,
                VendumRatio = veh.Value.KoefSpotreby,
                ContactlessSensor = contactlessSensor == true ? 1 : 2,
            });
        }
        // An empty VehicleCol yields an empty list and no callback calls.
        return vehicles;
    }
}
