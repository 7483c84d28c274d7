/*
 * Persists service statuses through AppDbContext and answers two checks: whether a name is taken
 * and whether any service still points at a status.
 */
using Core.Entities;
using Core.Interfaces;
using Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Repositories;

public class ServiceStatusRepository(AppDbContext db) : IServiceStatusRepository
{
    public async Task<IReadOnlyList<M_ServiceStatus>> GetAllAsync(bool activeOnly) =>
        await db.ServiceStatuses.AsNoTracking().Where(x => !activeOnly || x.IsActive)
            .OrderBy(x => x.SortOrder).ThenBy(x => x.Name).ToListAsync();

    public Task<M_ServiceStatus?> GetByIdAsync(int id) => db.ServiceStatuses.FirstOrDefaultAsync(x => x.Id == id);

    public Task AddAsync(M_ServiceStatus entity) => db.InsertAsync(entity);

    public Task UpdateAsync(M_ServiceStatus entity) => db.SaveAsync(entity);

    public Task DeleteAsync(M_ServiceStatus entity) => db.RemoveAsync(entity);

    /// <summary>
    /// Both sides are lower-cased, so "Open" and "open" clash. A null excludeId checks every row; a
    /// given id skips that status.
    /// </summary>
    public Task<bool> ExistsByNameAsync(string name, int? excludeId = null) =>
        db.ServiceStatuses.AnyAsync(x => x.Name.ToLower() == name.ToLower() && x.Id != excludeId);

    /// <summary>
    /// True as soon as one service has this StatusId.
    /// </summary>
    public Task<bool> IsInUseAsync(int id) => db.Services.AnyAsync(x => x.StatusId == id);
}
