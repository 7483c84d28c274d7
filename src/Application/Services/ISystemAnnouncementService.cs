using Application.DTOs;

namespace Application.Services;

public interface ISystemAnnouncementService
{
    /// <summary>Every announcement — the full Core Management catalog.</summary>
    Task<IReadOnlyList<SystemAnnouncementDto>> GetAllAsync();

    /// <summary>Just the currently active ones.</summary>
    Task<IReadOnlyList<SystemAnnouncementDto>> GetActiveAsync();

    Task<SystemAnnouncementDto> CreateAsync(SystemAnnouncementDto dto);
    /// <summary>
    /// The id is passed apart from the dto and nothing is returned, so reload to see changes.
    /// </summary>
    Task UpdateAsync(int id, SystemAnnouncementDto dto);
    Task DeleteAsync(int id);
}
