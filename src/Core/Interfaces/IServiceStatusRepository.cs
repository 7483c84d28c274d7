/*
 * Data access for service statuses, with name-uniqueness and in-use checks before deletion.
 */
using Core.Entities;

namespace Core.Interfaces;

public interface IServiceStatusRepository
{
    Task<IReadOnlyList<M_ServiceStatus>> GetAllAsync(bool activeOnly);
    Task<M_ServiceStatus?> GetByIdAsync(int id);
    Task AddAsync(M_ServiceStatus entity);
    Task UpdateAsync(M_ServiceStatus entity);
    Task DeleteAsync(M_ServiceStatus entity);

    /// <summary>
    /// excludeId skips the row being renamed.
    /// </summary>
    Task<bool> ExistsByNameAsync(string name, int? excludeId = null);

    /// <summary>True when any service references this status.</summary>
    Task<bool> IsInUseAsync(int id);
}
