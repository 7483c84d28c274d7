/*
 * Exposes service statuses through the status service, with its own Admin or authenticated
 * requirement on each action. Admins list all statuses or only active ones and manage them, and
 * update and delete reply 204.
 */
using Application.DTOs;
using Application.Services;
using Infrastructure.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[ApiController]
[Route("api/service-statuses")]
public class ServiceStatusesController(IServiceStatusService statuses) : ControllerBase
{
    [Authorize(Roles = Roles.Admin)]
    [HttpGet]
    public Task<IReadOnlyList<ServiceStatusDto>> GetAll(bool activeOnly = false) => statuses.GetAllAsync(activeOnly);

    [Authorize(Roles = Roles.Admin)]
    [HttpGet("manual-options")]
    public Task<IReadOnlyList<ServiceStatusDto>> GetManualOptions() => statuses.GetManualOptionsAsync();

    [Authorize]
    [HttpGet("technician-options")]
    public Task<IReadOnlyList<ServiceStatusDto>> GetTechnicianOptions() => statuses.GetTechnicianOptionsAsync();

    [Authorize(Roles = Roles.Admin)]
    [HttpPost]
    public Task<ServiceStatusDto> Create(ServiceStatusDto dto) => statuses.CreateAsync(dto);

    [Authorize(Roles = Roles.Admin)]
    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(int id, ServiceStatusDto dto)
    {
        await statuses.UpdateAsync(id, dto);
        return NoContent();
    }

    [Authorize(Roles = Roles.Admin)]
    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(int id)
    {
        await statuses.DeleteAsync(id);
        return NoContent();
    }
}
