using Application.Mappings;
using Application.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Application.DependencyInjection;

public static class DependencyInjection
{
    public static IServiceCollection AddApplication(this IServiceCollection services)
    {
        // Master data — generic CRUD.
        services.AddScoped<IMasterService<Core.Entities.M_Area, Application.DTOs.MasterDto>, Application.Services.MasterService<Core.Entities.M_Area, Application.DTOs.MasterDto>>();
        services.AddScoped<IMasterService<Core.Entities.M_ServiceType, Application.DTOs.MasterDto>, Application.Services.MasterService<Core.Entities.M_ServiceType, Application.DTOs.MasterDto>>();
        services.AddScoped<IMasterService<Core.Entities.M_IssueType, Application.DTOs.MasterDto>, Application.Services.MasterService<Core.Entities.M_IssueType, Application.DTOs.MasterDto>>();
        services.AddScoped<IMasterService<Core.Entities.M_ProductServiceItem, Application.DTOs.MasterDto>, Application.Services.MasterService<Core.Entities.M_ProductServiceItem, Application.DTOs.MasterDto>>();
        services.AddScoped<IMasterService<Core.Entities.M_ContractType, Application.DTOs.MasterDto>, Application.Services.MasterService<Core.Entities.M_ContractType, Application.DTOs.MasterDto>>();
        services.AddScoped<IMasterService<Core.Entities.M_PeriodSpan, Application.DTOs.PeriodSpanDto>, Application.Services.MasterService<Core.Entities.M_PeriodSpan, Application.DTOs.PeriodSpanDto>>();
        services.AddScoped<IServiceStatusService, ServiceStatusService>();

        // Custom fields — definition maintenance plus value validation.
        services.AddScoped<ICustomFieldDefinitionService, CustomFieldDefinitionService>();
        services.AddScoped<ICustomFieldValueService, CustomFieldValueService>();

        // Core management.
        services.AddScoped<ICustomerService, CustomerService>();
        services.AddScoped<IContractService, ContractService>();
        services.AddScoped<ServiceDtoFactory>();
        services.AddScoped<IServiceTimelineService, ServiceTimelineService>();
        services.AddScoped<IServiceService, ServiceService>();
        services.AddScoped<ITechnicianPortalService, TechnicianPortalService>();
        services.AddScoped<IDashboardService, DashboardService>();
        services.AddScoped<IReportService, ReportService>();

        services.AddAutoMapper(cfg => { }, typeof(MappingProfile).Assembly);
        return services;
    }
}
