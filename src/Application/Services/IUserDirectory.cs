using Application.DTOs;

namespace Application.Services;

/// <summary>
/// Read access to the user store: display names and technicians.
/// </summary>
public interface IUserDirectory
{
    /// <summary>Maps user id -> display name. Missing ids are omitted.</summary>
    Task<IReadOnlyDictionary<string, string>> GetNamesAsync(IEnumerable<string> userIds);

    /// <summary>True when the id is an active user that has the Technician role.</summary>
    Task<bool> IsActiveTechnicianAsync(string userId);

    /// <summary>Active users that have the Technician role — the picker used by Core Management's assignment panel.</summary>
    Task<IReadOnlyList<UserOptionDto>> GetActiveTechniciansAsync();
}
