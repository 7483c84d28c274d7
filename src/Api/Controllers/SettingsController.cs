/*
 * Exposes application settings and the logo through the settings service. Admins read and update
 * the stored settings, while any authenticated user can read the effective settings and fetch the
 * logo. An uploaded logo is buffered from the multipart file into memory before its bytes and
 * content type go to the service.
 */
using System.ComponentModel.DataAnnotations;
using Application.DTOs;
using Application.Services;
using Infrastructure.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[ApiController]
[Route("api/settings")]
public class SettingsController(IAppSettingService settings) : ControllerBase
{
    [Authorize(Roles = Roles.Admin)]
    [HttpGet]
    public Task<AppSettingDto> Get() => settings.GetAsync();

    [Authorize(Roles = Roles.Admin)]
    [HttpPut]
    public Task<AppSettingDto> Update(AppSettingDto dto) => settings.UpdateAsync(dto);

    [Authorize]
    [HttpGet("effective")]
    public Task<EffectiveAppSettingsDto> GetEffective() => settings.GetEffectiveAsync();

    [Authorize]
    [HttpGet("logo")]
    public async Task<IActionResult> GetLogo() =>
        await settings.GetLogoAsync() is { } logo ? File(logo.Content, logo.ContentType) : NotFound(new { message = "No logo." });

    [Authorize(Roles = Roles.Admin)]
    [HttpPut("logo")]
    public async Task<IActionResult> UpdateLogo([Required] IFormFile file)
    {
        // The file is copied into memory because the service takes a byte array, so the whole
        // upload is held at once.
        using var content = new MemoryStream();
        await file.CopyToAsync(content);
        await settings.UpdateLogoAsync(content.ToArray(), file.ContentType);
        return NoContent();
    }

    [Authorize(Roles = Roles.Admin)]
    [HttpDelete("logo")]
    public async Task<IActionResult> RemoveLogo()
    {
        await settings.RemoveLogoAsync();
        return NoContent();
    }
}
