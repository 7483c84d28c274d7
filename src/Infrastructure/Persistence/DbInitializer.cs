/*
 * Prepares the database at startup. It creates the schema if it is absent and adds any role from
 * Roles.All that is missing. It seeds one admin account from configuration, but only while the
 * user table is empty.
 */
using Infrastructure.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Infrastructure.Persistence;

/// <summary>Creates the schema (with its seed rows), the roles, and the first admin when no user exists.</summary>
public static class DbInitializer
{
    public static async Task InitializeAsync(IServiceProvider services)
    {
        // The context and the Identity managers are scoped services, so they come from a scope of
        // their own that is disposed when the method returns.
        using var scope = services.CreateScope();
        var provider = scope.ServiceProvider;
        // EnsureCreatedAsync builds the schema only when the database doesn't exist yet and leaves
        // an existing one as it is.
        await provider.GetRequiredService<AppDbContext>().Database.EnsureCreatedAsync();

        var roles = provider.GetRequiredService<RoleManager<IdentityRole>>();
        foreach (var role in Roles.All)
        {
            // Checking first makes the loop repeatable: on later starts every role already exists
            // and nothing is created.
            if (!await roles.RoleExistsAsync(role))
                AuthService.IdentityCheck(await roles.CreateAsync(new IdentityRole(role)));
        }

        var users = provider.GetRequiredService<UserManager<AppUser>>();
        // Any existing user skips seeding, so the admin is created once, on the first start
        // against an empty user table.
        if (users.Users.Any())
            return;

        var configuration = provider.GetRequiredService<IConfiguration>();
        var admin = new AppUser { UserName = configuration["Seed:AdminUserName"], FullName = "Administrator" };
        AuthService.IdentityCheck(await users.CreateAsync(admin, configuration["Seed:AdminPassword"]!));
        AuthService.IdentityCheck(await users.AddToRoleAsync(admin, Roles.Admin));
    }
}
