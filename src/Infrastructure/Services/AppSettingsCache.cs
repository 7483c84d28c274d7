using Core.Entities;
using Core.Interfaces;
using Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Infrastructure.Services;

/// <summary>Singleton over the one AppSetting row; reloads after Invalidate.</summary>
public class AppSettingsCache(IServiceScopeFactory scopes) : IAppSettingsCache
{
    private volatile AppSetting? _setting;

    public async Task<AppSetting> GetAsync(CancellationToken cancellationToken = default)
    {
        if (_setting is { } cached)
            return cached;

        using var scope = scopes.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        return _setting = await db.AppSettings.AsNoTracking().FirstAsync(cancellationToken);
    }

    public void Invalidate() => _setting = null;
}
