using Application.DTOs;
using Core.Models;

namespace Application.Services;

public interface IServiceService
{
    Task<PagedResultDto<ServiceDto>> GetPagedAsync(ServiceQuery query);
    Task<ServiceDto> GetByIdAsync(int id);
    Task<ServiceDto> CreateAsync(ServiceDto dto);
    /// <summary>
    /// Technician assignment and status changes have their own methods below.
    /// </summary>
    Task UpdateAsync(int id, ServiceDto dto);

    /// <summary>Assign or reassign the technician (auth user id); pass null to unassign.</summary>
    Task AssignTechnicianAsync(int id, string? technicianId);

    /// <summary>Changes the service status and records the optional note.</summary>
    Task ChangeStatusAsync(int id, int statusId, string? description);

    /// <summary>A service's full timeline.</summary>
    Task<IReadOnlyList<ServiceTimelineDto>> GetTimelineAsync(int id);

    Task DeleteAsync(int id);
}
