/*
 * Routes technician requests to the portal service and never passes a user id; each action hands
 * over only a route id and, where there is one, a body. The Technician role is required on every
 * action, so an authenticated caller without that role gets 403. Reads return the portal's DTOs.
 * The state changes (update, accept, check-in, status change and close) answer 204 once the portal
 * call has finished.
 */
using Application.DTOs;
using Application.Services;
using Core.Models;
using Infrastructure.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Api.Controllers;

/// <summary>The signed-in technician's own services.</summary>
[ApiController]
[Route("api/technician")]
[Authorize(Roles = Roles.Technician)]
public class TechnicianController(ITechnicianPortalService portal) : ControllerBase
{
    [HttpGet("dashboard")]
    public Task<TechnicianDashboardDto> GetDashboard() => portal.GetDashboardAsync();

    [HttpGet("services")]
    public Task<PagedResultDto<ServiceDto>> GetServices([FromQuery] ServiceQuery query) => portal.GetMyServicesAsync(query);

    [HttpGet("services/{id:int}")]
    public Task<ServiceDto> Get(int id) => portal.GetMyServiceAsync(id);

    [HttpPut("services/{id:int}")]
    public async Task<IActionResult> Update(int id, TechnicianServiceUpdateDto dto)
    {
        await portal.UpdateAsync(id, dto);
        return NoContent();
    }

    [HttpPost("services/{id:int}/accept")]
    public async Task<IActionResult> Accept(int id)
    {
        await portal.AcceptAsync(id);
        return NoContent();
    }

    [HttpPost("services/{id:int}/check-in")]
    public async Task<IActionResult> CheckIn(int id)
    {
        await portal.CheckInAsync(id);
        return NoContent();
    }

    [HttpPut("services/{id:int}/status")]
    public async Task<IActionResult> ChangeStatus(int id, ChangeServiceStatusDto dto)
    {
        await portal.ChangeStatusAsync(id, dto.StatusId, dto.Description);
        return NoContent();
    }

    [HttpPost("services/{id:int}/close")]
    public async Task<IActionResult> Close(int id,
        [FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] TechnicianServiceUpdateDto? dto)
    {
        await portal.CloseAsync(id, dto);
        return NoContent();
    }

    [HttpGet("services/{id:int}/timeline")]
    public Task<IReadOnlyList<ServiceTimelineDto>> GetTimeline(int id) => portal.GetTimelineAsync(id);
}
