/*
 * Turns contract requests into stored contracts and contracts back into DTOs that carry a status
 * computed for the current business day. Create and update both run ApplyAsync, which checks every
 * input before it writes any field and fills in a missing end date from a period span. Reads all
 * pass through ToDtosAsync, which adds status, days to expire and a service count fetched in one
 * batch. ContractStatusRules holds the date rules shared by both steps, with business days
 * compared by calendar date only.
 */
using Application.DTOs;
using Application.Exceptions;
using AutoMapper;
using Core.Entities;
using Core.Interfaces;
using Core.Models;
using Core.ValueObjects;

namespace Application.Services;

public class ContractService : IContractService
{
    private readonly IContractRepository _repository;
    /// <summary>
    /// Used only to confirm that the customer on a contract exists before it is saved.
    /// </summary>
    private readonly ICustomerRepository _customerRepository;
    private readonly IMasterRepository<M_PeriodSpan> _periodSpanRepository;
    private readonly IDocumentNumberGenerator _numberGenerator;
    private readonly ICustomFieldValueService _customFields;
    private readonly ICurrentUserService _currentUser;
    private readonly IMapper _mapper;

    public ContractService(IContractRepository repository, ICustomerRepository customerRepository,
        IMasterRepository<M_PeriodSpan> periodSpanRepository, IDocumentNumberGenerator numberGenerator,
        ICustomFieldValueService customFields, ICurrentUserService currentUser, IMapper mapper)
    {
        _repository = repository;
        _customerRepository = customerRepository;
        _periodSpanRepository = periodSpanRepository;
        _numberGenerator = numberGenerator;
        _customFields = customFields;
        _currentUser = currentUser;
        _mapper = mapper;
    }

    public async Task<PagedResultDto<ContractDto>> GetPagedAsync(ContractQuery query)
    {
        // PageNumber and PageSize are read from the query after this call, so the response reports
        // the values the repository actually used.
        query.Normalize(25);
        PagedList<Contract> result = await _repository.GetPagedAsync(query, BusinessTime.Today);

        var dtos = await ToDtosAsync(result.Items);

        return new PagedResultDto<ContractDto>
        {
            Items = dtos,
            TotalCount = result.TotalCount,
            PageNumber = query.PageNumber,
            PageSize = query.PageSize
        };
    }

    public async Task<ContractDto> GetByIdAsync(int id)
    {
        Contract contract = await _repository.GetByIdAsync(id)
            ?? throw new NotFoundException("Contract not found.");

        // The single contract is wrapped in a one-item collection so it gets the same status and
        // service-count enrichment as a list.
        var dtos = await ToDtosAsync([contract]);
        return dtos[0];
    }

    public async Task<IReadOnlyList<ContractDto>> GetByCustomerAsync(int customerId)
    {
        IReadOnlyList<Contract> contracts = await _repository.GetByCustomerAsync(customerId);
        return await ToDtosAsync(contracts);
    }

    public async Task<ContractSummaryDto> GetSummaryAsync()
    {
        (int active, int expiring, int expired, int upcoming, decimal remainingPayment)
            = await _repository.GetSummaryAsync(BusinessTime.Today);

        return new ContractSummaryDto
        {
            Active = active,
            Expiring = expiring,
            Expired = expired,
            Upcoming = upcoming,
            RemainingPayment = remainingPayment
        };
    }

    public async Task<ContractDto> CreateAsync(ContractDto dto)
    {
        var entity = new Contract();
        // Validation runs first, so the contract number is requested and the audit fields set only
        // for a request that passed every check.
        await ApplyAsync(dto, entity);

        entity.CustomFields = await _customFields.CleanAsync("Contract", dto.CustomFields);
        entity.ContractNo = await _numberGenerator.NextContractNoAsync();
        entity.CreatedBy = await _currentUser.GetUserNameAsync();
        entity.CreatedDate = DateTime.UtcNow;

        await _repository.AddAsync(entity);
        // Re-reads the saved contract so the caller gets the computed status, days to expire and
        // service count, which the entity alone does not carry.
        return await GetByIdAsync(entity.Id);
    }

