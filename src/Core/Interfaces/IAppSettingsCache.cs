using Core.Entities;

namespace Core.Interfaces;

/// <summary>
/// In-memory cache over the single AppSetting row.
/// </summary>
public interface IAppSettingsCache
{
    /// <summary>
    /// Returns the cached row, which stays stale after a save until Invalidate is called.
    /// </summary>
    Task<AppSetting> GetAsync(CancellationToken cancellationToken = default);

    /// <summary>Call after saving settings so the next read reloads from the database.</summary>
    void Invalidate();
}
