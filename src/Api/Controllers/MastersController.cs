/*
 * Defines the shared HTTP actions for master lists, which each concrete controller gets by giving
 * an entity type, a DTO type and a route. Every call goes to the matching IMasterService, and the
 * Admin role applies to all actions in all subclasses.
 */
using Application.DTOs;
using Application.Services;
using Core.Entities;
using Core.Models;
using Infrastructure.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

/// <summary>Generic CRUD for one master list; each list is a short subclass with its route.</summary>
[ApiController]
[Authorize(Roles = Roles.Admin)]
public abstract class MastersController<TEntity, TDto>(IMasterService<TEntity, TDto> masters) : ControllerBase
    where TEntity : MasterEntity
    where TDto : MasterDto
{
    [HttpGet]
    public Task<PagedResultDto<TDto>> GetAll([FromQuery] PagedQuery query, bool activeOnly = false) =>
        masters.GetAllAsync(query, activeOnly);

    [HttpGet("{id:int}")]
    public async Task<ActionResult<TDto>> Get(int id) =>
        await masters.GetByIdAsync(id) is { } dto ? dto : NotFound(new { message = "Not found." });

    [HttpPost]
    public Task<TDto> Create(TDto dto) => masters.CreateAsync(dto);

    [HttpPost("get-or-create")]
    public Task<TDto> GetOrCreate(MasterDto dto) => masters.GetOrCreateAsync(dto.Name);

    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(int id, TDto dto)
    {
        await masters.UpdateAsync(id, dto);
        return NoContent();
    }

    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(int id)
    {
        await masters.DeleteAsync(id);
        return NoContent();
    }
}
