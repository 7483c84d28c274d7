/*
 * Registers the infrastructure layer: the PostgreSQL DbContext, repositories, Identity with roles,
 * JWT options, the user and settings services and the Excel exporter. Most services are scoped, so
 * those in one request share a single DbContext. The settings cache and the exporter are
 * singletons that serve every request.
 */
using Application.Services;
using Core.Interfaces;
using Infrastructure.Identity;
using Infrastructure.Persistence;
using Infrastructure.Repositories;
using Infrastructure.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Infrastructure;

public static class DependencyInjection
{
    public static IServiceCollection AddInfrastructure(this IServiceCollection services, IConfiguration configuration)
    {
        // Uses the connection string named Default from the ConnectionStrings section of
        // configuration.
        services.AddDbContext<AppDbContext>(options => options.UseNpgsql(configuration.GetConnectionString("Default")));

        // An open generic registration: any IMasterRepository<T> resolves to MasterRepository<T>
        // for the same T.
        services.AddScoped(typeof(IMasterRepository<>), typeof(MasterRepository<>));
        services.AddScoped<ICustomerRepository, CustomerRepository>();
        services.AddScoped<IContractRepository, ContractRepository>();
        services.AddScoped<IServiceRepository, ServiceRepository>();
        services.AddScoped<IServiceStatusRepository, ServiceStatusRepository>();
        services.AddScoped<ICustomFieldDefinitionRepository, CustomFieldDefinitionRepository>();
        services.AddScoped<IServiceTimelineRepository, ServiceTimelineRepository>();
        services.AddScoped<IDocumentNumberGenerator, DocumentNumberGenerator>();
        // A singleton, so one instance lives for the whole app and serves every request.
        services.AddSingleton<IAppSettingsCache, AppSettingsCache>();

        // Identity core without cookie sign-in. Users and roles are stored through AppDbContext,
        // and the default token providers supply the password reset tokens that SystemUserService
        // generates.
        services.AddIdentityCore<AppUser>()
            .AddRoles<IdentityRole>()
            .AddEntityFrameworkStores<AppDbContext>()
            .AddDefaultTokenProviders();
        services.Configure<JwtOptions>(configuration.GetSection(JwtOptions.SectionName));
        services.AddHttpContextAccessor();
        services.AddScoped<IUserDirectory, UserDirectory>();
        services.AddScoped<ICurrentUserService, CurrentUserService>();
        services.AddScoped<IAuthService, AuthService>();
        services.AddScoped<ISystemUserService, SystemUserService>();

        services.AddScoped<IAppSettingService, AppSettingService>();
        services.AddScoped<ISystemAnnouncementService, SystemAnnouncementService>();
        services.AddSingleton<IExcelExporter, ExcelExporter>();
        return services;
    }
}
