/*
 * Manages system announcements stored through AppDbContext. Create and update both go through
 * Apply, which validates and trims the title and message. Update and delete look up rows through
 * FindAsync, which turns a missing id into NotFoundException. Both lists are newest first, and
 * GetActiveAsync keeps only announcements marked active.
 */
using Application.DTOs;
using Application.Exceptions;
using Application.Services;
using Core.Entities;
using Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Services;

public class SystemAnnouncementService(AppDbContext db, ICurrentUserService currentUser) : ISystemAnnouncementService
{
    public Task<IReadOnlyList<SystemAnnouncementDto>> GetAllAsync() => ListAsync(activeOnly: false);

    public Task<IReadOnlyList<SystemAnnouncementDto>> GetActiveAsync() => ListAsync(activeOnly: true);

    public async Task<SystemAnnouncementDto> CreateAsync(SystemAnnouncementDto dto)
    {
        // Creator and creation time are set only here; updates leave them untouched.
        var entity = new SystemAnnouncement
        {
            CreatedBy = await currentUser.GetUserNameAsync(),
            CreatedDate = DateTime.UtcNow
        };
        // Apply runs before Add, so invalid input throws before anything is tracked or saved.
        Apply(dto, entity);
        db.SystemAnnouncements.Add(entity);
        await db.SaveChangesAsync();
        return ToDto(entity);
    }

    public async Task UpdateAsync(int id, SystemAnnouncementDto dto)
    {
        // Apply validates before it assigns anything, so a rejected DTO leaves the entity
        // unchanged and SaveChangesAsync is not reached.
        Apply(dto, await FindAsync(id));
        await db.SaveChangesAsync();
    }

    public async Task DeleteAsync(int id)
    {
        db.SystemAnnouncements.Remove(await FindAsync(id));
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Rows are sorted newest first in the query and mapped to DTOs only after they are loaded.
    /// </summary>
    private async Task<IReadOnlyList<SystemAnnouncementDto>> ListAsync(bool activeOnly) =>
        (await db.SystemAnnouncements.AsNoTracking().Where(x => !activeOnly || x.IsActive)
            .OrderByDescending(x => x.CreatedDate).ToListAsync())
        .Select(ToDto).ToList();

    /// <summary>
    /// A missing id throws NotFoundException instead of returning null, so callers never receive a
    /// null entity.
    /// </summary>
    private async Task<SystemAnnouncement> FindAsync(int id) =>
        await db.SystemAnnouncements.FirstOrDefaultAsync(x => x.Id == id)
        ?? throw new NotFoundException("Announcement not found.");

    private static void Apply(SystemAnnouncementDto dto, SystemAnnouncement entity)
    {
        // Whitespace-only text counts as missing, and both fields are checked before either is
        // assigned.
        if (string.IsNullOrWhiteSpace(dto.Title) || string.IsNullOrWhiteSpace(dto.Message))
            throw new ValidationException("Title and message are required.");

        entity.Title = dto.Title.Trim();
        entity.Message = dto.Message.Trim();
        entity.IsActive = dto.IsActive;
    }

    private static SystemAnnouncementDto ToDto(SystemAnnouncement x) => new()
    {
        Id = x.Id, Title = x.Title, Message = x.Message, IsActive = x.IsActive, CreatedBy = x.CreatedBy, CreatedDate = x.CreatedDate
    };
}
