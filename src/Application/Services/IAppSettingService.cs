using Application.DTOs;

namespace Application.Services;

public interface IAppSettingService
{
    /// <summary>The whole settings row, flattened — for the admin settings page.</summary>
    Task<AppSettingDto> GetAsync();

    /// <summary>Writes the editable fields; the GET-only fields are ignored here.</summary>
    Task<AppSettingDto> UpdateAsync(AppSettingDto dto);

    /// <summary>Stores a new logo image.</summary>
    Task UpdateLogoAsync(byte[] content, string contentType);

    /// <summary>Clears the logo.</summary>
    Task RemoveLogoAsync();

    /// <summary>(content, contentType) if a logo exists, else null.</summary>
    Task<(byte[] Content, string ContentType)?> GetLogoAsync();

    /// <summary>Role-agnostic effective settings — what every header load fetches.</summary>
    Task<EffectiveAppSettingsDto> GetEffectiveAsync();
}
