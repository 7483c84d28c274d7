/*
 * Creates, updates, deletes and lists users through ASP.NET Identity's UserManager, and checks a
 * seat limit whenever a user would become active. Each create and update first checks the user
 * name and turns the role name into its exact constant spelling. Every Identity result goes
 * through IdentityCheck, and each returned DTO reads the user's role back from the store.
 */
using Application.DTOs;
using Application.Exceptions;
using Application.Services;
using Core.Interfaces;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using static Infrastructure.Identity.AuthService;

namespace Infrastructure.Identity;

/// <summary>User administration; AppSetting.MaxUsersAllowed is the seat licence for active users.</summary>
public class SystemUserService(UserManager<AppUser> userManager, IAppSettingsCache settings) : ISystemUserService
{
    public async Task<IReadOnlyList<SystemUserDto>> GetAllAsync()
    {
        var users = await userManager.Users.OrderBy(x => x.UserName).ToListAsync();
        var result = new List<SystemUserDto>();
        // Awaited one at a time, because each DTO loads that user's roles from the store.
        foreach (var user in users)
            result.Add(await ToDtoAsync(user));
        return result;
    }

    public async Task<SystemUserDto> GetByIdAsync(string id) => await ToDtoAsync(await FindAsync(id));

    public async Task<SystemUserDto> CreateAsync(SaveSystemUserDto dto)
    {
        var role = Validate(dto);
        if (string.IsNullOrWhiteSpace(dto.Password))
            throw new ValidationException("Password is required.");
        // An inactive user needs no seat, so the limit is checked only when creating an active
        // one.
        if (dto.IsActive)
            await EnsureSeatAsync();

        var user = new AppUser();
        Apply(dto, user);
        IdentityCheck(await userManager.CreateAsync(user, dto.Password));
        IdentityCheck(await userManager.AddToRoleAsync(user, role));
        return await ToDtoAsync(user);
    }

    public async Task<SystemUserDto> UpdateAsync(string id, SaveSystemUserDto dto)
    {
        var user = await FindAsync(id);
        var role = Validate(dto);
        // Only a change from inactive to active takes a seat; a user who is already active keeps
        // theirs.
        if (dto.IsActive && !user.IsActive)
            await EnsureSeatAsync();

        Apply(dto, user);
        IdentityCheck(await userManager.UpdateAsync(user));

        // A blank password keeps the old one; otherwise the reset-token flow sets the new one
        // without needing the current password.
        if (!string.IsNullOrWhiteSpace(dto.Password))
        {
            var token = await userManager.GeneratePasswordResetTokenAsync(user);
            IdentityCheck(await userManager.ResetPasswordAsync(user, token, dto.Password));
        }

        var roles = await userManager.GetRolesAsync(user);
        // Roles are rewritten only when the user does not hold exactly the chosen role. For
        // example, a user holding [Technician] who is changed to Admin has Technician removed and
        // then Admin added.
        if (!roles.SequenceEqual([role]))
        {
            IdentityCheck(await userManager.RemoveFromRolesAsync(user, roles));
            IdentityCheck(await userManager.AddToRoleAsync(user, role));
        }

        return await ToDtoAsync(user);
    }

    public async Task DeleteAsync(string id) => IdentityCheck(await userManager.DeleteAsync(await FindAsync(id)));

    private static string Validate(SaveSystemUserDto dto)
    {
        if (string.IsNullOrWhiteSpace(dto.UserName))
            throw new ValidationException("User name is required.");

        // The role is trimmed and matched case-insensitively, and the constant's spelling is
        // returned, so " admin " becomes "Admin"; a missing or unknown role throws.
        return Roles.All.FirstOrDefault(x => string.Equals(x, dto.Role?.Trim(), StringComparison.OrdinalIgnoreCase))
            ?? throw new ValidationException($"Role must be {string.Join(" or ", Roles.All)}.");
    }

    private async Task EnsureSeatAsync()
    {
        var max = (await settings.GetAsync()).MaxUsersAllowed;
        // With MaxUsersAllowed 5 and 5 active users, 5 >= 5 throws, so a sixth activation through
        // this check is refused.
        if (await userManager.Users.CountAsync(x => x.IsActive) >= max)
            throw new ValidationException($"The licence allows {max} active users; deactivate one first.");
    }

    private static void Apply(SaveSystemUserDto dto, AppUser user)
    {
        user.UserName = dto.UserName.Trim();
        user.FullName = TextOrNull(dto.FullName);
        user.Email = TextOrNull(dto.Email);
        user.IsActive = dto.IsActive;
    }

    private async Task<AppUser> FindAsync(string id) =>
        await userManager.FindByIdAsync(id) ?? throw new NotFoundException("User not found.");

    private async Task<SystemUserDto> ToDtoAsync(AppUser user) => new()
    {
        Id = user.Id,
        UserName = user.UserName ?? string.Empty,
        FullName = user.FullName,
        Email = user.Email,
        Role = (await userManager.GetRolesAsync(user)).FirstOrDefault(),
        IsActive = user.IsActive
    };
}
