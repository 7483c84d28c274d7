/*
 * Writes and reads the history of events for each service. RecordAsync adds one entry stamped with
 * the current user. It takes the target status from the service's current StatusId and resolves
 * status ids to names through a lookup loaded once per instance. RecordChangesAsync compares a
 * service with its earlier status and technician and decides which entries to add. Callers must
 * change the service before calling either method, because the target status is read from it. The
 * entries are only handed to the repository's Add here.
 */
using Application.DTOs;
using Application.Exceptions;
using Core.Constants;
using Core.Entities;
using Core.Interfaces;

namespace Application.Services;

public class ServiceTimelineService : IServiceTimelineService
{
    private readonly IServiceTimelineRepository _repository;
    private readonly IServiceStatusRepository _statusRepository;
    private readonly IUserDirectory _userDirectory;
    private readonly ICurrentUserService _currentUser;
    /// <summary>
    /// Maps status ids to names. GetStatusNamesAsync fills it on first use and keeps it for the
    /// life of this instance, so this instance does not see statuses renamed after that.
    /// </summary>
    private Dictionary<int, string>? _statusNames;

    public ServiceTimelineService(
        IServiceTimelineRepository repository,
        IServiceStatusRepository statusRepository,
        IUserDirectory userDirectory,
        ICurrentUserService currentUser)
    {
        _repository = repository;
        _statusRepository = statusRepository;
        _userDirectory = userDirectory;
        _currentUser = currentUser;
    }

    /// <summary>
    /// Maps stored entries to DTOs in the order the repository returns them. The status names are
    /// the ones copied in when each entry was recorded.
    /// </summary>
    public async Task<IReadOnlyList<ServiceTimelineDto>> GetAsync(int serviceId)
    {
        IReadOnlyList<ServiceTimeline> entries = await _repository.GetByServiceAsync(serviceId);

        return entries.Select(x => new ServiceTimelineDto
        {
            Id = x.Id,
            EventType = x.EventType,
            FromStatusName = x.FromStatusName,
            ToStatusName = x.ToStatusName,
            Description = x.Description,
            CreatedBy = x.CreatedBy,
            CreatedDate = x.CreatedDate
        }).ToList();
    }

    /// <summary>
    /// fromStatusId is the status before the event, or null when the event is not a status move. An
    /// id missing from the lookup gives a null name rather than an error.
    /// </summary>
    public async Task RecordAsync(Service service, string eventType, int? fromStatusId, string? description)
    {
        Dictionary<int, string> statusNames = await GetStatusNamesAsync();

        _repository.Add(new ServiceTimeline
        {
            Service = service,
            ServiceId = service.Id,
            EventType = eventType,
            FromStatusId = fromStatusId,
            FromStatusName = fromStatusId is null
                ? null
                : statusNames.GetValueOrDefault(fromStatusId.Value),
            ToStatusId = service.StatusId,
            ToStatusName = statusNames.GetValueOrDefault(service.StatusId),
            Description = TextValue.Clean(description),
            CreatedById = _currentUser.UserId,
            CreatedBy = await _currentUser.GetUserNameAsync(),
            CreatedDate = DateTime.UtcNow
        });
    }

    public async Task RecordChangesAsync(Service service, int oldStatusId, string? oldTechnicianId, string? statusDescription)
    {
        bool statusChanged = service.StatusId != oldStatusId;
        // A change counts as manual only when the new status is not a WorkflowOnly one. A move
        // into a WorkflowOnly status that happens alongside an assignment is not manual.
        bool manualStatusChange =
            statusChanged && !ServiceStatusIds.WorkflowOnly.Contains(service.StatusId);

        // This is checked before any entry is added, so a missing description leaves no partial
        // history.
        if (manualStatusChange && string.IsNullOrWhiteSpace(statusDescription))
        {
            throw new ValidationException(
                "Please enter a description for the status change.");
        }

        // string.Equals compares ordinally and treats two nulls as equal, so an unchanged
        // technician, or one still unset, records nothing.
        if (!string.Equals(service.TechnicianId, oldTechnicianId))
        {
            if (service.TechnicianId is null)
            {
                // When the status moved only as a workflow side effect, the old status goes on the
                // assignment entry. A manual move gets its own entry below, so null is passed here
                // to avoid recording it twice.
                await RecordAsync(service, "Unassigned", statusChanged && !manualStatusChange ? oldStatusId : null, "Technician removed");
            }
            else
            {
                IReadOnlyDictionary<string, string?> users = await _userDirectory.GetNamesAsync([service.TechnicianId]);
                // Falls back to a generic word when the directory has no name for the id.
                string name = users.GetValueOrDefault(service.TechnicianId) ?? "technician";
                await RecordAsync(service, "Assigned", statusChanged && !manualStatusChange ? oldStatusId : null, $"Assigned to {name}");
            }
        }

        if (manualStatusChange)
        {
            string eventType = service.StatusId == ServiceStatusIds.Closed ? "Closed" : "StatusChanged";
            await RecordAsync(service, eventType, oldStatusId, statusDescription);
        }
    }

    private async Task<Dictionary<int, string>> GetStatusNamesAsync()
    {
        // ??= makes only the first call reach the repository. Every status it returns goes into
        // the lookup.
        _statusNames ??= (await _statusRepository.GetAllAsync(false)).ToDictionary(x => x.Id, x => x.Name);
        return _statusNames;
    }
}
