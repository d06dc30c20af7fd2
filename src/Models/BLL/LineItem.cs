using System;
using TDTimeTableLib;

namespace SOLNOZO.Export.Gtfs.St.Models;

/// <summary>
/// Line item for selection (Line, IsSelcted)
/// </summary>
/// <param name="Line"></param>
/// <param name="Selected"></param>
public class LineItem
{
    /// <summary>
    /// Line Object
    /// </summary>
    public Line Line { get; set; }
    /// <summary>
    /// Is this line selected to export
    /// </summary>
    public bool Selected { get; set; }

    /// <summary>
    /// Nazev typu linky
    /// </summary>
    public string LineTypeName { get; set; }
    /// <summary>
    /// Nazev dopravce
    /// </summary>
    public string CarrierName { get; set; }

    /// <summary>
    /// Inicializá LineItem objekt
    /// </summary>
    /// <param name="line"></param>
    /// <param name="selected"></param>
    public LineItem(Line line, bool selected = true)
    {
        Line = line;
        Selected = selected;
        LineTypeName = string.Empty;
        CarrierName = string.Empty;
    }

    /// <summary>
    /// Inicializá LineItem objekt
    /// </summary>
    /// <param name="line"></param>
    /// <param name="selected"></param>
    /// <param name="lineTypeName"></param>
    /// <param name="carrierName"></param>
    public LineItem(Line line, bool selected = true, string lineTypeName = null, string carrierName = null)
    {
        Line = line;
        Selected = selected;
        LineTypeName = lineTypeName ?? string.Empty;
        CarrierName = carrierName ?? string.Empty;
    }
}
