/*
 * Emits one trip note row for each sign on each exported trip. Each row pairs a translated sign
 * code with the sign's explanation text. Lines, versions and trip ids are walked and built as in
 * Trips, so notes join to trip rows only when the same date window and exported id set are used. A
 * symbol is translated in three stages: first a text-based special case, then an exact-match table
 * of whole strings, and finally a per-character conversion for anything the table lacks.
 */
using TDTimeTableLib;

namespace SOLNOZO.Export.Gtfs.St.Models.Entity
{
    internal static class Trip_notes
    {
        public static List<object> Get(List<Line> lines, HashSet<string> exportedTripIds, DateTime from, DateTime to)
        {
            var tripNotes = new List<object>();

            foreach (var line in lines)
            {
                var versions = LineVersions.GetVersions(line, from, to);
                // The version count decides the trip id format, so it has to match how Trips
                // builds its ids.
                var multipleVersions = versions.Count > 1;

                foreach (var l in versions)
                {
                    foreach (var lr in l.LineRouteCol)
                    {
                        foreach (var t in lr.Trips)
                        {
                            string tripId = LineVersions.GetTripId(l, t.TripNumber, multipleVersions);
                            if (!exportedTripIds.Contains(tripId))
                            {
                                continue;
                            }

                            // A trip without signs adds nothing. A sign listed twice on a trip
                            // produces two identical rows.
                            foreach (var ts in t.TripSignCol)
                            {
                                tripNotes.Add(new
                                {
                                    trip_id = tripId,
                                    sign_code = MapSignSymbol(ts),
                                    note = ts.Sign.SignExplanation.Vyznam
                                });
                            }
                        }
                    }
                }
            }

            return tripNotes;
        }

