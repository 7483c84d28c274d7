/*
 * Reads and writes customers: a filtered, searched and sorted list, a short active-only lookup,
 * duplicate-name and in-use checks, and batched counts of each customer's contracts and services.
 * Writes use the AppDbContext helpers and save at once.
 */
using Core.Entities;
using Core.Interfaces;
using Core.Models;
using Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Repositories;

public class CustomerRepository(AppDbContext db) : ICustomerRepository
{
    public Task<PagedList<Customer>> GetPagedAsync(CustomerQuery query)
    {
        var rows = db.Customers.AsNoTracking();
        // Zero, negative or null AreaId means no area filter.
        if (query.AreaId is > 0)
            rows = rows.Where(x => x.AreaId == query.AreaId);
        // A null IsActive lists active and inactive customers alike.
        if (query.IsActive is not null)
            rows = rows.Where(x => x.IsActive == query.IsActive);
        // A case-insensitive contains match over eight columns, tax ids included; null columns are
        // compared as empty and cannot match.
        if (query.SearchPattern() is { } pattern)
            rows = rows.Where(x => EF.Functions.ILike(x.Name, pattern, @"\")
                || EF.Functions.ILike(x.ContactPerson ?? "", pattern, @"\")
                || EF.Functions.ILike(x.PrimaryContactPerson ?? "", pattern, @"\")
                || EF.Functions.ILike(x.Phone ?? "", pattern, @"\")
                || EF.Functions.ILike(x.AltPhone ?? "", pattern, @"\")
                || EF.Functions.ILike(x.Email ?? "", pattern, @"\")
                || EF.Functions.ILike(x.PAN ?? "", pattern, @"\")
                || EF.Functions.ILike(x.GSTIN ?? "", pattern, @"\"));

        // Alphabetical by Name unless SortField names a usable property.
        return rows.Sort(query, x => x.Name).ToPagedAsync(query);
    }

    /// <summary>
    /// Read with tracking, so UpdateAsync can save changes without attaching the entity again.
    /// </summary>
    public Task<Customer?> GetByIdAsync(int id) => db.Customers.FirstOrDefaultAsync(x => x.Id == id);

    public async Task<IReadOnlyList<Customer>> LookupAsync(string? search, int take)
    {
        var rows = db.Customers.AsNoTracking().Where(x => x.IsActive);
        // Wraps the search in a PagedQuery to reuse SearchPattern's escaping; a blank search adds
        // no filter. Only five columns are searched here.
        if (new PagedQuery { Search = search }.SearchPattern() is { } pattern)
            rows = rows.Where(x => EF.Functions.ILike(x.Name, pattern, @"\")
                || EF.Functions.ILike(x.ContactPerson ?? "", pattern, @"\")
                || EF.Functions.ILike(x.PrimaryContactPerson ?? "", pattern, @"\")
                || EF.Functions.ILike(x.Phone ?? "", pattern, @"\")
                || EF.Functions.ILike(x.Email ?? "", pattern, @"\"));

        // Alphabetical, at most take rows.
        return await rows.OrderBy(x => x.Name).Take(take).ToListAsync();
    }

    public Task AddAsync(Customer entity) => db.InsertAsync(entity);

    public Task UpdateAsync(Customer entity) => db.SaveAsync(entity);

    public Task DeleteAsync(Customer entity) => db.RemoveAsync(entity);

    /// <summary>
    /// Case-insensitive exact match; a null excludeId excludes no row.
    /// </summary>
    public Task<bool> ExistsByNameAsync(string name, int? excludeId = null) =>
        db.Customers.AnyAsync(x => x.Name.ToLower() == name.ToLower() && x.Id != excludeId);

    /// <summary>
    /// The services query runs only when the customer has no contracts; services are checked
    /// through their own CustomerId.
    /// </summary>
    public async Task<bool> HasContractsOrServicesAsync(int id) =>
        await db.Contracts.AnyAsync(x => x.CustomerId == id) || await db.Services.AnyAsync(x => x.CustomerId == id);

    public Task<int> CountAsync() => db.Customers.CountAsync();

    /// <summary>
    /// One query counts each customer's contracts and services; ids with no customer row are
    /// missing from the result.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, (int Contracts, int Services)>> GetLinkCountsAsync(IEnumerable<int> customerIds)
    {
        var ids = customerIds.ToList();
        var counts = await db.Customers.Where(x => ids.Contains(x.Id))
            .Select(x => new { x.Id, Contracts = x.Contracts.Count, Services = x.Services.Count })
            .ToListAsync();

        return counts.ToDictionary(x => x.Id, x => (x.Contracts, x.Services));
    }
}
