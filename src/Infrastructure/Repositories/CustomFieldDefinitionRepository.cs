/*
 * Reads and writes custom field definitions through AppDbContext, with inserts, updates and
 * deletes going through the context's InsertAsync, SaveAsync and RemoveAsync helpers.
 */
using Core.Entities;
using Core.Interfaces;
using Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Repositories;

public class CustomFieldDefinitionRepository(AppDbContext db) : ICustomFieldDefinitionRepository
{
    /// <summary>
    /// A null entityName lists the fields of every entity, and activeOnly false keeps inactive ones
    /// too. Results are sorted by entity, then SortOrder, then display name.
    /// </summary>
    public async Task<IReadOnlyList<CustomFieldDefinition>> GetAllAsync(string? entityName, bool activeOnly) =>
        await db.CustomFieldDefinitions.AsNoTracking()
            .Where(x => (entityName == null || x.EntityName == entityName) && (!activeOnly || x.IsActive))
            .OrderBy(x => x.EntityName).ThenBy(x => x.SortOrder).ThenBy(x => x.DisplayName)
            .ToListAsync();

    public Task<CustomFieldDefinition?> GetByIdAsync(int id) => db.CustomFieldDefinitions.FirstOrDefaultAsync(x => x.Id == id);

    public Task AddAsync(CustomFieldDefinition entity) => db.InsertAsync(entity);

    public Task UpdateAsync(CustomFieldDefinition entity) => db.SaveAsync(entity);

    public Task DeleteAsync(CustomFieldDefinition entity) => db.RemoveAsync(entity);

    /// <summary>
    /// With a null excludeId, x.Id != excludeId holds for every row, so any definition with the
    /// same entity and key counts; passing an id leaves that one definition out of the check.
    /// </summary>
    public Task<bool> KeyExistsAsync(string entityName, string fieldKey, int? excludeId = null) =>
        db.CustomFieldDefinitions.AnyAsync(x => x.EntityName == entityName && x.FieldKey == fieldKey && x.Id != excludeId);
}
