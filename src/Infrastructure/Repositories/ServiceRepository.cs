/*
 * Builds the service list query from optional filters, a status group, planned and created date
 * ranges and a free-text search, then sorts and pages it. Single services are loaded with the same
 * related names for detail views. The repository also counts services by status and counts closed
 * services in a time range, optionally for one technician only.
 */
using Core.Constants;
using Core.Entities;
using Core.Interfaces;
using Core.Models;
using Core.ValueObjects;
using Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Repositories;

public class ServiceRepository(AppDbContext db) : IServiceRepository
{
    public Task<PagedList<Service>> GetPagedAsync(ServiceQuery query)
    {
        var rows = WithNames(db.Services.AsNoTracking());
        // The pattern `is > 0` skips both null and non-positive ids, so 0 means "any".
        if (query.CustomerId is > 0) rows = rows.Where(x => x.CustomerId == query.CustomerId);
        if (query.ContractId is > 0) rows = rows.Where(x => x.ContractId == query.ContractId);
        if (query.StatusId is > 0) rows = rows.Where(x => x.StatusId == query.StatusId);
        if (query.ServiceTypeId is > 0) rows = rows.Where(x => x.ServiceTypeId == query.ServiceTypeId);
        if (query.IssueTypeId is > 0) rows = rows.Where(x => x.IssueTypeId == query.IssueTypeId);
        if (query.ProductServiceItemId is > 0) rows = rows.Where(x => x.ProductServiceItemId == query.ProductServiceItemId);
        if (query.AreaId is > 0) rows = rows.Where(x => x.AreaId == query.AreaId);
        if (!string.IsNullOrWhiteSpace(query.TechnicianId)) rows = rows.Where(x => x.TechnicianId == query.TechnicianId);
        // true keeps services with no technician, false keeps only assigned ones, and null adds no
        // filter. Combined with a TechnicianId, true leaves no rows.
        if (query.Unassigned is { } unassigned) rows = rows.Where(x => (x.TechnicianId == null) == unassigned);

        // Trimming and lower-casing let " Open " match. Any other value, null included, leaves the
        // status unfiltered.
        switch (query.StatusGroup?.Trim().ToLowerInvariant())
        {
            case "open": rows = rows.Where(x => x.StatusId != ServiceStatusIds.Closed); break;
            case "closed": rows = rows.Where(x => x.StatusId == ServiceStatusIds.Closed); break;
        }

        // Bounds are business calendar dates: PlannedDate is one; CreatedDate is a UTC stamp.
        if (query.PlannedFrom is { } plannedFrom) rows = rows.Where(x => x.PlannedDate >= plannedFrom.Date);
        if (query.PlannedTo is { } plannedTo) rows = rows.Where(x => x.PlannedDate <= plannedTo.Date);
        if (query.CreatedFrom is { } createdFrom)
        {
            // CreatedDate is a UTC stamp, so the business day's start is converted to UTC before
            // the comparison.
            var fromUtc = BusinessTime.StartOfDayUtc(createdFrom);
            rows = rows.Where(x => x.CreatedDate >= fromUtc);
        }
        if (query.CreatedTo is { } createdTo)
        {
            // The upper bound is exclusive at the start of the next business day. A CreatedTo of
            // day 10 keeps rows created before day 11 begins in business time, which includes all
            // of day 10.
            var toUtc = BusinessTime.StartOfDayUtc(createdTo.Date.AddDays(1));
            rows = rows.Where(x => x.CreatedDate < toUtc);
        }

        // Nullable columns are coalesced to "" before ILike. The customer name is reached through
        // the navigation, which joins the customer table.
        if (query.SearchPattern() is { } pattern)
            rows = rows.Where(x => EF.Functions.ILike(x.ServiceNo, pattern, @"\")
                || EF.Functions.ILike(x.Customer.Name, pattern, @"\")
                || EF.Functions.ILike(x.ContactPerson ?? "", pattern, @"\")
                || EF.Functions.ILike(x.ContactNumber ?? "", pattern, @"\")
                || EF.Functions.ILike(x.ReportedIssue ?? "", pattern, @"\"));

        // Without a sort column chosen, the newest services come first.
        return rows.Sort(query, x => x.CreatedDate, fallbackDescending: true).ToPagedAsync(query);
    }

    public Task<Service?> GetByIdAsync(int id, bool tracking = false)
    {
        var rows = WithNames(db.Services);
        // Callers that will change and save the entity ask for tracking; plain reads do not.
        return (tracking ? rows : rows.AsNoTracking()).FirstOrDefaultAsync(x => x.Id == id);
    }

    public Task AddAsync(Service entity) => db.InsertAsync(entity);

    public Task UpdateAsync(Service entity) => db.SaveAsync(entity);

    public Task DeleteAsync(Service entity) => db.RemoveAsync(entity);

    /// <summary>
    /// Results are ordered by status id. Statuses that have no services get no entry.
    /// </summary>
    public async Task<IReadOnlyList<StatusCount>> GetStatusCountsAsync(string? technicianId = null) =>
        await ForTechnician(technicianId)
            .GroupBy(x => x.StatusId)
            .Select(x => new StatusCount { StatusId = x.Key, Count = x.Count() })
            .OrderBy(x => x.StatusId)
            .ToListAsync();

    /// <summary>
    /// The range is half-open: a close at exactly toUtc falls into the next range.
    /// </summary>
    public Task<int> CountClosedBetweenAsync(DateTime fromUtc, DateTime toUtc, string? technicianId = null) =>
        ForTechnician(technicianId).CountAsync(x => x.StatusId == ServiceStatusIds.Closed
            && x.CloseDateTime >= fromUtc && x.CloseDateTime < toUtc);

    public Task<int> CountForTechnicianAsync(string technicianId) =>
        db.Services.CountAsync(x => x.TechnicianId == technicianId);

    /// <summary>
    /// Only null means all services. An empty string filters on an empty technician id.
    /// </summary>
    private IQueryable<Service> ForTechnician(string? technicianId) =>
        technicianId is null ? db.Services : db.Services.Where(x => x.TechnicianId == technicianId);

    private static IQueryable<Service> WithNames(IQueryable<Service> rows) => rows
        .Include(x => x.Customer)
        .Include(x => x.Contract)
        .Include(x => x.ProductServiceItem)
        .Include(x => x.ServiceType)
        .Include(x => x.IssueType)
        .Include(x => x.Area)
        .Include(x => x.Status);
}
