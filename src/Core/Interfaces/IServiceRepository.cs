/*
 * Data access for services: paging, reads, writes, and status and closure counts, optionally for
 * one technician.
 */
using Core.Entities;
using Core.Models;

namespace Core.Interfaces;

public interface IServiceRepository
{
    Task<PagedList<Service>> GetPagedAsync(ServiceQuery query);
    Task<Service?> GetByIdAsync(int id, bool tracking = false);
    Task AddAsync(Service entity);
    Task UpdateAsync(Service entity);
    Task DeleteAsync(Service entity);

    /// <summary>
    /// Jobs in per-status buckets. technicianId provided = scoped to that technician.
    /// </summary>
    Task<IReadOnlyList<StatusCount>> GetStatusCountsAsync(string? technicianId = null);

    /// <summary>
    /// The bounds are UTC instants; a null technicianId counts every technician.
    /// </summary>
    Task<int> CountClosedBetweenAsync(DateTime fromUtc, DateTime toUtc, string? technicianId = null);

    Task<int> CountForTechnicianAsync(string technicianId);
}
