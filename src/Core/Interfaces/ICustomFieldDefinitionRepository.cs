/*
 * Data access for custom field definitions, filtered by entity name (see CustomFieldEntities) and
 * active flag.
 */
using Core.Entities;

namespace Core.Interfaces;

public interface ICustomFieldDefinitionRepository
{
    Task<IReadOnlyList<CustomFieldDefinition>> GetAllAsync(string? entityName, bool activeOnly);
    Task<CustomFieldDefinition?> GetByIdAsync(int id);
    Task AddAsync(CustomFieldDefinition entity);
    Task UpdateAsync(CustomFieldDefinition entity);
    Task DeleteAsync(CustomFieldDefinition entity);

    /// <summary>
    /// Keys are checked within one entity name; excludeId skips the row being edited.
    /// </summary>
    Task<bool> KeyExistsAsync(string entityName, string fieldKey, int? excludeId = null);
}
