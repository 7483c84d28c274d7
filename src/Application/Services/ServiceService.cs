/*
 * Handles the lifecycle of service records: paged and single reads as DTOs, create, update,
 * technician reassignment, manual status changes, timeline reads and delete. Each write path loads
 * or builds the entity and validates the form data through ApplyDetailsAsync. It then applies
 * technician and status changes through ServiceWorkflowRules, records timeline entries and saves.
 * Timeline recording compares the entity with status and technician values captured earlier, so
 * those snapshots must be taken before any Apply step changes the entity. Audit fields come from
 * the current user service and a UTC timestamp.
 */
using Application.DTOs;
using Application.Exceptions;
using Core.Constants;
using Core.Entities;
using Core.Interfaces;
using Core.Models;

namespace Application.Services;

/// <summary>
/// Dependencies arrive through the primary constructor and are copied into readonly fields. The
/// class keeps no other state, so each call works only from what the repositories return.
/// </summary>
public class ServiceService(
    IServiceRepository repository,
    ICustomerRepository customerRepository,
    IContractRepository contractRepository,
    IServiceStatusRepository statusRepository,
    IMasterRepository<M_ServiceType> serviceTypeRepository,
    IMasterRepository<M_IssueType> issueTypeRepository,
    IUserDirectory userDirectory,
    IDocumentNumberGenerator numberGenerator,
    ICustomFieldValueService customFields,
    ICurrentUserService currentUser,
    ServiceDtoFactory dtoFactory,
    IServiceTimelineService timeline) : IServiceService
{
    private readonly IServiceRepository _repository = repository;
    private readonly ICustomerRepository _customerRepository = customerRepository;
    private readonly IContractRepository _contractRepository = contractRepository;
    private readonly IServiceStatusRepository _statusRepository = statusRepository;
    private readonly IMasterRepository<M_ServiceType> _serviceTypeRepository = serviceTypeRepository;
    private readonly IMasterRepository<M_IssueType> _issueTypeRepository = issueTypeRepository;
    private readonly IUserDirectory _userDirectory = userDirectory;
    private readonly IDocumentNumberGenerator _numberGenerator = numberGenerator;
    private readonly ICustomFieldValueService _customFields = customFields;
    private readonly ICurrentUserService _currentUser = currentUser;
    private readonly ServiceDtoFactory _dtoFactory = dtoFactory;
    private readonly IServiceTimelineService _timeline = timeline;

    public async Task<PagedResultDto<ServiceDto>> GetPagedAsync(ServiceQuery query)
    {
        // Normalize runs before the query is used, so the page number and size echoed back are the
        // normalized values and not necessarily what the caller sent.
        query.Normalize(25);
        var result = await _repository.GetPagedAsync(query);

        return new PagedResultDto<ServiceDto>
        {
            Items = await _dtoFactory.CreateAsync(result.Items),
            TotalCount = result.TotalCount,
            PageNumber = query.PageNumber,
            PageSize = query.PageSize
        };
    }

    public async Task<ServiceDto> GetByIdAsync(int id)
    {
        // The false argument is the tracking flag the write paths pass as true, so this read does
        // not request tracking.
        var entity = await _repository.GetByIdAsync(id, false) ?? throw new NotFoundException("Service not found.");
        return await _dtoFactory.CreateAsync(entity);
    }

    public async Task<ServiceDto> CreateAsync(ServiceDto dto)
    {
        var now = DateTime.UtcNow;
        // The entity starts as New so the technician step sees a defined status; the real initial
        // status is chosen right after.
        var entity = new Service { StatusId = ServiceStatusIds.New };

        await ApplyDetailsAsync(dto, entity);
        // The technician must be applied first because InitialStatus reads entity.TechnicianId and
        // overwrites whatever status is set at this point.
        await ApplyTechnicianAsync(entity, dto.TechnicianId, now);

        entity.StatusId = ServiceWorkflowRules.InitialStatus(entity.TechnicianId);

        await _timeline.RecordAsync(entity, "Created", null, "Service created");

        if (entity.TechnicianId is not null)
        {
            // The old-status argument is the current status and the old-technician argument is
            // null, so the only difference this entry can describe is the new assignment.
            await _timeline.RecordChangesAsync(entity, entity.StatusId, null, null);
        }

        // This snapshot lets the next timeline call report only a manually chosen status; passing
        // the current technician as the old one keeps the assignment from being reported twice.
        var statusBeforeManual = entity.StatusId;
        await ApplyStatusIfChosenAsync(entity, dto.StatusId, now);
        await _timeline.RecordChangesAsync(entity, statusBeforeManual, entity.TechnicianId, dto.StatusDescription);

        // Times are applied after the status steps because the close-time rule depends on whether
        // the final status is closed.
        ApplyTimes(dto, entity);

        // null is passed as the existing values because a new record has none.
        entity.CustomFields = await _customFields.CleanAsync("Service", dto.CustomFields, null);
        // The number is drawn only after every validation above, including the time checks, has
        // passed.
        entity.ServiceNo = await _numberGenerator.NextServiceNoAsync();
        entity.CreatedBy = await _currentUser.GetUserNameAsync();
        entity.CreatedDate = now;

        await _repository.AddAsync(entity);
        // The service is re-read so the returned DTO is built the same way as on reads; this needs
        // AddAsync to have filled entity.Id.
        return await GetByIdAsync(entity.Id);
    }

    public async Task UpdateAsync(int id, ServiceDto dto)
    {
        var now = DateTime.UtcNow;
        var entity = await _repository.GetByIdAsync(id, tracking: true) ?? throw new NotFoundException("Service not found.");
        // Snapshots are taken before any Apply step so the timeline can compare the old values
        // against the changed entity.
        var oldStatusId = entity.StatusId;
        var oldTechnicianId = entity.TechnicianId;

        await ApplyDetailsAsync(dto, entity);
        await ApplyTechnicianAsync(entity, dto.TechnicianId, now);
        // Unlike CreateAsync, no initial status is recomputed here; only technician rules and an
        // explicitly chosen status change it.
        await ApplyStatusIfChosenAsync(entity, dto.StatusId, now);

        await _timeline.RecordChangesAsync(entity, oldStatusId, oldTechnicianId, dto.StatusDescription);
        ApplyTimes(dto, entity);

        // The stored custom fields are passed in so the cleaner can see the current values.
        entity.CustomFields = await _customFields.CleanAsync("Service", dto.CustomFields, entity.CustomFields);
        entity.ModifiedBy = await _currentUser.GetUserNameAsync();
        entity.ModifiedDate = now;
        await _repository.UpdateAsync(entity);
    }

    public async Task AssignTechnicianAsync(int id, string? technicianId)
    {
        var entity = await _repository.GetByIdAsync(id, tracking: true) ?? throw new NotFoundException("Service not found.");

        // The closed check runs before any change, so a rejected call leaves the entity and the
        // timeline untouched.
        if (ServiceWorkflowRules.IsClosed(entity))
        {
            throw new ValidationException("A closed service cannot be re-assigned.");
        }

        var oldStatusId = entity.StatusId;
        var oldTechnicianId = entity.TechnicianId;

        await ApplyTechnicianAsync(entity, technicianId, DateTime.UtcNow);
        await _timeline.RecordChangesAsync(entity, oldStatusId, oldTechnicianId, null);

        entity.ModifiedBy = await _currentUser.GetUserNameAsync();
        entity.ModifiedDate = DateTime.UtcNow;
        await _repository.UpdateAsync(entity);
    }

    public async Task ChangeStatusAsync(int id, int statusId, string? description)
    {
        var entity = await _repository.GetByIdAsync(id, tracking: true) ?? throw new NotFoundException("Service not found.");

        // ApplyStatusIfChosenAsync silently ignores the same status or a workflow-only one, so
        // this method rejects both itself to tell the caller. A zero or negative id passes these
        // checks and is then ignored.
        if (statusId == entity.StatusId)
        {
            throw new ValidationException("The service is already in this status.");
        }

        if (ServiceStatusIds.WorkflowOnly.Contains(statusId))
        {
            throw new ValidationException("New, Assigned and Open are set by the system and cannot be selected.");
        }

        var oldStatusId = entity.StatusId;
        await ApplyStatusIfChosenAsync(entity, statusId, DateTime.UtcNow);
        await _timeline.RecordChangesAsync(entity, oldStatusId, entity.TechnicianId, description);
        // ApplyTimes does not run on this path, so time rules are checked here against the new
        // status.
        ServiceWorkflowRules.EnsureTimesValid(entity);

        entity.ModifiedBy = await _currentUser.GetUserNameAsync();
        entity.ModifiedDate = DateTime.UtcNow;
        await _repository.UpdateAsync(entity);
    }

    public async Task<IReadOnlyList<ServiceTimelineDto>> GetTimelineAsync(int id)
    {
        // Existence is checked first so an unknown id raises NotFound instead of returning an
        // empty timeline.
        if (await _repository.GetByIdAsync(id, false) is null)
        {
            throw new NotFoundException("Service not found.");
        }

        return await _timeline.GetAsync(id);
    }

    public async Task DeleteAsync(int id)
    {
        var entity = await _repository.GetByIdAsync(id, tracking: true) ?? throw new NotFoundException("Service not found.");

        await _repository.DeleteAsync(entity);
    }

    /// <summary>
    /// Every reference is validated before any field is written, so a failed check leaves the
    /// entity unchanged.
    /// </summary>
    private async Task ApplyDetailsAsync(ServiceDto dto, Service entity)
    {
        if (dto.CustomerId <= 0 || await _customerRepository.GetByIdAsync(dto.CustomerId) is null)
        {
            throw new ValidationException("Please select a valid customer.");
        }

        Contract? contract = null;
        // A missing, zero or negative contract id means no contract. A positive one must exist and
        // belong to the same customer.
        if (dto.ContractId is > 0)
        {
            contract = await _contractRepository.GetByIdAsync(dto.ContractId.Value, false)
                ?? throw new ValidationException("Selected contract was not found.");

            if (contract.CustomerId != dto.CustomerId)
            {
                throw new ValidationException("Selected contract belongs to another customer.");
            }
        }

        if (dto.ServiceTypeId <= 0 || await _serviceTypeRepository.GetByIdAsync(dto.ServiceTypeId) is null)
        {
            throw new ValidationException("Service Type is required.");
        }

        if (dto.IssueTypeId <= 0 || await _issueTypeRepository.GetByIdAsync(dto.IssueTypeId) is null)
        {
            throw new ValidationException("Issue Type is required.");
        }

        entity.CustomerId = dto.CustomerId;
        entity.ContractId = contract?.Id;
        entity.ContactPerson = TextValue.Clean(dto.ContactPerson);
        entity.ContactNumber = TextValue.Clean(dto.ContactNumber);
        entity.AltContactNumber = TextValue.Clean(dto.AltContactNumber);
        // The product item falls back to the contract's. For example, a dto value of 0 with a
        // contract item of 7 gives 7; with no contract it becomes null.
        entity.ProductServiceItemId = dto.ProductServiceItemId is > 0 ? dto.ProductServiceItemId : contract?.ProductServiceItemId;

        entity.ServiceTypeId = dto.ServiceTypeId;
        entity.IssueTypeId = dto.IssueTypeId;
        entity.ReportedIssue = TextValue.Clean(dto.ReportedIssue);
        // A negative charge is clamped, so -50 is stored as 0.
        entity.ServiceCharge = dto.ServiceCharge < 0 ? 0 : dto.ServiceCharge;
        // Only the calendar date is kept and its kind is set to Unspecified. An instant at 14:30
        // becomes midnight of that day with no zone attached.
        entity.PlannedDate = dto.PlannedDate is { } plannedInstant
            ? DateTime.SpecifyKind(plannedInstant.Date, DateTimeKind.Unspecified)
            : null;
        entity.VisitTimeSlot = TextValue.Clean(dto.VisitTimeSlot);

        entity.Address = TextValue.Clean(dto.Address);
        // Zero or negative area ids are stored as null.
        entity.AreaId = dto.AreaId is > 0 ? dto.AreaId : null;
        entity.MapLocation = TextValue.Clean(dto.MapLocation);
        entity.TeamSpecifiedIssue = TextValue.Clean(dto.TeamSpecifiedIssue);
        entity.FinalResolution = TextValue.Clean(dto.FinalResolution);
        entity.RepairReplacementUtilized = TextValue.Clean(dto.RepairReplacementUtilized);
    }

    private async Task ApplyTechnicianAsync(Service entity, string? technicianId, DateTime now)
    {
        var newTechnicianId = TextValue.Clean(technicianId);
        // The directory lookup runs only when a non-blank id differs from the current one under
        // exact, case-sensitive comparison. Re-saving with the same technician does not re-check
        // them.
        var isChanging = newTechnicianId is not null
            && !string.Equals(newTechnicianId, entity.TechnicianId, StringComparison.Ordinal);

        if (isChanging && !await _userDirectory.IsActiveTechnicianAsync(newTechnicianId!))
        {
            throw new ValidationException("Selected technician was not found or is inactive.");
        }

        ServiceWorkflowRules.ApplyTechnician(entity, newTechnicianId, now);
    }

    private async Task ApplyStatusIfChosenAsync(Service entity, int statusId, DateTime now)
    {
        // Zero, negative or unchanged ids mean no manual status was chosen.
        if (statusId <= 0 || statusId == entity.StatusId)
        {
            return;
        }

        // New / Assigned / Open remain internal workflow states and are never chosen directly.
        if (ServiceStatusIds.WorkflowOnly.Contains(statusId))
        {
            return;
        }

        // The repository is queried only for a real, selectable change.
        var status = await _statusRepository.GetByIdAsync(statusId)
            ?? throw new ValidationException("Selected status was not found.");

        ServiceWorkflowRules.ApplyManualStatus(entity, status, now);
    }

    private static void ApplyTimes(ServiceDto dto, Service entity)
    {
        // The check-in time is copied as given, so sending null clears a stored value.
        entity.CheckInDateTime = dto.CheckInDateTime;
        // The close time is kept only while the status is closed: the dto value first, then the
        // stored one, then the current UTC time. Reopening a service clears it to null.
        entity.CloseDateTime = ServiceWorkflowRules.IsClosed(entity) ? dto.CloseDateTime ?? entity.CloseDateTime ?? DateTime.UtcNow : null;

        ServiceWorkflowRules.EnsureTimesValid(entity);
    }
}
