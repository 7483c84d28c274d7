/*
 * User ids are strings, unlike the int ids elsewhere; create and update both take
 * SaveSystemUserDto and return SystemUserDto.
 */
using Application.DTOs;

namespace Application.Services;

/// <summary>
/// Core Management's user administration.
/// </summary>
public interface ISystemUserService
{
    Task<IReadOnlyList<SystemUserDto>> GetAllAsync();
    Task<SystemUserDto> GetByIdAsync(string id);
    Task<SystemUserDto> CreateAsync(SaveSystemUserDto dto);
    Task<SystemUserDto> UpdateAsync(string id, SaveSystemUserDto dto);
    Task DeleteAsync(string id);
}
