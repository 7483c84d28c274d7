/*
 * Answers user lookups straight from the Identity tables of AppDbContext: display names by id, and
 * the active technicians.
 */
using Application.DTOs;
using Application.Services;
using Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Identity;

public class UserDirectory(AppDbContext db) : IUserDirectory
{
    public async Task<IReadOnlyDictionary<string, string>> GetNamesAsync(IEnumerable<string> userIds)
    {
        var ids = userIds.ToList();
        // Ids without a user row are left out of the result. Each name falls back from full name
        // to user name and then to the id itself.
        return await db.Users.Where(x => ids.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, x => x.FullName ?? x.UserName ?? x.Id);
    }

    public Task<bool> IsActiveTechnicianAsync(string userId) => ActiveTechnicians().AnyAsync(x => x.Id == userId);

    public async Task<IReadOnlyList<UserOptionDto>> GetActiveTechniciansAsync() =>
        await ActiveTechnicians()
            .Select(x => new UserOptionDto { Id = x.Id, Name = x.FullName ?? x.UserName ?? x.Id })
            .OrderBy(x => x.Name)
            .ToListAsync();

    /// <summary>
    /// Active users who hold the Technician role, found with subqueries on user roles and role
    /// names so the filter runs in the database.
    /// </summary>
    private IQueryable<AppUser> ActiveTechnicians() =>
        from user in db.Users
        where user.IsActive
              && db.UserRoles.Any(ur => ur.UserId == user.Id
                  && db.Roles.Any(r => r.Id == ur.RoleId && r.Name == Roles.Technician))
        select user;
}
