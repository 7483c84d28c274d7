/*
 * Manages service status master records: listing them, filtering the options offered to users and
 * technicians, and creating, editing and deleting statuses. System statuses cannot be edited or
 * deleted. Workflow-only ids are filtered out of both option lists, matching what ServiceService
 * rejects or ignores as a manual choice. Name validation is shared by create and update, and
 * update excludes its own id from the duplicate check.
 */
using Application.DTOs;
using Application.Exceptions;
using AutoMapper;
using Core.Constants;
using Core.Entities;
using Core.Interfaces;

namespace Application.Services;

public class ServiceStatusService(IServiceStatusRepository repository, IMapper mapper) : IServiceStatusService
{
    private readonly IServiceStatusRepository _repository = repository;
    private readonly IMapper _mapper = mapper;

    public async Task<IReadOnlyList<ServiceStatusDto>> GetAllAsync(bool activeOnly)
    {
        var statuses = await _repository.GetAllAsync(activeOnly);
        return _mapper.Map<List<ServiceStatusDto>>(statuses);
    }

    public async Task<IReadOnlyList<ServiceStatusDto>> GetManualOptionsAsync()
    {
        var statuses = await _repository.GetAllAsync(activeOnly: true);
        // Filtering happens in memory after loading active statuses, so inactive and workflow-only
        // statuses are both left out.
        return _mapper.Map<List<ServiceStatusDto>>(statuses.Where(x => !ServiceStatusIds.WorkflowOnly.Contains(x.Id)));
    }

    public async Task<IReadOnlyList<ServiceStatusDto>> GetTechnicianOptionsAsync()
    {
        var statuses = await _repository.GetAllAsync(activeOnly: true);
        // The technician list applies the same filter and also requires ShowTechnician.
        return _mapper.Map<List<ServiceStatusDto>>(statuses.Where(x =>
            x.ShowTechnician && !ServiceStatusIds.WorkflowOnly.Contains(x.Id)));
    }

    public async Task<ServiceStatusDto> CreateAsync(ServiceStatusDto dto)
    {
        await EnsureValidAsync(dto);

        // New statuses are never system statuses, so the IsSystem guards in update and delete do
        // not block them.
        var entity = new M_ServiceStatus
        {
            Name = dto.Name.Trim(),
            ColorCode = NormalizeColor(dto.ColorCode),
            ShowTechnician = dto.ShowTechnician,
            IsActive = dto.IsActive,
            SortOrder = dto.SortOrder,
            IsSystem = false
        };

        await _repository.AddAsync(entity);
        // The entity is mapped after AddAsync so the returned DTO carries whatever id the
        // repository assigned.
        return _mapper.Map<ServiceStatusDto>(entity);
    }

    public async Task UpdateAsync(int id, ServiceStatusDto dto)
    {
        var entity = await _repository.GetByIdAsync(id)
            ?? throw new NotFoundException("Service status not found.");

        if (entity.IsSystem)
        {
            throw new ValidationException($"'{entity.Name}' is a system status and cannot be edited.");
        }

        // Excluding the status's own id lets an edit keep its current name without being reported
        // as a duplicate.
        await EnsureValidAsync(dto, excludeId: id);

        entity.Name = dto.Name.Trim();
        entity.ColorCode = NormalizeColor(dto.ColorCode);
        entity.ShowTechnician = dto.ShowTechnician;
        entity.IsActive = dto.IsActive;
        entity.SortOrder = dto.SortOrder;

        await _repository.UpdateAsync(entity);
    }

    public async Task DeleteAsync(int id)
    {
        var entity = await _repository.GetByIdAsync(id)
            ?? throw new NotFoundException("Service status not found.");

        if (entity.IsSystem)
        {
            throw new ValidationException($"'{entity.Name}' is a system status and cannot be deleted.");
        }

        // A status still referenced by services is kept so those services do not point at a
        // missing status; deactivating it is offered instead.
        if (await _repository.IsInUseAsync(id))
        {
            throw new ValidationException("This status is used by services and cannot be deleted. Mark it inactive instead.");
        }

        await _repository.DeleteAsync(entity);
    }

    private async Task EnsureValidAsync(ServiceStatusDto dto, int? excludeId = null)
    {
        if (string.IsNullOrWhiteSpace(dto.Name))
        {
            throw new ValidationException("Status name is required.");
        }

        // The name is trimmed before the duplicate check, so " Closed " collides with an existing
        // "Closed".
        if (await _repository.ExistsByNameAsync(dto.Name.Trim(), excludeId))
        {
            throw new ValidationException($"Status '{dto.Name.Trim()}' already exists.");
        }
    }

    private static string? NormalizeColor(string? value)
    {
        // A blank or whitespace-only color becomes null; anything else is trimmed, so " #FF0000 "
        // is stored as "#FF0000".
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
