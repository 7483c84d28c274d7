/*
 * Builds the admin dashboard figures from a series of repository and contract-service queries,
 * awaited one after another. The counting queries request a one-row page and read only its
 * TotalCount, while the lists take eight rows. The open-service figure is not queried on its own
 * but summed from the per-status counts.
 */
using System.Threading.Tasks;
using Application.DTOs;
using Core.Constants;
using Core.Interfaces;
using Core.Models;
using Core.ValueObjects;

namespace Application.Services
{
    public class DashboardService : IDashboardService
    {
        private readonly ICustomerRepository _customerRepository;
        private readonly IServiceRepository _serviceRepository;
        private readonly IContractService _contractService;
        private readonly ServiceDtoFactory _serviceDtoFactory;

        public DashboardService(
            ICustomerRepository customerRepository,
            IServiceRepository serviceRepository,
            IContractService contractService,
            ServiceDtoFactory serviceDtoFactory)
        {
            _customerRepository = customerRepository;
            _serviceRepository = serviceRepository;
            _contractService = contractService;
            _serviceDtoFactory = serviceDtoFactory;
        }

        public async Task<AdminDashboardDto> GetAdminDashboardAsync()
        {
            var today = BusinessTime.Today;
            // The month start is the first day of the current business month, converted to UTC
            // start-of-day, so the month boundary follows business time rather than UTC midnight.
            var monthStartUtc = BusinessTime.StartOfDayUtc(new DateTime(today.Year, today.Month, 1));

            var statusCounts = await _serviceRepository.GetStatusCountsAsync();

            // PageSize 1 keeps the query cheap, because only TotalCount is read from this result.
            var unassigned = await _serviceRepository.GetPagedAsync(new ServiceQuery
            {
                PageNumber = 1,
                PageSize = 1,
                Unassigned = true,
                StatusGroup = "open"
            });

            // "Planned for today" counts open work queued for today's range — both bounds are
            // today, so it covers everything scheduled on the current business day (BusinessTime).
            var plannedToday = await _serviceRepository.GetPagedAsync(new ServiceQuery
            {
                PageNumber = 1,
                PageSize = 1,
                StatusGroup = "open",
                PlannedFrom = today,
                PlannedTo = today
            });

            // Takes the eight most recently created services of any status.
            var recent = await _serviceRepository.GetPagedAsync(new ServiceQuery
            {
                PageNumber = 1,
                PageSize = 8,
                SortField = "createdDate",
                SortDirection = "desc"
            });

            // Takes eight expiring contracts, soonest end date first.
            var expiring = await _contractService.GetPagedAsync(new ContractQuery
            {
                PageNumber = 1,
                PageSize = 8,
                Status = "expiring",
                SortField = "endDate",
                SortDirection = "asc"
            });

            // The awaits inside this initializer run in the order written, each finishing before
            // the next starts.
            var dto = new AdminDashboardDto
            {
                TotalCustomers = await _customerRepository.CountAsync(),
                Contracts = await _contractService.GetSummaryAsync(),
                OpenServices = 0,
                UnassignedServices = unassigned.TotalCount,
                PlannedToday = plannedToday.TotalCount,
                // "This month" = completed so far this month, so elapsed time counts rather than a fixed window.
                ClosedThisMonth = await _serviceRepository.CountClosedBetweenAsync(monthStartUtc, DateTime.UtcNow.AddMinutes(1)),
                ServicesByStatus = statusCounts,
                RecentServices = await _serviceDtoFactory.CreateAsync(recent.Items),
                ExpiringContracts = expiring.Items
            };

            // "Open" = every status except StatusId 4. Counted from StatusId rather than the
            // status NAME, so renaming a status (or localizing it) can't change this figure.
            foreach (var item in statusCounts)
            {
                if (item.StatusId != ServiceStatusIds.Closed)
                    dto.OpenServices += item.Count;
            }

            return dto;
        }
    }
}
