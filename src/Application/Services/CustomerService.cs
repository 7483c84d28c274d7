/*
 * Creates, reads, updates and deletes customers. Each returned DTO carries the number of contracts
 * and services linked to that customer. Create and update both run ValidateAsync before Apply, so
 * a name is known to be present before Apply trims it. PAN and GSTIN are upper-cased before they
 * are checked and before they are stored. Deletion is refused while any contract or service is
 * linked.
 */
using System.Text.RegularExpressions;
using Application.DTOs;
using Application.Exceptions;
using AutoMapper;
using Core.Entities;
using Core.Interfaces;
using Core.Models;

namespace Application.Services;

public class CustomerService : ICustomerService
{
    private readonly ICustomerRepository _repository;
    private readonly ICustomFieldValueService _customFields;
    private readonly ICurrentUserService _currentUser;
    private readonly IMapper _mapper;

    /// <summary>
    /// This pattern takes five letters, four digits and one letter, ten characters in all.
    /// </summary>
    private static readonly Regex PanPattern = new(@"^[A-Z]{5}[0-9]{4}[A-Z]$", RegexOptions.Compiled);
    /// <summary>
    /// This pattern takes two digits followed by thirteen letters or digits, fifteen characters in
    /// all.
    /// </summary>
    private static readonly Regex GstinPattern = new(@"^[0-9]{2}[A-Z0-9]{13}$", RegexOptions.Compiled);

    public CustomerService(ICustomerRepository repository, ICustomFieldValueService customFields,
        ICurrentUserService currentUser, IMapper mapper)
    {
        _repository = repository;
        _customFields = customFields;
        _currentUser = currentUser;
        _mapper = mapper;
    }

    public async Task<PagedResultDto<CustomerDto>> GetPagedAsync(CustomerQuery query)
    {
        query.Normalize(25);
        PagedList<Customer> result = await _repository.GetPagedAsync(query);

        List<CustomerDto> items = _mapper.Map<List<CustomerDto>>(result.Items);
        // One batched query fetches the link counts for the whole page.
        IReadOnlyDictionary<int, (int ContractCount, int ServiceCount)> counts =
            await _repository.GetLinkCountsAsync(items.Select(x => x.Id));
        foreach (CustomerDto item in items)
        {
            // A customer missing from the counts keeps the values the mapping gave it.
            if (counts.TryGetValue(item.Id, out (int ContractCount, int ServiceCount) count))
            {
                item.ContractCount = count.ContractCount;
                item.ServiceCount = count.ServiceCount;
            }
        }

        return new PagedResultDto<CustomerDto>
        {
            Items = items,
            TotalCount = result.TotalCount,
            PageNumber = query.PageNumber,
            PageSize = query.PageSize
        };
    }

    public async Task<CustomerDto> GetByIdAsync(int id)
    {
        Customer customer = await _repository.GetByIdAsync(id)
            ?? throw new NotFoundException("Customer not found.");

        CustomerDto dto = _mapper.Map<CustomerDto>(customer);
        if ((await _repository.GetLinkCountsAsync([id])).TryGetValue(id, out (int ContractCount, int ServiceCount) count))
        {
            dto.ContractCount = count.ContractCount;
            dto.ServiceCount = count.ServiceCount;
        }

        return dto;
    }

    /// <summary>
    /// At most 30 matches are asked for, and each is cut down to just its id and name.
    /// </summary>
    public async Task<IReadOnlyList<LookupItemDto>> LookupAsync(string? search)
        => (await _repository.LookupAsync(search, 30))
            .Select(x => new LookupItemDto { Id = x.Id, Name = x.Name })
            .ToList();

    public async Task<CustomerDto> CreateAsync(CustomerDto dto)
    {
        await ValidateAsync(dto);

        var customer = new Customer();
        Apply(dto, customer);
        customer.CustomFields = await _customFields.CleanAsync("Customer", dto.CustomFields);
        customer.CreatedBy = await _currentUser.GetUserNameAsync();
        customer.CreatedDate = DateTime.UtcNow;

        await _repository.AddAsync(customer);
        // Re-reads the saved customer so the returned DTO includes its link counts.
        return await GetByIdAsync(customer.Id);
    }

    public async Task UpdateAsync(int id, CustomerDto dto)
    {
        Customer customer = await _repository.GetByIdAsync(id)
            ?? throw new NotFoundException("Customer not found.");

        // Passing the customer's own id lets it keep its current name.
        await ValidateAsync(dto, excludeId: id);

        Apply(dto, customer);
        customer.CustomFields = await _customFields.CleanAsync("Customer", dto.CustomFields, customer.CustomFields);
        customer.ModifiedBy = await _currentUser.GetUserNameAsync();
        customer.ModifiedDate = DateTime.UtcNow;

        await _repository.UpdateAsync(customer);
    }

    public async Task DeleteAsync(int id)
    {
        Customer customer = await _repository.GetByIdAsync(id)
            ?? throw new NotFoundException("Customer not found.");

        // The message points to setting IsActive false as the way to retire a customer that has
        // links.
        if (await _repository.HasContractsOrServicesAsync(id))
        {
            throw new ValidationException("This customer has contracts or services and cannot be deleted. Mark it inactive instead.");
        }

        await _repository.DeleteAsync(customer);
    }

    private static void Apply(CustomerDto dto, Customer customer)
    {
        // Calling Trim here is safe only because ValidateAsync has already rejected a null or
        // blank name.
        customer.Name = dto.Name.Trim();
        customer.ContactPerson = TextValue.Clean(dto.ContactPerson);
        customer.PrimaryContactPerson = TextValue.Clean(dto.PrimaryContactPerson);
        customer.Phone = TextValue.Clean(dto.Phone);
        customer.AltPhone = TextValue.Clean(dto.AltPhone);
        customer.Website = TextValue.Clean(dto.Website);
        // Email is stored lower-cased.
        customer.Email = TextValue.Clean(dto.Email)?.ToLowerInvariant();
        customer.AddressLine1 = TextValue.Clean(dto.AddressLine1);
        customer.AreaId = dto.AreaId is > 0 ? dto.AreaId : null;
        customer.MapLocation = TextValue.Clean(dto.MapLocation);
        customer.PAN = TextValue.Upper(dto.PAN);
        customer.GSTIN = TextValue.Upper(dto.GSTIN);
        customer.IsActive = dto.IsActive;
    }

    private async Task ValidateAsync(CustomerDto dto, int? excludeId = null)
    {
        if (string.IsNullOrWhiteSpace(dto.Name))
        {
            throw new ValidationException("Customer name is required.");
        }

        // Uniqueness is checked on the trimmed name, which is the same value Apply stores.
        if (await _repository.ExistsByNameAsync(dto.Name.Trim(), excludeId))
        {
            throw new ValidationException($"Customer '{dto.Name.Trim()}' already exists.");
        }

        // The value is upper-cased before matching, so a lower-case entry such as abcde1234f
        // passes. A missing value skips the check.
        var pan = TextValue.Upper(dto.PAN);
        if (pan is not null && !PanPattern.IsMatch(pan))
        {
            throw new ValidationException("PAN must be 10 characters, e.g. ABCDE1234F.");
        }

        var gstin = TextValue.Upper(dto.GSTIN);
        if (gstin is not null && !GstinPattern.IsMatch(gstin))
        {
            throw new ValidationException("GSTIN must be 15 characters, e.g. 27ABCDE1234F1Z5.");
        }
    }
}
