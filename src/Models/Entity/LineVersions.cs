/*
 * Finds the versions of a line that overlap an export range and builds route and trip ids that
 * stay unique across those versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TDTimeTableLib;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity
{
    internal static class LineVersions
    {
        public static List<Line> GetVersions(Line line, DateTime from, DateTime to)
        {
            List<Line> versions = new() { line };
            //Versions of line
            if (line.NextValidLines != null)
            {
                foreach (var nextl in line.NextValidLines)
                {
                    // Skips the line itself and versions outside the range; this check counts a
                    // version ending exactly on from as overlapping.
                    if (nextl.LineID != line.LineID && nextl.PlatnostOd <= to && from <= nextl.PlatnostDo)
                    {
                        if (!nextl.WasRead)     //wasn't read yet
                        {
                            // Versions are loaded on demand, before their routes and trips are
                            // used.
                            nextl.xRead(false);
                        }
                        versions.Add(nextl);
                    }
                }
            }
            ///- order by start validity and select overlapping versions
            versions = versions.Where(v => v.PlatnostOd <= to && from < v.PlatnostDo).OrderBy(v => v.PlatnostOd).ToList();

            //- always is minimal one version
            if (versions.Count() == 0) { versions.Add(line); }
            // The final filter needs from strictly before PlatnostDo; if no version survives, the
            // original line is returned anyway, so the list is never empty.
            return versions;
        }

        public static string GetValiditySuffix(Line version, bool moreVersions)
        {
            if (!moreVersions)
            {
                return "";
            }
            return $"_{version.PlatnostOd:yyyyMMdd}_{version.PlatnostDo:yyyyMMdd}";
        }

        public static string GetRouteId(Line version, bool moreVersions)
        {
            return version.LineNumber.ToString() + GetValiditySuffix(version, moreVersions);
        }

        public static string GetTripId(Line version, int tripNumber, bool moreVersions)
        {
            return version.LineNumber.ToString() + "_" + tripNumber.ToString() + GetValiditySuffix(version, moreVersions);
        }
    }
}
