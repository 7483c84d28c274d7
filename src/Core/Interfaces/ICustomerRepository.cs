/*
 * Data access for customers: paging, lookup, writes, name and usage checks, and counts.
 */
using Core.Entities;
using Core.Models;

namespace Core.Interfaces;

public interface ICustomerRepository
{
    Task<PagedList<Customer>> GetPagedAsync(CustomerQuery query);
    Task<Customer?> GetByIdAsync(int id);
    /// <summary>
    /// take caps how many matches come back.
    /// </summary>
    Task<IReadOnlyList<Customer>> LookupAsync(string? search, int take);
    Task AddAsync(Customer entity);
    Task UpdateAsync(Customer entity);
    Task DeleteAsync(Customer entity);

    Task<bool> ExistsByNameAsync(string name, int? excludeId = null);
    Task<bool> HasContractsOrServicesAsync(int id);
    Task<int> CountAsync();
    /// <summary>
    /// Per customer id, its contract and service counts.
    /// </summary>
    Task<IReadOnlyDictionary<int, (int Contracts, int Services)>> GetLinkCountsAsync(IEnumerable<int> customerIds);
}
