/*
 * Reads and writes contracts, with the list filters, status buckets, dashboard summary and
 * per-product report built on top. Listing and single reads eager-load the customer, area, type,
 * period and product item through WithNames. ByStatus turns a status name and a day into date
 * conditions, shared by the list filter and the summary counts. Writes go through the AppDbContext
 * helpers, each saving at once. The product report loads slim contract and service rows and groups
 * them in memory by product item.
 */
using Core.Constants;
using Core.Entities;
using Core.Interfaces;
using Core.Models;
using Core.ValueObjects;
using Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Repositories;

public class ContractRepository(AppDbContext db) : IContractRepository
{
    /// <summary>Days before the end date that count as "expiring" (ContractStatusRules).</summary>
    private const int ExpiringDays = 30;

    public Task<PagedList<Contract>> GetPagedAsync(ContractQuery query, DateTime today)
    {
        var rows = WithNames(db.Contracts.AsNoTracking());
        // is > 0 skips null, zero and negative ids, so 0 means no filter; the same holds for the
        // id filters below.
        if (query.CustomerId is > 0) rows = rows.Where(x => x.CustomerId == query.CustomerId);
        if (query.ContractTypeId is > 0) rows = rows.Where(x => x.ContractTypeId == query.ContractTypeId);
        if (query.PeriodSpanId is > 0) rows = rows.Where(x => x.PeriodSpanId == query.PeriodSpanId);
        if (query.ProductServiceItemId is > 0) rows = rows.Where(x => x.ProductServiceItemId == query.ProductServiceItemId);
        if (query.AreaId is > 0) rows = rows.Where(x => x.AreaId == query.AreaId);
        // Bounds are inclusive and compare with the date part only, so a time of day on the filter
        // value is dropped.
        if (query.StartFrom is { } startFrom) rows = rows.Where(x => x.StartDate >= startFrom.Date);
        if (query.StartTo is { } startTo) rows = rows.Where(x => x.StartDate <= startTo.Date);
        if (query.EndFrom is { } endFrom) rows = rows.Where(x => x.EndDate >= endFrom.Date);
        if (query.EndTo is { } endTo) rows = rows.Where(x => x.EndDate <= endTo.Date);
        // true keeps contracts still owing money (above zero); false keeps zero or negative
        // balances.
        if (query.HasRemainingPayment is { } remaining)
            rows = remaining ? rows.Where(x => x.RemainingPayment > 0) : rows.Where(x => x.RemainingPayment <= 0);
        // The status name is trimmed and matched case-insensitively; an unknown name leaves the
        // rows unfiltered.
        if (!string.IsNullOrWhiteSpace(query.Status))
            rows = ByStatus(rows, query.Status, today.Date);
        // A case-insensitive contains match over contract no, customer name, serial, contact
        // person, contact number and description; null columns are compared as empty and cannot
        // match, since a search pattern always holds at least one character.
        if (query.SearchPattern() is { } pattern)
            rows = rows.Where(x => EF.Functions.ILike(x.ContractNo, pattern, @"\")
                || EF.Functions.ILike(x.Customer.Name, pattern, @"\")
                || EF.Functions.ILike(x.SerialNo ?? "", pattern, @"\")
                || EF.Functions.ILike(x.ContactPerson ?? "", pattern, @"\")
                || EF.Functions.ILike(x.ContactNumber ?? "", pattern, @"\")
                || EF.Functions.ILike(x.Description ?? "", pattern, @"\"));

        // Newest first by CreatedDate when SortField names no usable property.
        return rows.Sort(query, x => x.CreatedDate, fallbackDescending: true).ToPagedAsync(query);
    }

    /// <summary>
    /// tracking true returns a tracked entity for a later UpdateAsync; otherwise the read is
    /// no-tracking.
    /// </summary>
    public Task<Contract?> GetByIdAsync(int id, bool tracking = false)
    {
        var rows = WithNames(db.Contracts);
        return (tracking ? rows : rows.AsNoTracking()).FirstOrDefaultAsync(x => x.Id == id);
    }

    /// <summary>
    /// A customer's contracts, latest start date first.
    /// </summary>
    public async Task<IReadOnlyList<Contract>> GetByCustomerAsync(int customerId) =>
        await WithNames(db.Contracts.AsNoTracking()).Where(x => x.CustomerId == customerId)
            .OrderByDescending(x => x.StartDate).ToListAsync();

    public Task AddAsync(Contract entity) => db.InsertAsync(entity);

    public Task UpdateAsync(Contract entity) => db.SaveAsync(entity);

    public Task DeleteAsync(Contract entity) => db.RemoveAsync(entity);

    /// <summary>
    /// Case-insensitive compare; contracts without a serial never clash, and a null excludeId
    /// excludes no row.
    /// </summary>
    public Task<bool> SerialNoExistsAsync(string serialNo, int? excludeId = null) =>
        db.Contracts.AnyAsync(x => x.SerialNo != null && x.SerialNo.ToLower() == serialNo.ToLower() && x.Id != excludeId);

    public Task<bool> HasServicesAsync(int id) => db.Services.AnyAsync(x => x.ContractId == id);

    /// <summary>
    /// Contracts with no services are missing from the dictionary rather than mapped to zero.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, int>> GetServiceCountsAsync(IEnumerable<int> contractIds)
    {
        var ids = contractIds.ToList();
        return await db.Services.Where(x => x.ContractId != null && ids.Contains(x.ContractId.Value))
            .GroupBy(x => x.ContractId!.Value)
            .ToDictionaryAsync(x => x.Key, x => x.Count());
    }

    /// <summary>
    /// Four counts and a sum run as five queries over the same day; the payment sum covers every
    /// contract, whatever its bucket.
    /// </summary>
    public async Task<(int Active, int Expiring, int Expired, int Upcoming, decimal RemainingPayment)> GetSummaryAsync(DateTime today)
    {
        today = today.Date;
        var contracts = db.Contracts.AsNoTracking();
        return (await ByStatus(contracts, "Active", today).CountAsync(),
            await ByStatus(contracts, "Expiring", today).CountAsync(),
            await ByStatus(contracts, "Expired", today).CountAsync(),
            await ByStatus(contracts, "Upcoming", today).CountAsync(),
            await contracts.SumAsync(x => x.RemainingPayment));
    }

    /// <summary>
    /// from and to limit contracts by start date and services by creation time; both ends are
    /// inclusive days.
    /// </summary>
    public async Task<IReadOnlyList<ProductReportRow>> GetProductReportAsync(DateTime? from, DateTime? to, DateTime today)
    {
        today = today.Date;
        var contracts = db.Contracts.AsNoTracking();
        var services = db.Services.AsNoTracking();
        if (from is { } start)
        {
            contracts = contracts.Where(x => x.StartDate >= start.Date);
            var startUtc = BusinessTime.StartOfDayUtc(start);
            // The start of the from day as a UTC instant, from BusinessTime, since CreatedDate is
            // compared in UTC.
            services = services.Where(x => x.CreatedDate >= startUtc);
        }
        if (to is { } end)
        {
            contracts = contracts.Where(x => x.StartDate <= end.Date);
            // E.g. to = 10 May keeps services created before the start of 11 May, so the whole of
            // 10 May counts.
            var endUtc = BusinessTime.StartOfDayUtc(end.Date.AddDays(1));
            services = services.Where(x => x.CreatedDate < endUtc);
        }

        // Every matching row is loaded into memory before grouping.
        var contractRows = await contracts
            .Select(x => new { x.ProductServiceItemId, x.StartDate, x.EndDate, x.Quantity, x.Price, x.RemainingPayment })
            .ToListAsync();
        var serviceRows = await services
            .Select(x => new { x.ProductServiceItemId, x.StatusId, x.ServiceCharge })
            .ToListAsync();
        // Names for all product items, inactive ones included.
        var names = await db.Set<M_ProductServiceItem>().ToDictionaryAsync(x => x.Id, x => x.Name);

        // Ids come from both sides, null among them for rows with no product item, so an item with
        // only services still gets a row. Sorting on "is null" puts false first, so the null row
        // comes last and the rest go by name.
        return contractRows.Select(x => x.ProductServiceItemId)
            .Concat(serviceRows.Select(x => x.ProductServiceItemId))
            .Distinct()
            .Select(id =>
            {
                var own = contractRows.Where(x => x.ProductServiceItemId == id).ToList();
                var calls = serviceRows.Where(x => x.ProductServiceItemId == id).ToList();
                // Active and Expired here are plain date ranges without the 30-day split, so
                // active includes expiring contracts. OpenServices counts every status other than
                // Closed. A null id, or an id with no product row, is named "Unspecified".
                return new ProductReportRow
                {
                    ProductServiceItemId = id,
                    ProductName = id is { } key && names.TryGetValue(key, out var name) ? name : "Unspecified",
                    TotalContracts = own.Count,
                    ActiveContracts = own.Count(x => x.StartDate <= today && x.EndDate >= today),
                    ExpiredContracts = own.Count(x => x.EndDate < today),
                    TotalQuantity = own.Sum(x => x.Quantity),
                    ContractValue = own.Sum(x => x.Price),
                    RemainingPayment = own.Sum(x => x.RemainingPayment),
                    TotalServices = calls.Count,
                    OpenServices = calls.Count(x => x.StatusId != ServiceStatusIds.Closed),
                    ClosedServices = calls.Count(x => x.StatusId == ServiceStatusIds.Closed),
                    ServiceCharges = calls.Sum(x => x.ServiceCharge ?? 0)
                };
            })
            .OrderBy(x => x.ProductServiceItemId is null)
            .ThenBy(x => x.ProductName)
            .ToList();
    }

    /// <summary>
    /// Eager-loads the five navigations that supply the flattened names on ContractDto.
    /// </summary>
    private static IQueryable<Contract> WithNames(IQueryable<Contract> rows) => rows
        .Include(x => x.Customer)
        .Include(x => x.Area)
        .Include(x => x.ContractType)
        .Include(x => x.PeriodSpan)
        .Include(x => x.ProductServiceItem);

    /// <summary>ContractStatusRules' buckets: Upcoming, Active, Expiring (within 30 days), Expired.</summary>
    private static IQueryable<Contract> ByStatus(IQueryable<Contract> rows, string status, DateTime today)
    {
        // E.g. today 1 March gives 31 March: ending 31 March is expiring, 1 April active, 28
        // February expired.
        var expiringFrom = today.AddDays(ExpiringDays);
        // Active starts by today and ends after the window; Expiring starts by today and ends from
        // today to the window's end inclusive; Expired ended before today; Upcoming starts after
        // today. "expiring soon" is accepted too, and any other name returns the rows unfiltered.
        return status.Trim().ToLowerInvariant() switch
        {
            "active" => rows.Where(x => x.StartDate <= today && x.EndDate > expiringFrom),
            "expiring" or "expiring soon" => rows.Where(x => x.StartDate <= today && x.EndDate >= today && x.EndDate <= expiringFrom),
            "expired" => rows.Where(x => x.EndDate < today),
            "upcoming" => rows.Where(x => x.StartDate > today && x.EndDate >= today),
            _ => rows
        };
    }
}
