/*
 * Admin-only contract endpoints, each passed straight to the contract service. Listing binds its
 * paging and filter fields from the query string into ContractQuery, and the summary, fetch,
 * create, update and delete actions each map onto one service call. Update and delete return 204,
 * and the int route constraint keeps non-numeric ids from matching these routes.
 */
using Application.DTOs;
using Application.Services;
using Core.Models;
using Infrastructure.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[ApiController]
[Route("api/contracts")]
[Authorize(Roles = Roles.Admin)]
public class ContractsController(IContractService contracts) : ControllerBase
{
    [HttpGet]
    public Task<PagedResultDto<ContractDto>> GetPaged([FromQuery] ContractQuery query) => contracts.GetPagedAsync(query);

    [HttpGet("summary")]
    public Task<ContractSummaryDto> GetSummary() => contracts.GetSummaryAsync();

    [HttpGet("{id:int}")]
    public Task<ContractDto> Get(int id) => contracts.GetByIdAsync(id);

    [HttpPost]
    public Task<ContractDto> Create(ContractDto dto) => contracts.CreateAsync(dto);

    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(int id, ContractDto dto)
    {
        await contracts.UpdateAsync(id, dto);
        return NoContent();
    }

    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(int id)
    {
        await contracts.DeleteAsync(id);
        return NoContent();
    }
}
