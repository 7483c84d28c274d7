/*
 * Manages custom field definitions through the definition service. Any authenticated user may list
 * them, filtered by entity name and optionally to active ones. Creating, updating and deleting
 * need the Admin role, and the last two reply 204.
 */
using Application.DTOs;
using Application.Services;
using Infrastructure.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[ApiController]
[Route("api/custom-fields")]
public class CustomFieldsController(ICustomFieldDefinitionService fields) : ControllerBase
{
    [Authorize]
    [HttpGet]
    public Task<IReadOnlyList<CustomFieldDefinitionDto>> GetAll(string? entityName, bool activeOnly = false) =>
        fields.GetAllAsync(entityName!, activeOnly);

    [Authorize(Roles = Roles.Admin)]
    [HttpPost]
    public Task<CustomFieldDefinitionDto> Create(CustomFieldDefinitionDto dto) => fields.CreateAsync(dto);

    [Authorize(Roles = Roles.Admin)]
    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(int id, CustomFieldDefinitionDto dto)
    {
        await fields.UpdateAsync(id, dto);
        return NoContent();
    }

    [Authorize(Roles = Roles.Admin)]
    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(int id)
    {
        await fields.DeleteAsync(id);
        return NoContent();
    }
}
