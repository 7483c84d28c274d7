/*
 * Registers the application layer with the DI container in one extension call: master-data CRUD,
 * custom fields, customer, contract and service management, dashboards, reports and AutoMapper
 * profiles. Every registration is scoped, so services resolved within one scope share the same
 * instances.
 */
using Application.DTOs;
using Application.Mappings;
using Application.Services;
using Core.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Application.DependencyInjection;

public static class DependencyInjection
{
    public static IServiceCollection AddApplication(this IServiceCollection services)
    {
        // Master data — generic CRUD.
        services.AddScoped<IMasterService<M_Area, MasterDto>, MasterService<M_Area, MasterDto>>();
        services.AddScoped<IMasterService<M_ServiceType, MasterDto>, MasterService<M_ServiceType, MasterDto>>();
        services.AddScoped<IMasterService<M_IssueType, MasterDto>, MasterService<M_IssueType, MasterDto>>();
        services.AddScoped<IMasterService<M_ProductServiceItem, MasterDto>, MasterService<M_ProductServiceItem, MasterDto>>();
        services.AddScoped<IMasterService<M_ContractType, MasterDto>, MasterService<M_ContractType, MasterDto>>();
        services.AddScoped<IMasterService<M_PeriodSpan, PeriodSpanDto>, MasterService<M_PeriodSpan, PeriodSpanDto>>();
        services.AddScoped<IServiceStatusService, ServiceStatusService>();

        // Custom fields — definition maintenance plus value validation.
        services.AddScoped<ICustomFieldDefinitionService, CustomFieldDefinitionService>();
        services.AddScoped<ICustomFieldValueService, CustomFieldValueService>();

        // Core management.
        services.AddScoped<ICustomerService, CustomerService>();
        services.AddScoped<IContractService, ContractService>();
        // Registered by its concrete type, so consumers must request ServiceDtoFactory itself.
        services.AddScoped<ServiceDtoFactory>();
        services.AddScoped<IServiceTimelineService, ServiceTimelineService>();
        services.AddScoped<IServiceService, ServiceService>();
        services.AddScoped<ITechnicianPortalService, TechnicianPortalService>();
        services.AddScoped<IDashboardService, DashboardService>();
        services.AddScoped<IReportService, ReportService>();

        // Scans the assembly containing MappingProfile for profiles; the empty lambda adds no
        // extra configuration.
        services.AddAutoMapper(cfg => { }, typeof(MappingProfile).Assembly);
        return services;
    }
}
