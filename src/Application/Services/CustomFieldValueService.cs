/*
 * Builds the custom-field dictionary to store for one entity record from the submitted values and
 * the record's current ones. CleanAsync loads the active definitions for the entity and carries
 * over stored values whose keys are not active. It then passes each active definition's submitted
 * value through Normalize, which flattens it with ToText and converts it by field type. Bad input,
 * or a missing value for a required field, throws ValidationException. Submitted keys that match
 * no active definition are dropped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Application.Exceptions;
using Core.Entities;
using Core.Interfaces;

namespace Application.Services
{
    /// <summary>
    /// Validates a bag of custom field values against the tenant's definitions before
    /// they're stored on an entity's CustomFields JSON.
    /// </summary>
    public class CustomFieldValueService : ICustomFieldValueService
    {
        private readonly ICustomFieldDefinitionRepository _repository;

        public CustomFieldValueService(ICustomFieldDefinitionRepository repository)
        {
            _repository = repository;
        }

        public async Task<Dictionary<string, object?>?> CleanAsync(
            string entityName,
            Dictionary<string, object?>? input,
            Dictionary<string, object?>? existing)
        {
            var definitions = await _repository.GetAllAsync(entityName, activeOnly: true);
            // Keys compare ordinally, so "siteCode" and "SiteCode" are different fields.
            var active = definitions.Select(x => x.FieldKey).ToHashSet(StringComparer.Ordinal);

            // A disabled or soft-deleted field keeps its stored value untouched, so
            // turning a field off never destroys data and turning it back on restores it.
            var cleaned = new Dictionary<string, object?>(StringComparer.Ordinal);
            if (existing != null)
            {
                // Stored values under active keys are not copied here; an active field left out of
                // the input is therefore removed, except a checkbox, which becomes false.
                foreach (var item in existing.Where(item => !active.Contains(item.Key)))
                    cleaned[item.Key] = item.Value;
            }

            foreach (var definition in definitions)
            {
                object? raw = null;
                // A missing key leaves raw null, and a null input dictionary behaves the same as
                // an empty one.
                input?.TryGetValue(definition.FieldKey, out raw);
                var value = Normalize(definition.FieldType, raw, definition.DisplayName, definition.Options);

                // Checkboxes never normalize to null, so a required checkbox passes even when
                // unticked.
                if (value == null)
                {
                    if (definition.IsRequired)
                        throw new ValidationException($"{definition.DisplayName} is required.");
                    continue;
                }

                cleaned[definition.FieldKey] = value;
            }

            // Returning null instead of an empty dictionary means a record with nothing to keep
            // gets no custom-field data at all.
            return cleaned.Count == 0 ? null : cleaned;
        }

        /// <summary>
        /// The single point where a raw value becomes a typed one.
        /// </summary>
        private static object? Normalize(string fieldType, object? raw, string label, string? options)
        {
            var text = ToText(raw);

            switch (fieldType)
            {
                case "checkbox":
                    // Only "true" in any case or "1" counts as ticked; "yes", "on", blank or
                    // missing all give false, never null.
                    return text != null && (text.Equals("true", StringComparison.OrdinalIgnoreCase) || text == "1");

                case "number":
                    if (text == null) return null;
                    // NumberStyles.Number with the invariant culture accepts "1,234.5" as 1234.5
                    // but rejects exponent forms such as "1e3".
                    if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var number))
                        throw new ValidationException($"{label} must be a number.");
                    return number;

                case "date":
                    if (text == null) return null;
                    if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        throw new ValidationException($"{label} must be a valid date.");
                    // Any time of day is discarded, so only the calendar date is kept, as a
                    // yyyy-MM-dd string.
                    return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                case "dropdown":
                    if (text == null) return null;
                    // The matched option's own spelling is stored, so input "red" against option
                    // "Red" saves "Red".
                    return (options ?? string.Empty)
                               .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                               .FirstOrDefault(x => string.Equals(x, text, StringComparison.OrdinalIgnoreCase))
                           ?? throw new ValidationException($"'{text}' is not a valid choice for {label}.");

                default: // text
                    return text;
            }
        }

        /// <summary>
        /// Input may arrive as a plain value or a JsonElement. Flatten it to one trimmed string first.
        /// </summary>
        private static string? ToText(object? raw)
        {
            // JSON strings are unwrapped, while numbers, booleans, objects and arrays fall to
            // GetRawText, so JSON true becomes "true" and 12.50 stays "12.50".
            var text = raw switch
            {
                null => null,
                JsonElement element => element.ValueKind switch
                {
                    JsonValueKind.String => element.GetString(),
                    JsonValueKind.Null or JsonValueKind.Undefined => null,
                    _ => element.GetRawText()
                },
                bool b => b ? "true" : "false",
                IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
                _ => raw.ToString()
            };

            // Whitespace-only text becomes null, so a blank entry counts as missing for required
            // fields.
            return string.IsNullOrWhiteSpace(text) ? null : text!.Trim();
        }
    }
}
