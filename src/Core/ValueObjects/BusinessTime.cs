/*
 * Converts between UTC instants, which are stored at rest, and wall-clock times in one configured
 * business time zone. The zone is held in a static field, resolved from the default id at type
 * load and replaced by Configure. Every conversion reads that field at call time, so Configure has
 * to run before any dates are converted. Incoming values are handled according to their
 * DateTime.Kind.
 */
namespace Core.ValueObjects;

public static class BusinessTime
{
    public const string DefaultTimeZoneId = "Asia/Kolkata";

    private static TimeZoneInfo _zone = ResolveZone(DefaultTimeZoneId);

    public static TimeZoneInfo Zone => _zone;

    public static string TimeZoneId => _zone.Id;

    /// <summary>
    /// A null or blank id falls back to the default; other ids are trimmed before they are
    /// resolved.
    /// </summary>
    public static void Configure(string? timeZoneId) =>
        _zone = ResolveZone(string.IsNullOrWhiteSpace(timeZoneId) ? DefaultTimeZoneId : timeZoneId.Trim());

    public static DateTime Now => TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, _zone);

    public static DateTime Today => Now.Date;

    /// <summary>
    /// The offset in effect right now, e.g. "+05:30" for a zone 330 minutes ahead of UTC.
    /// </summary>
    public static string UtcOffset => FormatOffset(_zone.GetUtcOffset(DateTime.UtcNow));

    public static DateTime ToBusinessTime(DateTime utcValue)
    {
        // Here Unspecified is read as UTC, whereas ToUtc reads Unspecified as business time.
        var utc = utcValue.Kind switch
        {
            DateTimeKind.Utc => utcValue,
            DateTimeKind.Local => utcValue.ToUniversalTime(),
            _ => DateTime.SpecifyKind(utcValue, DateTimeKind.Utc)
        };

        return TimeZoneInfo.ConvertTimeFromUtc(utc, _zone);
    }

    public static DateTime? ToBusinessTime(DateTime? utcValue) =>
        utcValue.HasValue ? ToBusinessTime(utcValue.Value) : null;

    public static DateTime ToUtc(DateTime businessValue)
    {
        if (businessValue.Kind == DateTimeKind.Utc)
            return businessValue;

        // Local values are converted with the server's clock; Unspecified ones (the default when
        // a date arrives without an offset) denote business wall-clock time.
        if (businessValue.Kind == DateTimeKind.Local)
            return businessValue.ToUniversalTime();

        // Marks the value as Unspecified, so ConvertTimeToUtc reads it as a wall-clock time in the
        // business zone.
        return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(businessValue, DateTimeKind.Unspecified), _zone);
    }

    /// <summary>Start of a business calendar day, expressed in UTC (the value stored at rest).</summary>
    public static DateTime StartOfDayUtc(DateTime businessDate) =>
        ToUtc(DateTime.SpecifyKind(businessDate.Date, DateTimeKind.Unspecified));

    /// <summary>
    /// Business calendar date of a stored UTC value.
    /// </summary>
    public static DateTime DateOf(DateTime utcValue) => ToBusinessTime(utcValue).Date;

    /// <summary>
    /// Resolution order: the id as given, then its Windows or IANA counterpart, then the default
    /// zone under either naming scheme, and finally a fixed UTC+05:30 zone with no daylight saving.
    /// </summary>
    private static TimeZoneInfo ResolveZone(string timeZoneId)
    {
        if (TryFind(timeZoneId, out var zone))
            return zone;

        // Translate between Windows and IANA identifiers before giving up, so the same setting
        // works on both Linux (IANA) and Windows hosts.
        if (TimeZoneInfo.TryConvertIanaIdToWindowsId(timeZoneId, out var windowsId) && TryFind(windowsId, out zone))
            return zone;

        if (TimeZoneInfo.TryConvertWindowsIdToIanaId(timeZoneId, out var ianaId) && TryFind(ianaId, out zone))
            return zone;

        if (TryFind(DefaultTimeZoneId, out zone) || TryFind("India Standard Time", out zone))
            return zone;

        return TimeZoneInfo.CreateCustomTimeZone("IST", TimeSpan.FromMinutes(330), "India Standard Time", "India Standard Time");
    }

    private static bool TryFind(string id, out TimeZoneInfo zone)
    {
        try
        {
            zone = TimeZoneInfo.FindSystemTimeZoneById(id);
            return true;
        }
        catch (Exception exception) when (exception is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            // Assigned only because out parameters must be set; when the method returns false,
            // callers ignore it.
            zone = TimeZoneInfo.Utc;
            return false;
        }
    }

    private static string FormatOffset(TimeSpan offset)
    {
        var sign = offset < TimeSpan.Zero ? "-" : "+";
        // Duration is the absolute value, so -03:30 formats as "-03:30" and not with negative
        // parts.
        var magnitude = offset.Duration();
        return $"{sign}{magnitude.Hours:00}:{magnitude.Minutes:00}";
    }
}
