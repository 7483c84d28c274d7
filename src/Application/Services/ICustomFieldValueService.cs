namespace Application.Services;

/// <summary>
/// Validates and normalizes a dynamic custom-field payload against an entity's
/// active field definitions.
/// </summary>
public interface ICustomFieldValueService
{
    /// <summary>
    /// Validates and normalizes the input payload against the entity's active definitions.
    /// `existing` is the prior payload (pass null when creating).
    /// </summary>
    Task<Dictionary<string, object?>> CleanAsync(string entityName, Dictionary<string, object?>? input, Dictionary<string, object?>? existing = null);
}
