/*
 * Reads and edits the single application-settings row and its logo. Admin reads and writes use
 * AppDbContext directly and take the first AppSettings row. GetEffectiveAsync reads the row from
 * IAppSettingsCache instead and combines it with BusinessTime and the regional options. Every
 * write goes through SaveAsync, which stamps the editor and time, saves, and then invalidates the
 * cache so later effective reads see the change.
 */
using Application.DTOs;
using Application.Services;
using Core.Interfaces;
using Core.ValueObjects;
using Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Infrastructure.Services;

public class AppSettingService(AppDbContext db, IAppSettingsCache cache, ICurrentUserService currentUser,
    IOptions<RegionalOptions> regional) : IAppSettingService
{
    public async Task<AppSettingDto> GetAsync()
    {
        // FirstAsync throws on an empty table, so the settings row must exist before any method
        // here is called.
        var row = await db.AppSettings.AsNoTracking().FirstAsync();
        // HasLogo is true only for a non-empty byte array, so a null logo and a zero-length logo
        // read the same. UsersInUse counts active users only, in a second query.
        return new AppSettingDto
        {
            CompanyName = row.CompanyName,
            CompanyAddress = row.CompanyAddress,
            CompanyPhone = row.CompanyPhone,
            CompanyEmail = row.CompanyEmail,
            HasLogo = row.LogoImage is { Length: > 0 },
            SubscriptionStartDate = row.SubscriptionStartDate,
            SubscriptionEndDate = row.SubscriptionEndDate,
            IsDemoMode = row.IsDemoMode,
            DemoStartDate = row.DemoStartDate,
            DemoDurationDays = row.DemoDurationDays,
            MaxUsersAllowed = row.MaxUsersAllowed,
            TechnicianRoleEnabled = row.TechnicianRoleEnabled,
            ContractPrefix = row.ContractPrefix,
            ServicePrefix = row.ServicePrefix,
            UsersInUse = await db.Users.CountAsync(x => x.IsActive),
            EffectiveExpiryDate = row.GetEffectiveExpiryDate(),
            ModifiedBy = row.ModifiedBy,
            ModifiedDate = row.ModifiedDate
        };
    }

    public async Task<AppSettingDto> UpdateAsync(AppSettingDto dto)
    {
        // The row is loaded tracked, unlike in GetAsync, so the edits below are written by
        // SaveChangesAsync inside SaveAsync.
        var row = await db.AppSettings.FirstAsync();
        // The company fields are trimmed, and a null one stays null.
        row.CompanyName = dto.CompanyName?.Trim();
        row.CompanyAddress = dto.CompanyAddress?.Trim();
        row.CompanyPhone = dto.CompanyPhone?.Trim();
        row.CompanyEmail = dto.CompanyEmail?.Trim();
        row.SubscriptionStartDate = dto.SubscriptionStartDate;
        row.SubscriptionEndDate = dto.SubscriptionEndDate;
        row.IsDemoMode = dto.IsDemoMode;
        row.DemoStartDate = dto.DemoStartDate;
        row.DemoDurationDays = dto.DemoDurationDays;
        row.MaxUsersAllowed = dto.MaxUsersAllowed;
        row.TechnicianRoleEnabled = dto.TechnicianRoleEnabled;
        // The prefixes head every number DocumentNumberGenerator issues: prefix "C-" with sequence
        // value 7 gives "C-007".
        row.ContractPrefix = dto.ContractPrefix.Trim();
        row.ServicePrefix = dto.ServicePrefix.Trim();
        await SaveAsync(row);
        // Re-reading returns the saved values together with a fresh user count and expiry date.
        return await GetAsync();
    }

    public async Task UpdateLogoAsync(byte[] content, string contentType)
    {
        var row = await db.AppSettings.FirstAsync();
        row.LogoImage = content;
        row.LogoContentType = contentType;
        await SaveAsync(row);
    }

    public async Task RemoveLogoAsync()
    {
        var row = await db.AppSettings.FirstAsync();
        // Clearing both columns makes HasLogo false and makes GetLogoAsync return null.
        row.LogoImage = null;
        row.LogoContentType = null;
        await SaveAsync(row);
    }

    public async Task<(byte[] Content, string ContentType)?> GetLogoAsync()
    {
        // Only the two logo columns are projected, so the other settings aren't loaded.
        var logo = await db.AppSettings.AsNoTracking().Select(x => new { x.LogoImage, x.LogoContentType }).FirstAsync();
        // Returns null when the stored logo is missing or empty. A missing content type falls back
        // to application/octet-stream.
        return logo.LogoImage is { Length: > 0 } content
            ? (content, logo.LogoContentType ?? "application/octet-stream")
            : null;
    }

    public async Task<EffectiveAppSettingsDto> GetEffectiveAsync()
    {
        // This row comes from the cache, not the database; SaveAsync invalidates the cache after
        // each write in this class.
        var row = await cache.GetAsync();
        // DaysLeft compares business-time dates: an expiry 10 days after BusinessTime.Today gives
        // 10, the same day gives 0, a past date gives a negative number, and no expiry gives null.
        var expiry = row.GetEffectiveExpiryDate();
        return new EffectiveAppSettingsDto
        {
            CompanyName = row.CompanyName ?? string.Empty,
            TimeZoneId = BusinessTime.TimeZoneId,
            UtcOffset = BusinessTime.UtcOffset,
            CurrencySymbol = regional.Value.CurrencySymbol,
            HasLogo = row.LogoImage is { Length: > 0 },
            TechnicianRoleEnabled = row.TechnicianRoleEnabled,
            ExpiryDate = expiry,
            DaysLeft = expiry is { } date ? (BusinessTime.DateOf(date) - BusinessTime.Today).Days : null,
            IsDemoMode = row.IsDemoMode
        };
    }

    private async Task SaveAsync(Core.Entities.AppSetting row)
    {
        // Stamping here means every write path records the current user and a UTC time.
        row.ModifiedBy = await currentUser.GetUserNameAsync();
        row.ModifiedDate = DateTime.UtcNow;
        await db.SaveChangesAsync();
        // The cache is invalidated only after the save succeeds; if SaveChangesAsync throws, the
        // cache keeps its previous row.
        cache.Invalidate();
    }
}