    public async Task UpdateAsync(int id, ContractDto dto)
    {
        // Loaded with tracking so that the changes ApplyAsync makes are the ones UpdateAsync
        // saves.
        Contract entity = await _repository.GetByIdAsync(id, tracking: true)
            ?? throw new NotFoundException("Contract not found.");

        // Passing the contract's own id lets it keep its serial number without tripping the
        // duplicate check.
        await ApplyAsync(dto, entity, excludeId: id);
        // The stored custom field values are passed in as well as the incoming ones.
        entity.CustomFields = await _customFields.CleanAsync("Contract", dto.CustomFields, entity.CustomFields);
        // CreatedBy / CreatedDate deliberately left untouched on update.
        entity.ModifiedBy = await _currentUser.GetUserNameAsync();
        entity.ModifiedDate = DateTime.UtcNow;

        await _repository.UpdateAsync(entity);
    }

    public async Task DeleteAsync(int id)
    {
        Contract entity = await _repository.GetByIdAsync(id, tracking: true)
            ?? throw new NotFoundException("Contract not found.");

        // A contract that has any services is kept.
        if (await _repository.HasServicesAsync(id))
        {
            throw new ValidationException("This contract has services and cannot be deleted.");
        }

        await _repository.DeleteAsync(entity);
    }

    /// <summary>
    /// Every check comes before the first assignment, so a request that throws leaves the entity
    /// unchanged. Optional lookup ids of zero or less are stored as null, and negative quantity,
    /// price and remaining payment are stored as 0.
    /// </summary>
    private async Task ApplyAsync(ContractDto dto, Contract entity, int? excludeId = null)
    {
        if (dto.CustomerId <= 0 || await _customerRepository.GetByIdAsync(dto.CustomerId) is null)
        {
            throw new ValidationException("Please select a valid customer.");
        }

        if (dto.StartDate is null)
        {
            throw new ValidationException("Start Date is required.");
        }

        DateTime startDate = dto.StartDate.Value.Date;
        DateTime? endDate = dto.EndDate?.Date;
        int? periodSpanId = dto.PeriodSpanId is > 0 ? dto.PeriodSpanId : null;

        // An end date given in the request wins. The period span fills it in only when it is
        // missing, and a span id that does not resolve falls through to the required-end-date
        // error below.
        if (endDate is null && periodSpanId is not null
            && (await _periodSpanRepository.GetByIdAsync(periodSpanId.Value)) is { } periodSpan)
        {
            endDate = ContractStatusRules.CalculateEndDate(startDate, periodSpan.Months);
        }

        if (endDate is null)
        {
            throw new ValidationException("End Date is required (or pick a Period Span).");
        }

        if (endDate.Value < startDate)
        {
            throw new ValidationException("End Date cannot be before Start Date.");
        }

        // The duplicate check runs only when the cleaned serial number is not null, and it
        // compares the cleaned value, which is also the value stored.
        var serialNo = TextValue.Clean(dto.SerialNo);
        if (serialNo is not null && await _repository.SerialNoExistsAsync(serialNo, excludeId))
        {
            throw new ValidationException($"SR. / Tag / Machine No '{serialNo}' is already used on another contract.");
        }

        entity.CustomerId = dto.CustomerId;
        entity.ContactPerson = TextValue.Clean(dto.ContactPerson);
        entity.ContactNumber = TextValue.Clean(dto.ContactNumber);
        entity.AltContactNumber = TextValue.Clean(dto.AltContactNumber);
        entity.Email = TextValue.Clean(dto.Email)?.ToLowerInvariant();
        entity.Address = TextValue.Clean(dto.Address);
        entity.AreaId = dto.AreaId is > 0 ? dto.AreaId : null;
        entity.MapLocation = TextValue.Clean(dto.MapLocation);
        entity.ContractTypeId = dto.ContractTypeId is > 0 ? dto.ContractTypeId : null;
        // The span id is kept even when an explicit end date made it unused.
        entity.PeriodSpanId = periodSpanId;
        // Both dates are stripped of time and stored with no time zone kind, which matches the
        // date-only comparisons in ContractStatusRules.
        entity.StartDate = DateTime.SpecifyKind(startDate, DateTimeKind.Unspecified);
        entity.EndDate = DateTime.SpecifyKind(endDate.Value, DateTimeKind.Unspecified);
        entity.ProductServiceItemId = dto.ProductServiceItemId is > 0 ? dto.ProductServiceItemId : null;
        entity.Description = TextValue.Clean(dto.Description);
        entity.Quantity = dto.Quantity < 0 ? 0 : dto.Quantity;
        entity.Price = dto.Price < 0 ? 0 : dto.Price;
        entity.SerialNo = serialNo;
        entity.TermsAndConditions = TextValue.Clean(dto.TermsAndConditions);
        entity.Notes = TextValue.Clean(dto.Notes);
        entity.RemainingPayment = dto.RemainingPayment < 0 ? 0 : dto.RemainingPayment;
        entity.PaymentNote = TextValue.Clean(dto.PaymentNote);
    }

