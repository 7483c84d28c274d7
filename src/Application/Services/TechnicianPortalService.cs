/*
 * Gives the signed-in technician access to the services assigned to them: dashboard counts, a
 * paged list, details, the timeline, and the actions accept, check in, update work, change status
 * and close. Each action loads the service through GetOwnAsync, which hides other technicians'
 * services. It then checks the service's state, changes the entity and adds a timeline entry after
 * the change, so the entry sees the new status. Actions that change the entity end with SaveAsync.
 * Status rules come from ServiceWorkflowRules.
 */
using Application.DTOs;
using Application.Exceptions;
using Core.Constants;
using Core.Entities;
using Core.Interfaces;
using Core.Models;
using Core.ValueObjects;

namespace Application.Services;

public class TechnicianPortalService : ITechnicianPortalService
{
    private readonly IServiceRepository _repository;
    private readonly IServiceStatusRepository _statusRepository;
    private readonly ICustomFieldValueService _customFields;
    private readonly ICurrentUserService _currentUser;
    private readonly ServiceDtoFactory _dtoFactory;
    private readonly IServiceTimelineService _timeline;

    public TechnicianPortalService(
        IServiceRepository repository,
        IServiceStatusRepository statusRepository,
        ICustomFieldValueService customFields,
        ICurrentUserService currentUser,
        ServiceDtoFactory dtoFactory,
        IServiceTimelineService timeline)
    {
        _repository = repository;
        _statusRepository = statusRepository;
        _customFields = customFields;
        _currentUser = currentUser;
        _dtoFactory = dtoFactory;
        _timeline = timeline;
    }

    /// <summary>
    /// This is read on every access and throws when the current user has no id, rather than
    /// returning null.
    /// </summary>
    private string TechnicianId =>
        _currentUser.UserId ?? throw new AuthException("User session not found.");

    public async Task<TechnicianDashboardDto> GetDashboardAsync()
    {
        string technicianId = TechnicianId;
        IReadOnlyList<StatusCount> counts = await _repository.GetStatusCountsAsync(technicianId);
        DateTime today = BusinessTime.Today;
        // The first day of the current business month, converted to its UTC start, bounds the
        // closed-this-month count.
        DateTime monthStartUtc = BusinessTime.StartOfDayUtc(new DateTime(today.Year, today.Month, 1));

        // Only TotalCount is used, so a page of one row is enough.
        PagedList<Service> todays = await _repository.GetPagedAsync(new ServiceQuery
        {
            TechnicianId = technicianId,
            StatusGroup = "open",
            PlannedFrom = today,
            PlannedTo = today,
            PageNumber = 1,
            PageSize = 1
        });

        return new TechnicianDashboardDto
        {
            Assigned = counts.Where(x => x.StatusId == ServiceStatusIds.Assigned).Sum(x => x.Count),
            InProgress = counts
                .Where(x => x.StatusId is not ServiceStatusIds.Assigned and not ServiceStatusIds.Closed and not ServiceStatusIds.New)
                .Sum(x => x.Count),
            PlannedToday = todays.TotalCount,
            ClosedThisMonth = await _repository.CountClosedBetweenAsync(monthStartUtc, DateTime.UtcNow.AddMinutes(1), technicianId),
            ServicesByStatus = counts
        };
    }

    public async Task<PagedResultDto<ServiceDto>> GetMyServicesAsync(ServiceQuery query)
    {
        query.Normalize(25);
        // Overwrites any technician or unassigned filter sent by the client, which limits the list
        // to the caller's own services.
        query.TechnicianId = TechnicianId;
        query.Unassigned = null;

        PagedList<Service> result = await _repository.GetPagedAsync(query);

        return new PagedResultDto<ServiceDto>
        {
            Items = await _dtoFactory.CreateAsync(result.Items),
            TotalCount = result.TotalCount,
            PageNumber = query.PageNumber,
            PageSize = query.PageSize
        };
    }

    /// <summary>
    /// The service is only read, so it is loaded without tracking.
    /// </summary>
    public async Task<ServiceDto> GetMyServiceAsync(int id) =>
        await _dtoFactory.CreateAsync(await GetOwnAsync(id, tracking: false));

    public async Task AcceptAsync(int id)
    {
        Service entity = await GetOwnAsync(id);
        // Only Assigned can move to Open. The timeline entry is recorded from Assigned after the
        // new status is set.
        if (entity.StatusId != ServiceStatusIds.Assigned)
        {
            throw new ValidationException("Only an Assigned service can be accepted.");
        }

        entity.StatusId = ServiceStatusIds.Open;
        entity.AcceptedDateTime = DateTime.UtcNow;

        await _timeline.RecordAsync(entity, "Accepted", ServiceStatusIds.Assigned, "Service accepted");
        await SaveAsync(entity);
    }

    public async Task CheckInAsync(int id)
    {
        Service entity = await GetOwnAsync(id);
        EnsureWorkable(entity);

        // Check-in is allowed once. Its time is later required by CloseAsync and checked by
        // EnsureTimesValid.
        if (entity.CheckInDateTime is not null)
        {
            throw new ValidationException("You have already checked in for this service.");
        }

        entity.CheckInDateTime = DateTime.UtcNow;
        await _timeline.RecordAsync(entity, "CheckedIn", null, "Checked in at site");
        await SaveAsync(entity);
    }

