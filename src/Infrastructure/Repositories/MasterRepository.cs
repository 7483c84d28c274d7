/*
 * Generic EF Core repository for master lists that carry a Name, an Id and an IsActive flag. It
 * offers paged listing with an optional active filter and a case-insensitive search, lookup by id
 * or by name, and writes passed on to the context helpers. Before a delete, IsInUseAsync chooses
 * from the entity's class name which of the customer, contract and service tables to probe for a
 * reference to the id.
 */
using System.Linq.Expressions;
using Core.Entities;
using Core.Interfaces;
using Core.Models;
using Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Repositories;

public class MasterRepository<T>(AppDbContext db) : IMasterRepository<T> where T : MasterEntity
{
    /// <summary>
    /// Reads skip change tracking. The Name sort is used when the query names no sort column of its
    /// own.
    /// </summary>
    public Task<PagedList<T>> GetAllAsync(PagedQuery query, bool activeOnly)
    {
        var rows = db.Set<T>().AsNoTracking();
        if (activeOnly)
            rows = rows.Where(x => x.IsActive);
        // A null pattern means no search filter. In ILike the backslash is the escape character,
        // so the pattern can match literal % and _.
        if (query.SearchPattern() is { } pattern)
            rows = rows.Where(x => EF.Functions.ILike(x.Name, pattern, @"\"));

        return rows.Sort(query, x => x.Name).ToPagedAsync(query);
    }

    public Task<T?> GetByIdAsync(int id) => db.Set<T>().FirstOrDefaultAsync(x => x.Id == id);

    /// <summary>
    /// Both sides are lower-cased, so "Area" and "AREA" find the same row.
    /// </summary>
    public Task<T?> GetByNameAsync(string name) =>
        db.Set<T>().FirstOrDefaultAsync(x => x.Name.ToLower() == name.ToLower());

    public Task AddAsync(T entity) => db.InsertAsync(entity);

    public Task UpdateAsync(T entity) => db.SaveAsync(entity);

    public Task DeleteAsync(T entity) => db.RemoveAsync(entity);

    /// <summary>
    /// The switch goes by the class name only. Any type not listed returns false and is never
    /// reported as in use. For example, M_Area is checked in all three tables, while M_ContractType
    /// is checked in contracts alone.
    /// </summary>
    public Task<bool> IsInUseAsync(int id) => typeof(T).Name switch
    {
        nameof(M_Area) => AnyAsync(x => x.AreaId == id, x => x.AreaId == id, x => x.AreaId == id),
        nameof(M_ServiceType) => AnyAsync(null, null, x => x.ServiceTypeId == id),
        nameof(M_IssueType) => AnyAsync(null, null, x => x.IssueTypeId == id),
        nameof(M_ProductServiceItem) => AnyAsync(null, x => x.ProductServiceItemId == id, x => x.ProductServiceItemId == id),
        nameof(M_ContractType) => AnyAsync(null, x => x.ContractTypeId == id, null),
        nameof(M_PeriodSpan) => AnyAsync(null, x => x.PeriodSpanId == id, null),
        _ => Task.FromResult(false)
    };

    /// <summary>
    /// When excludeId is null, x.Id != excludeId is true for every row, so no row is excluded. An
    /// update passes its own id so that its current name does not count as a duplicate.
    /// </summary>
    public Task<bool> ExistsByNameAsync(string name, int? excludeId = null) =>
        db.Set<T>().AnyAsync(x => x.Name.ToLower() == name.ToLower() && x.Id != excludeId);

    /// <summary>
    /// A null expression skips that table. The tables are queried one after another on the same
    /// context, and the checks stop at the first match.
    /// </summary>
    private async Task<bool> AnyAsync(Expression<Func<Customer, bool>>? customers,
        Expression<Func<Contract, bool>>? contracts, Expression<Func<Service, bool>>? services) =>
        (customers != null && await db.Customers.AnyAsync(customers))
        || (contracts != null && await db.Contracts.AnyAsync(contracts))
        || (services != null && await db.Services.AnyAsync(services));
}
