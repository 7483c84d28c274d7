using Application.DTOs;

namespace Application.Services;

/// <summary>
/// Admin dashboard read-model.
/// </summary>
public interface IDashboardService
{
    /// <summary>
    /// No parameters; any scoping must come from the service's own dependencies.
    /// </summary>
    Task<AdminDashboardDto> GetAdminDashboardAsync();
}
