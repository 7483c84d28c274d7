using Application.DTOs;
using Core.Models;

namespace Application.Services;

/// <summary>
/// Operations for the signed-in technician on their own assigned services.
/// </summary>
public interface ITechnicianPortalService
{
    Task<TechnicianDashboardDto> GetDashboardAsync();
    /// <summary>
    /// Same ServiceQuery as the admin list, but limited to the signed-in technician's services.
    /// </summary>
    Task<PagedResultDto<ServiceDto>> GetMyServicesAsync(ServiceQuery query);
    Task<ServiceDto> GetMyServiceAsync(int id);

    /// <summary>Accepts the assigned service.</summary>
    Task AcceptAsync(int id);

    /// <summary>Checks in at the service visit.</summary>
    Task CheckInAsync(int id);

    /// <summary>Saves the technician's editable fields.</summary>
    Task UpdateAsync(int id, TechnicianServiceUpdateDto dto);

    /// <summary>Changes the service status and records a note.</summary>
    Task ChangeStatusAsync(int id, int statusId, string description);

    /// <summary>
    /// Closes the call, saving the resolution notes in <paramref name="dto"/> when given.
    /// </summary>
    Task CloseAsync(int id, TechnicianServiceUpdateDto? dto);

    /// <summary>This service's timeline.</summary>
    Task<IReadOnlyList<ServiceTimelineDto>> GetTimelineAsync(int id);
}
