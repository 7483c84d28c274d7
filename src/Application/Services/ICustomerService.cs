/*
 * Customer operations: paged CustomerQuery search, lookup by id, free-text autocomplete returning
 * LookupItemDto, and create, update and delete by int id.
 */
using Application.DTOs;
using Core.Models;

namespace Application.Services;

public interface ICustomerService
{
    Task<PagedResultDto<CustomerDto>> GetPagedAsync(CustomerQuery query);
    Task<CustomerDto> GetByIdAsync(int id);

    /// <summary>Autocomplete lookup across customer fields + contacts.</summary>
    Task<IReadOnlyList<LookupItemDto>> LookupAsync(string search);

    Task<CustomerDto> CreateAsync(CustomerDto dto);
    Task UpdateAsync(int id, CustomerDto dto);
    Task DeleteAsync(int id);
}