    public async Task UpdateAsync(int id, TechnicianServiceUpdateDto dto)
    {
        Service entity = await GetOwnAsync(id);
        EnsureWorkable(entity);

        // Overwrites the three text fields from dto, so a field left empty in dto clears the
        // stored value.
        await ApplyWorkAsync(entity, dto);
        await SaveAsync(entity);
    }

    public async Task ChangeStatusAsync(int id, int statusId, string? description)
    {
        Service entity = await GetOwnAsync(id);
        EnsureWorkable(entity);

        // Closed is refused here and sent to CloseAsync, which requires a check-in and a final
        // resolution.
        if (statusId == entity.StatusId)
        {
            throw new ValidationException("The service is already in this status.");
        }

        if (statusId == ServiceStatusIds.Closed)
        {
            throw new ValidationException("Use Close Service to close a service.");
        }

        M_ServiceStatus status = await _statusRepository.GetByIdAsync(statusId)
                                 ?? throw new ValidationException("Selected status was not found.");

        // The status must be shown to technicians and must not be set by the system.
        // ApplyManualStatus then rejects inactive statuses.
        if (!status.ShowTechnician || ServiceStatusIds.WorkflowOnly.Contains(status.Id))
        {
            throw new ValidationException($"Status '{status.Name}' is not available to technicians.");
        }

        // Captured before ApplyManualStatus overwrites it. Passing the unchanged technician id
        // means RecordChangesAsync records only the status entry. Because the status differs and
        // is not WorkflowOnly, a blank description throws there, before SaveAsync.
        int oldStatusId = entity.StatusId;
        ServiceWorkflowRules.ApplyManualStatus(entity, status, DateTime.UtcNow);
        await _timeline.RecordChangesAsync(entity, oldStatusId, entity.TechnicianId, description);
        await SaveAsync(entity);
    }

    public async Task<IReadOnlyList<ServiceTimelineDto>> GetTimelineAsync(int id)
    {
        // Used only as an ownership check; the loaded entity is discarded.
        await GetOwnAsync(id, tracking: false);
        return await _timeline.GetAsync(id);
    }

    public async Task CloseAsync(int id, TechnicianServiceUpdateDto? dto)
    {
        Service entity = await GetOwnAsync(id);
        EnsureWorkable(entity);

        // Work from dto is applied first, so the final resolution can be supplied in the same call
        // that closes the service.
        if (dto is not null) await ApplyWorkAsync(entity, dto);

        if (entity.CheckInDateTime is null)
        {
            throw new ValidationException("Please check in at the site before closing the service.");
        }

        // Checked after dto is applied, against the trimmed stored value.
        if (string.IsNullOrWhiteSpace(entity.FinalResolution))
        {
            throw new ValidationException("Final Resolution is required to close the service.");
        }

        int oldStatusId = entity.StatusId;
        entity.StatusId = ServiceStatusIds.Closed;
        // Unlike ApplyManualStatus, this always sets the close time to now, and EnsureTimesValid
        // then checks it against the check-in time.
        entity.CloseDateTime = DateTime.UtcNow;
        ServiceWorkflowRules.EnsureTimesValid(entity);

        await _timeline.RecordAsync(entity, "Closed", oldStatusId, entity.FinalResolution);
        await SaveAsync(entity);
    }

    private async Task ApplyWorkAsync(Service entity, TechnicianServiceUpdateDto dto)
    {
        entity.TeamSpecifiedIssue = TextValue.Clean(dto.TeamSpecifiedIssue);
        entity.FinalResolution = TextValue.Clean(dto.FinalResolution);
        entity.RepairReplacementUtilized = TextValue.Clean(dto.RepairReplacementUtilized);

        if (dto.CustomFields is not null)
        {
            // Custom fields are replaced only when dto supplies them. The current values are
            // passed to CleanAsync alongside the new ones.
            entity.CustomFields = await _customFields.CleanAsync("Service", dto.CustomFields, entity.CustomFields);
        }
    }

    /// <summary>
    /// Closed services and services not yet accepted cannot have work recorded against them.
    /// </summary>
    private static void EnsureWorkable(Service entity)
    {
        if (ServiceWorkflowRules.IsClosed(entity))
        {
            throw new ValidationException("This service is already closed.");
        }

        // IsAccepted is also true for Closed, so the closed check must run first to give the right
        // message.
        if (!ServiceWorkflowRules.IsAccepted(entity))
        {
            throw new ValidationException("Please accept the service first.");
        }
    }

    /// <summary>
    /// A missing service and one owned by another technician both throw NotFoundException, so
    /// callers cannot tell the two apart. Tracking defaults to true because most callers change and
    /// save the entity.
    /// </summary>
    private async Task<Service> GetOwnAsync(int id, bool tracking = true)
    {
        Service? entity = await _repository.GetByIdAsync(id, tracking);
        if (entity is null || !string.Equals(entity.TechnicianId, TechnicianId))
        {
            throw new NotFoundException("Service not found.");
        }

        return entity;
    }

    private async Task SaveAsync(Service entity)
    {
        // Stamps who modified the service and when, before the repository update.
        entity.ModifiedBy = await _currentUser.GetUserNameAsync();
        entity.ModifiedDate = DateTime.UtcNow;
        await _repository.UpdateAsync(entity);
    }
}