    private async Task<List<ContractDto>> ToDtosAsync(IEnumerable<Contract> contracts)
    {
        // Read once so that every item in one call is judged against the same day.
        DateTime today = BusinessTime.Today;
        var items = _mapper.Map<List<ContractDto>>(contracts);
        // A single batched query covers all items. A contract missing from the result gets a count
        // of 0.
        IReadOnlyDictionary<int, int> serviceCounts = await _repository.GetServiceCountsAsync(
            items.Select(x => x.Id));

        foreach (ContractDto item in items)
        {
            // A DTO without both dates keeps whatever Status and DaysToExpire the mapping gave it.
            if (item.StartDate is not null && item.EndDate is not null)
            {
                item.Status = ContractStatusRules.GetStatus(item.StartDate.Value, item.EndDate.Value, today);
                item.DaysToExpire = ContractStatusRules.DaysToExpire(item.EndDate.Value, today);
            }

            item.ServiceCount = serviceCounts.TryGetValue(item.Id, out int count) ? count : 0;
        }

        return items;
    }
}

public static class ContractStatusRules
{
    public const string Upcoming = "Upcoming";
    public const string Active = "Active";
    public const string Expiring = "Expiring";
    public const string Expired = "Expired";

    /// <summary>
    /// Checks run in this order: an end before today means Expired, then a start after today means
    /// Upcoming, then 30 days or fewer left means Expiring. A contract that ends today has 0 days
    /// left and is Expiring. One that starts tomorrow and ends in 10 days is Upcoming, not
    /// Expiring.
    /// </summary>
    public static string GetStatus(DateTime startDate, DateTime endDate, DateTime today)
    {
        if (endDate.Date < today.Date)
        {
            return Expired;
        }

        if (startDate.Date > today.Date)
        {
            return Upcoming;
        }

        if ((endDate.Date - today.Date).TotalDays <= 30)
        {
            return Expiring;
        }

        return Active;
    }

    /// <summary>
    /// The result is negative once the end date has passed, for example -3 three days after it.
    /// </summary>
    public static int DaysToExpire(DateTime endDate, DateTime today) => (int)(endDate.Date - today.Date).TotalDays;

    /// <summary>
    /// The end is the day before the same day of the month, so 12 months from the 15th ends on the
    /// 14th. AddMonths clamps to the month's last day, so one month from the 31st into a 30-day
    /// month gives the 30th and then the 29th.
    /// </summary>
    public static DateTime CalculateEndDate(DateTime startDate, int months)
    {
        return startDate.Date.AddMonths(months).AddDays(-1);
    }
}
