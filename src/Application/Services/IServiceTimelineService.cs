using Application.DTOs;
using Core.Entities;

namespace Application.Services;

public interface IServiceTimelineService
{
    Task<IReadOnlyList<ServiceTimelineDto>> GetAsync(int serviceId);

    /// <summary>Low-level: appends one event for a service the caller has already loaded.</summary>
    Task RecordAsync(Service service, string eventType, int? fromStatusId, string? description);

    /// <summary>Appends timeline rows for the changes between the caller's pre-edit snapshot and the entity's current state.</summary>
    Task RecordChangesAsync(Service service, int oldStatusId, string? oldTechnicianId, string? statusDescription);
}
