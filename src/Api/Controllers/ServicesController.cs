/*
 * Admin endpoints for service jobs, each passed to IServiceService. Besides paging through
 * ServiceQuery and CRUD, an admin can read a job's timeline, assign a technician and change its
 * status, and each of these has its own route under the job's id. Writes answer 204 once the
 * service call has returned.
 */
using Application.DTOs;
using Application.Services;
using Core.Models;
using Infrastructure.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[ApiController]
[Route("api/services")]
[Authorize(Roles = Roles.Admin)]
public class ServicesController(IServiceService services) : ControllerBase
{
    [HttpGet]
    public Task<PagedResultDto<ServiceDto>> GetPaged([FromQuery] ServiceQuery query) => services.GetPagedAsync(query);

    [HttpGet("{id:int}")]
    public Task<ServiceDto> Get(int id) => services.GetByIdAsync(id);

    [HttpGet("{id:int}/timeline")]
    public Task<IReadOnlyList<ServiceTimelineDto>> GetTimeline(int id) => services.GetTimelineAsync(id);

    [HttpPost]
    public Task<ServiceDto> Create(ServiceDto dto) => services.CreateAsync(dto);

    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(int id, ServiceDto dto)
    {
        await services.UpdateAsync(id, dto);
        return NoContent();
    }

    [HttpPut("{id:int}/technician")]
    public async Task<IActionResult> AssignTechnician(int id, AssignTechnicianDto dto)
    {
        // Only TechnicianId is read from the body; the route id names the service being assigned.
        await services.AssignTechnicianAsync(id, dto.TechnicianId);
        return NoContent();
    }

    [HttpPut("{id:int}/status")]
    public async Task<IActionResult> ChangeStatus(int id, ChangeServiceStatusDto dto)
    {
        // The status id and description both come from the body; the route gives the service.
        await services.ChangeStatusAsync(id, dto.StatusId, dto.Description);
        return NoContent();
    }

    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(int id)
    {
        await services.DeleteAsync(id);
        return NoContent();
    }
}
