/*
 * Caches the single settings row across requests, reading it in a scope of its own because the
 * cache outlives any request. The version captured before the read is compared under the lock, so
 * a load overtaken by Invalidate is returned to its caller but not cached. FirstAsync throws if
 * the table has no row.
 */
using Core.Entities;
using Core.Interfaces;
using Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Infrastructure.Services;

/// <summary>Singleton over the one AppSetting row; reloads after Invalidate, and keeps no load that an Invalidate overtook.</summary>
public class AppSettingsCache(IServiceScopeFactory scopes) : IAppSettingsCache
{
    private readonly object _gate = new();
    private volatile AppSetting? _setting;
    private int _version;

    public async Task<AppSetting> GetAsync(CancellationToken cancellationToken = default)
    {
        if (_setting is { } cached)
            return cached;

        var version = Volatile.Read(ref _version);
        using var scope = scopes.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var setting = await db.AppSettings.AsNoTracking().FirstAsync(cancellationToken);
        lock (_gate)
            if (version == _version)
                _setting = setting;
        return setting;
    }

    public void Invalidate()
    {
        lock (_gate)
        {
            _version++;
            _setting = null;
        }
    }
}
