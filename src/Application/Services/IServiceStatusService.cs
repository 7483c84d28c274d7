using Application.DTOs;
using Core.Entities;

namespace Application.Services;

public interface IServiceStatusService
{
    /// <summary>All statuses, or only the active ones.</summary>
    Task<IReadOnlyList<ServiceStatusDto>> GetAllAsync(bool activeOnly);

    /// <summary>Statuses offered in Core Management's manual status dropdown.</summary>
    Task<IReadOnlyList<ServiceStatusDto>> GetManualOptionsAsync();

    /// <summary>Statuses offered in the technician portal's dropdown.</summary>
    Task<IReadOnlyList<ServiceStatusDto>> GetTechnicianOptionsAsync();

    Task<ServiceStatusDto> CreateAsync(ServiceStatusDto dto);
    Task UpdateAsync(int id, ServiceStatusDto dto);
    Task DeleteAsync(int id);
}
