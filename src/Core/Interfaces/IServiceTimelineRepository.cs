using Core.Entities;

namespace Core.Interfaces;

/// <summary>
/// Persistence for ServiceTimeline - both the status-change trail and the comment/field-update
/// activity log.
/// </summary>
public interface IServiceTimelineRepository
{
    /// <summary>
    /// Returns no Task, unlike the reads and the other repositories' AddAsync.
    /// </summary>
    void Add(ServiceTimeline entry);

    Task<IReadOnlyList<ServiceTimeline>> GetByServiceAsync(int serviceId);
}
