/*
 * Normalizes optional text: blank values become null, others are trimmed and can be upper-cased.
 */
namespace Application.Services;

internal static class TextValue
{
    public static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    public static string? Upper(string? value) =>
        Clean(value)?.ToUpperInvariant();
}
