using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace SOLNOZO.Export.Gtfs.St.Helpers;

/// <summary>
/// CsvHelper converter writing a DateTime in a given format
/// </summary>
public class CustomDateConverter : DefaultTypeConverter
{
    private readonly string _format;

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomDateConverter"/> class.
    /// </summary>
    /// <param name="format">The date format, e.g. "yyyyMMdd".</param>
    public CustomDateConverter(string format)
    {
        _format = format;
    }

    /// <summary>
    /// Converts the DateTime to its text in the format.
    /// </summary>
    public override string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
    {
        return value is DateTime date ? date.ToString(_format, System.Globalization.CultureInfo.InvariantCulture) : base.ConvertToString(value, row, memberMapData);
    }
}
