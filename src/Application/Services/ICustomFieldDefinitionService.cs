/*
 * Maintains custom field definitions per entity name; GetAllAsync can restrict results to active
 * ones, the set CleanAsync validates against.
 */
using Application.DTOs;

namespace Application.Services;

public interface ICustomFieldDefinitionService
{
    Task<IReadOnlyList<CustomFieldDefinitionDto>> GetAllAsync(string entityName, bool activeOnly);
    Task<CustomFieldDefinitionDto> CreateAsync(CustomFieldDefinitionDto dto);
    Task UpdateAsync(int id, CustomFieldDefinitionDto dto);
    Task DeleteAsync(int id);
}
