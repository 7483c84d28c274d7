/*
 * Unit tests of the custom field cleaning service, using in-memory definitions. Raw values are
 * converted by field type, unknown keys are dropped, stored keys with no definition are kept, and
 * bad values or missing required values raise a ValidationException.
 */
using System.Text.Json;
using Application.Exceptions;
using Application.Services;
using Core.Entities;
using Core.Interfaces;

namespace Api.Tests;

public class CustomFieldValueServiceTests
{
    /// <summary>
    /// One definition per field type; only "code" is required.
    /// </summary>
    private static readonly ICustomFieldValueService Service = new CustomFieldValueService(new Definitions(
        new CustomFieldDefinition { FieldKey = "floors", DisplayName = "Floors", FieldType = "number" },
        new CustomFieldDefinition { FieldKey = "since", DisplayName = "Since", FieldType = "date" },
        new CustomFieldDefinition { FieldKey = "tier", DisplayName = "Tier", FieldType = "dropdown", Options = "Gold\nSilver" },
        new CustomFieldDefinition { FieldKey = "vip", DisplayName = "VIP", FieldType = "checkbox" },
        new CustomFieldDefinition { FieldKey = "code", DisplayName = "Code", FieldType = "text", IsRequired = true }));

    [Fact]
    public async Task Values_are_typed_trimmed_and_disabled_fields_keep_their_stored_value()
    {
        // The third argument holds the stored values. "retired" has no definition and is kept,
        // while the stored "code" is replaced. The expected result shows the changes: "1,200.5"
        // becomes the decimal 1200.5, the date-time is cut to its date, "gold" becomes the
        // option's spelling "Gold", JSON true becomes a bool, "  A1 " is trimmed, and "unknown" is
        // dropped.
        var cleaned = await Service.CleanAsync("Customer", new()
        {
            ["floors"] = JsonDocument.Parse("\"1,200.5\"").RootElement,
            ["since"] = "2026-03-05T10:00:00",
            ["tier"] = "gold",
            ["vip"] = JsonDocument.Parse("true").RootElement,
            ["code"] = "  A1 ",
            ["unknown"] = "dropped"
        }, new() { ["retired"] = "kept", ["code"] = "old" });

        Assert.Equal(new Dictionary<string, object?>
        {
            ["retired"] = "kept", ["floors"] = 1200.5m, ["since"] = "2026-03-05", ["tier"] = "Gold", ["vip"] = true, ["code"] = "A1"
        }, cleaned);
    }

    [Theory]
    [InlineData("floors", "many", "must be a number")]
    [InlineData("since", "someday", "valid date")]
    [InlineData("tier", "Bronze", "not a valid choice")]
    [InlineData("code", " ", "Code is required")]
    public async Task Bad_and_missing_required_values_are_refused(string key, string value, string message)
    {
        // "code" is valid so that only the key under test fails; the "code" case overwrites it
        // with a blank value.
        var input = new Dictionary<string, object?> { ["code"] = "A1", [key] = value };
        var error = await Assert.ThrowsAsync<ValidationException>(() => Service.CleanAsync("Customer", input));
        Assert.Contains(message, error.Message);
    }

    /// <summary>The active definitions of one entity, in memory.</summary>
    private sealed class Definitions(params CustomFieldDefinition[] items) : ICustomFieldDefinitionRepository
    {
        /// <summary>
        /// The filter arguments are ignored and every item is returned. The other members throw, so
        /// any call to them fails the test.
        /// </summary>
        public Task<IReadOnlyList<CustomFieldDefinition>> GetAllAsync(string? entityName, bool activeOnly) =>
            Task.FromResult<IReadOnlyList<CustomFieldDefinition>>(items);

        public Task<CustomFieldDefinition?> GetByIdAsync(int id) => throw new NotSupportedException();
        public Task AddAsync(CustomFieldDefinition entity) => throw new NotSupportedException();
        public Task UpdateAsync(CustomFieldDefinition entity) => throw new NotSupportedException();
        public Task DeleteAsync(CustomFieldDefinition entity) => throw new NotSupportedException();
        public Task<bool> KeyExistsAsync(string entityName, string fieldKey, int? excludeId = null) => throw new NotSupportedException();
    }
}