        /// <summary>
        /// The three stages are tried in order, and the first that applies decides the result.
        /// </summary>
        private static string MapSignSymbol(TripSign tripSign)
        {
            string originalSymbol = tripSign.Sign.SymbolString;

            // "w" becomes "N11" only when VyznamText contains either substring. Otherwise "w" is
            // not in the table, so it goes through the per-character conversion, which leaves it
            // as "w".
            if (originalSymbol == "w" && (tripSign.Sign.VyznamText.Contains("prázdni") || tripSign.Sign.VyznamText.Contains("kolsk")))
                return "N11";

            string fixSymbol;
            // This is an exact match on the whole symbol string. Several different inputs share
            // one output, such as "Ć" and "‹", which both give "R". Entries like "+" and "N11" to
            // "N99" map to themselves.
            switch (originalSymbol)
            {
                case "…": fixSymbol = "X"; break;
                case "+": fixSymbol = "+"; break;
                case "»": fixSymbol = "+"; break;
                case "«": fixSymbol = "1"; break;
                case "¬": fixSymbol = "2"; break;
                // This case matches a hyphen followed by U+00AD as a two-character string. A lone
                // "-" is not listed, so it falls through to ConvertSymbol, which returns "3".
                case "-\u00AD": fixSymbol = "3"; break;
                case "Ą": fixSymbol = "3"; break;
                case "®": fixSymbol = "4"; break;
                case "°": fixSymbol = "5"; break;
                case "±": fixSymbol = "6"; break;
                case "µ": fixSymbol = "7"; break;
                case "Ć": fixSymbol = "R"; break;
                case "‹": fixSymbol = "R"; break;
                case "REZO": fixSymbol = "#"; break;
                case "REZM1": fixSymbol = "#"; break;
                case "Ę": fixSymbol = "#"; break;
                case "|": fixSymbol = "|"; break;
                case "<": fixSymbol = "<"; break;
                case "đ": fixSymbol = "@"; break;
                case "Ş": fixSymbol = "%"; break;
                case "™": fixSymbol = "%"; break;
                case "WC": fixSymbol = "W"; break;
                case "đWC": fixSymbol = "w"; break;
                case "X": fixSymbol = "x"; break;
                case "ş": fixSymbol = "x"; break;
                case "•": fixSymbol = "("; break;
                case "â": fixSymbol = ")"; break;
                case "MHD": fixSymbol = "~"; break;
                case "IDS": fixSymbol = "I"; break;
                case "CLO": fixSymbol = "$"; break;
                case "Ă": fixSymbol = "{"; break;
                case "ã": fixSymbol = "}"; break;
                case "Ś": fixSymbol = "["; break;
                case "ś": fixSymbol = "O"; break;
                case "¤": fixSymbol = "v"; break;
                case "BILA": fixSymbol = "s"; break;
                case "§": fixSymbol = "§"; break;
                // The listed pairs get an "N" prefix here. A pair that is not listed, such as
                // "ÂÇ", is instead converted character by character to "01", without the prefix.
                case "ÇÂ": fixSymbol = "N10"; break;
                case "c": fixSymbol = "N10"; break;
                case "ÇÇ": fixSymbol = "N11"; break;
                case "ÇÎ": fixSymbol = "N12"; break;
                case "Çç": fixSymbol = "N13"; break;
                case "Çî": fixSymbol = "N14"; break;
                case "ÇĐ": fixSymbol = "N15"; break;
                case "ÇŃ": fixSymbol = "N16"; break;
                case "Çń": fixSymbol = "N17"; break;
                case "ÇŰ": fixSymbol = "N18"; break;
                case "Çű": fixSymbol = "N19"; break;
                case "ÎÂ": fixSymbol = "N20"; break;
                case "ÎÇ": fixSymbol = "N21"; break;
                case "ÎÎ": fixSymbol = "N22"; break;
                case "Îç": fixSymbol = "N23"; break;
                case "Îî": fixSymbol = "N24"; break;
                case "ÎĐ": fixSymbol = "N25"; break;
                case "ÎŃ": fixSymbol = "N26"; break;
                case "Îń": fixSymbol = "N27"; break;
                case "ÎŰ": fixSymbol = "N28"; break;
                case "Îű": fixSymbol = "N29"; break;
                case "çÂ": fixSymbol = "N30"; break;
                case "çÇ": fixSymbol = "N31"; break;
                case "çÎ": fixSymbol = "N32"; break;
                case "çç": fixSymbol = "N33"; break;
                case "çî": fixSymbol = "N34"; break;
                case "çĐ": fixSymbol = "N35"; break;
                case "çŃ": fixSymbol = "N36"; break;
                case "çń": fixSymbol = "N37"; break;
                case "űű": fixSymbol = "N99"; break;
                case "N11": fixSymbol = "N11"; break;
                case "N12": fixSymbol = "N12"; break;
                case "N13": fixSymbol = "N13"; break;
                case "N14": fixSymbol = "N14"; break;
                case "N15": fixSymbol = "N15"; break;
                case "N16": fixSymbol = "N16"; break;
                case "N17": fixSymbol = "N17"; break;
                case "N18": fixSymbol = "N18"; break;
                case "N19": fixSymbol = "N19"; break;
                case "N20": fixSymbol = "N20"; break;
                case "N21": fixSymbol = "N21"; break;
                case "N22": fixSymbol = "N22"; break;
                case "N23": fixSymbol = "N23"; break;
                case "N24": fixSymbol = "N24"; break;
                case "N25": fixSymbol = "N25"; break;
                case "N26": fixSymbol = "N26"; break;
                case "N27": fixSymbol = "N27"; break;
                case "N28": fixSymbol = "N28"; break;
                case "N29": fixSymbol = "N29"; break;
                case "N30": fixSymbol = "N30"; break;
                case "N31": fixSymbol = "N31"; break;
                case "N32": fixSymbol = "N32"; break;
                case "N33": fixSymbol = "N33"; break;
                case "N34": fixSymbol = "N34"; break;
                case "N35": fixSymbol = "N35"; break;
                case "N36": fixSymbol = "N36"; break;
                case "N37": fixSymbol = "N37"; break;
                case "N99": fixSymbol = "N99"; break;
                // Any string not listed above, including the empty string, is converted one
                // character at a time.
                default:
                    fixSymbol = ProcessSymbolString(originalSymbol);
                    break;
            }
            return fixSymbol;

        }

        /// <summary>
        /// The result is the concatenation of each converted character, so the input length is kept
        /// and an empty input returns "".
        /// </summary>
        private static string ProcessSymbolString(string originalSymbol)
        {
            string result = "";

            for (int i = 0; i < originalSymbol.Length; i++)
            {
                result += ConvertSymbol(originalSymbol[i]);
            }

            return result;
        }

        /// <summary>
        /// Only the listed characters become digits, and all other characters are returned
        /// unchanged. For example, "Ç®x" becomes "14x".
        /// </summary>
        private static char ConvertSymbol(char znak)
        {
            return znak switch
            {
                'Â' => '0',
                'Ç' => '1',
                'Î' => '2',
                'ç' => '3',
                'î' => '4',
                'Đ' => '5',
                'Ń' => '6',
                'ń' => '7',
                'Ű' => '8',
                'ű' => '9',
                '«' => '1',
                '¬' => '2',
                '-' => '3',
                'Ą' => '3',
                '®' => '4',
                '°' => '5',
                '±' => '6',
                'µ' => '7',
                _ => znak,
            };
        }
    }
}
