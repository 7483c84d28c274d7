/*
 * Contract operations: paged ContractQuery search, by-id and per-customer lookups, expiry summary,
 * and create, update, delete.
 */
using Application.DTOs;
using Core.Models;

namespace Application.Services;

public interface IContractService
{
    Task<PagedResultDto<ContractDto>> GetPagedAsync(ContractQuery query);
    Task<ContractDto> GetByIdAsync(int id);

    /// <summary>A customer's contracts, for the customer page's widget.</summary>
    Task<IReadOnlyList<ContractDto>> GetByCustomerAsync(int customerId);

    /// <summary>Dashboard expiry buckets.</summary>
    Task<ContractSummaryDto> GetSummaryAsync();

    Task<ContractDto> CreateAsync(ContractDto dto);
    /// <summary>
    /// Returns nothing, unlike CreateAsync, which returns the created contract.
    /// </summary>
    Task UpdateAsync(int id, ContractDto dto);
    Task DeleteAsync(int id);
}
