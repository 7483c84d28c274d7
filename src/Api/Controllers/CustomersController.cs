/*
 * Admin-only customer endpoints backed by the customer service, plus one contract read. Paging
 * binds CustomerQuery from the query string, and lookup returns LookupItemDto entries for an
 * optional search term. The other actions are plain CRUD that answer 204 on update and delete.
 */
using Application.DTOs;
using Application.Services;
using Core.Models;
using Infrastructure.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[ApiController]
[Route("api/customers")]
[Authorize(Roles = Roles.Admin)]
public class CustomersController(ICustomerService customers, IContractService contracts) : ControllerBase
{
    [HttpGet]
    public Task<PagedResultDto<CustomerDto>> GetPaged([FromQuery] CustomerQuery query) => customers.GetPagedAsync(query);

    [HttpGet("lookup")]
    public Task<IReadOnlyList<LookupItemDto>> Lookup(string? search) => customers.LookupAsync(search!);

    [HttpGet("{id:int}")]
    public Task<CustomerDto> Get(int id) => customers.GetByIdAsync(id);

    [HttpGet("{id:int}/contracts")]
    public Task<IReadOnlyList<ContractDto>> GetContracts(int id) => contracts.GetByCustomerAsync(id);

    [HttpPost]
    public Task<CustomerDto> Create(CustomerDto dto) => customers.CreateAsync(dto);

    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(int id, CustomerDto dto)
    {
        await customers.UpdateAsync(id, dto);
        return NoContent();
    }

    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(int id)
    {
        await customers.DeleteAsync(id);
        return NoContent();
    }
}
