/*
 * Data access shared by the master list types: paged listing with an active-only switch, lookups
 * by id and name, writes, a use check and a duplicate-name check.
 */
using Core.Entities;
using Core.Models;

namespace Core.Interfaces;

public interface IMasterRepository<T> where T : MasterEntity
{
    Task<PagedList<T>> GetAllAsync(PagedQuery query, bool activeOnly);
    Task<T?> GetByIdAsync(int id);
    Task<T?> GetByNameAsync(string name);
    Task AddAsync(T entity);
    Task UpdateAsync(T entity);
    Task DeleteAsync(T entity);

    /// <summary>True when a customer, contract or service references the row.</summary>
    Task<bool> IsInUseAsync(int id);
    /// <summary>
    /// Pass the edited row's id as excludeId so it does not count as its own duplicate.
    /// </summary>
    Task<bool> ExistsByNameAsync(string name, int? excludeId = null);
}
