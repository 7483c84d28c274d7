/*
 * Names the custom field value kinds as lower-case strings; All gathers the five in one array.
 */
namespace Core.Constants;

/// <summary>The kinds of custom field values.</summary>
public static class CustomFieldTypes
{
    public const string Text = "text";
    public const string Number = "number";
    public const string Date = "date";
    public const string Dropdown = "dropdown";
    public const string Checkbox = "checkbox";

    public static readonly string[] All = [Text, Number, Date, Dropdown, Checkbox];
}
