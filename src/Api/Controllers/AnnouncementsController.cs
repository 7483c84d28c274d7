/*
 * Exposes system announcements over HTTP and hands each request straight to the announcement
 * service. Reading the full list and every change need the Admin role, while the active list is
 * open to any authenticated caller. Update and delete answer 204 with no body once the service
 * call has returned.
 */
using Application.DTOs;
using Application.Services;
using Infrastructure.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[ApiController]
[Route("api/announcements")]
public class AnnouncementsController(ISystemAnnouncementService announcements) : ControllerBase
{
    [Authorize(Roles = Roles.Admin)]
    [HttpGet]
    public Task<IReadOnlyList<SystemAnnouncementDto>> GetAll() => announcements.GetAllAsync();

    [Authorize]
    [HttpGet("active")]
    public Task<IReadOnlyList<SystemAnnouncementDto>> GetActive() => announcements.GetActiveAsync();

    [Authorize(Roles = Roles.Admin)]
    [HttpPost]
    public Task<SystemAnnouncementDto> Create(SystemAnnouncementDto dto) => announcements.CreateAsync(dto);

    [Authorize(Roles = Roles.Admin)]
    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(int id, SystemAnnouncementDto dto)
    {
        await announcements.UpdateAsync(id, dto);
        return NoContent();
    }

    [Authorize(Roles = Roles.Admin)]
    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(int id)
    {
        await announcements.DeleteAsync(id);
        return NoContent();
    }
}
