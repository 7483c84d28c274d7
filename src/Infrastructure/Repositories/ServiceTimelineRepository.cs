using Core.Entities;
using Core.Interfaces;
using Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Repositories;

/// <summary>Add only adds: the service's own save stores the entry with it.</summary>
public class ServiceTimelineRepository(AppDbContext db) : IServiceTimelineRepository
{
    public void Add(ServiceTimeline entry) => db.ServiceTimelines.Add(entry);

    public async Task<IReadOnlyList<ServiceTimeline>> GetByServiceAsync(int serviceId) =>
        await db.ServiceTimelines.AsNoTracking().Where(x => x.ServiceId == serviceId)
            .OrderBy(x => x.CreatedDate).ThenBy(x => x.Id).ToListAsync();
}
