/*
 * Admin-only user administration. It sends CRUD to the system user service and the technician list
 * to the user directory. Ids are strings with no route constraint, and create and update return
 * the saved user.
 */
using Application.DTOs;
using Application.Services;
using Infrastructure.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[ApiController]
[Route("api/users")]
[Authorize(Roles = Roles.Admin)]
public class UsersController(ISystemUserService users, IUserDirectory directory) : ControllerBase
{
    [HttpGet]
    public Task<IReadOnlyList<SystemUserDto>> GetAll() => users.GetAllAsync();

    /// <summary>
    /// Returns only active users in the Technician role, ordered by name.
    /// </summary>
    [HttpGet("technicians")]
    public Task<IReadOnlyList<UserOptionDto>> GetTechnicians() => directory.GetActiveTechniciansAsync();

    [HttpGet("{id}")]
    public Task<SystemUserDto> Get(string id) => users.GetByIdAsync(id);

    [HttpPost]
    public Task<SystemUserDto> Create(SaveSystemUserDto dto) => users.CreateAsync(dto);

    [HttpPut("{id}")]
    public Task<SystemUserDto> Update(string id, SaveSystemUserDto dto) => users.UpdateAsync(id, dto);

    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete(string id)
    {
        await users.DeleteAsync(id);
        return NoContent();
    }
}
