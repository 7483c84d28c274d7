/*
 * Integration tests through the shared API fixture. They cover settings, the logo, effective
 * settings, sign-in with refresh-token rotation, revocation, password change and lockout, and user
 * management under the seat limit. Each test creates its own technicians and customers with unique
 * names, and restores any settings it changes so that other tests in the collection see the usual
 * values.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Application.DTOs;
using Application.DTOs.Auth;
using static Api.Tests.ApiFactory;

namespace Api.Tests;

/// <summary>
/// Tests in one xUnit collection share a single ApiFactory, and so one database, and do not run in
/// parallel with each other.
/// </summary>
[Collection(ApiCollection.Name)]
public class AccountTests(ApiFactory api)
{
    private HttpClient Admin => api.Admin;

    [Fact]
    public async Task Settings_update_logo_and_effective_settings_and_the_new_prefix_reaches_the_next_number()
    {
        var settings = (await Admin.GetFromJsonAsync<AppSettingDto>("api/settings"))!;
        // The original prefix is kept so it can be restored; other tests number their services
        // with it.
        var original = settings.ServicePrefix;
        settings.CompanyName = "Acme Services";
        settings.ServicePrefix = "JOB-";
        // The end date is ten days ahead, which the DaysLeft value of 10 later checks.
        settings.SubscriptionEndDate = Core.ValueObjects.BusinessTime.Today.AddDays(10);
        var saved = await Read<AppSettingDto>(Admin.PutAsJsonAsync("api/settings", settings));
        // The save is stamped as modified by the admin, and here the effective expiry equals the
        // subscription end date.
        Assert.Equal(("Administrator", saved.SubscriptionEndDate), (saved.ModifiedBy, saved.EffectiveExpiryDate));
        Assert.True(saved.UsersInUse >= 1);

        // The next service number must start with the prefix that was just saved.
        Assert.StartsWith("JOB-", (await api.NewServiceAsync((await api.NewCustomerAsync()).Id)).ServiceNo);
        settings.ServicePrefix = original;
        await Send(Admin.PutAsJsonAsync("api/settings", settings));

        var logo = new ByteArrayContent([1, 2, 3]);
        logo.Headers.ContentType = new MediaTypeHeaderValue("image/png");
        // A part under the form field name "logo" instead of "file" is refused with 400.
        await Refused(HttpStatusCode.BadRequest, Admin.PutAsync("api/settings/logo", new MultipartFormDataContent { { new ByteArrayContent([1]), "logo", "logo.png" } }));
        await Send(Admin.PutAsync("api/settings/logo", new MultipartFormDataContent { { logo, "file", "logo.png" } }));
        var (_, technician) = await api.NewTechnicianAsync();
        // A technician may download the logo, and both the bytes and the content type come back
        // unchanged.
        var download = await Send(technician.GetAsync("api/settings/logo"));
        Assert.Equal("image/png", download.Content.Headers.ContentType!.MediaType);
        Assert.Equal([1, 2, 3], await download.Content.ReadAsByteArrayAsync());

        var effective = (await technician.GetFromJsonAsync<EffectiveAppSettingsDto>("api/settings/effective"))!;
        // DaysLeft of 10 follows from the end date set ten days out. HasLogo is true because the
        // logo was just uploaded.
        Assert.Equal(("Acme Services", "Asia/Kolkata", "+05:30", "₹", true, 10), (effective.CompanyName, effective.TimeZoneId,
            effective.UtcOffset, effective.CurrencySymbol, effective.HasLogo, effective.DaysLeft));
        // Reading the effective settings is open to technicians, but updating settings is not.
        await Refused(HttpStatusCode.Forbidden, technician.PutAsJsonAsync("api/settings", settings));

        await Send(Admin.DeleteAsync("api/settings/logo"));
        // Once the logo is deleted, fetching it returns 404.
        await Refused(HttpStatusCode.NotFound, technician.GetAsync("api/settings/logo"));
    }

    [Fact]
    public async Task Sign_in_refreshes_by_rotation_revokes_changes_the_password_and_locks_after_failed_attempts()
    {
        var (_, technician) = await api.NewTechnicianAsync();
        var me = (await technician.GetFromJsonAsync<AuthenticatedUserDto>("api/auth/me"))!;
        Assert.Equal(["Technician"], me.Roles);

        // A client without a token, used for the login, refresh and lockout calls.
        var client = api.CreateClient();
        await Refused(HttpStatusCode.Unauthorized, client.PostAsJsonAsync("api/auth/login", new LoginRequestDto { UserName = me.UserName, Password = "wrong" }));
        await Refused(HttpStatusCode.Unauthorized, client.GetAsync("api/auth/me"));
        var login = await Read<AuthResponseDto>(client.PostAsJsonAsync("api/auth/login", new LoginRequestDto { UserName = me.UserName, Password = Password }));

        var refreshed = await Read<AuthResponseDto>(client.PostAsJsonAsync("api/auth/refresh", new RefreshTokenRequestDto { RefreshToken = login.RefreshToken }));
        // Reusing the refresh token that was already exchanged is refused, so each refresh token
        // works only once.
        await Refused(HttpStatusCode.Unauthorized, client.PostAsJsonAsync("api/auth/refresh", new RefreshTokenRequestDto { RefreshToken = login.RefreshToken }));
        // Revoking the newest token leaves this technician with no usable refresh token.
        await Send(technician.PostAsJsonAsync("api/auth/revoke", new RevokeRefreshTokenRequestDto { RefreshToken = refreshed.RefreshToken }));
        await Refused(HttpStatusCode.Unauthorized, client.PostAsJsonAsync("api/auth/refresh", new RefreshTokenRequestDto { RefreshToken = refreshed.RefreshToken }));

        await Refused(HttpStatusCode.BadRequest, technician.PostAsJsonAsync("api/auth/change-password",
            new ChangePasswordRequestDto { CurrentPassword = "wrong", NewPassword = "New@12345" }));
        await Send(technician.PostAsJsonAsync("api/auth/change-password", new ChangePasswordRequestDto { CurrentPassword = Password, NewPassword = "New@12345" }));
        // SignInAsync asserts success, so this proves the new password works.
        await api.SignInAsync(me.UserName, "New@12345");

        var profile = await Read<AuthenticatedUserDto>(technician.PutAsJsonAsync("api/auth/profile", new UpdateProfileRequestDto { FullName = "Renamed", Email = "r@example.com" }));
        Assert.Equal(("Renamed", "r@example.com"), (profile.FullName, profile.Email));

        // Five wrong attempts in a row; the sixth try, with the correct password, is still refused
        // with a message containing "locked".
        for (var i = 0; i < 5; i++)
            await Refused(HttpStatusCode.Unauthorized, client.PostAsJsonAsync("api/auth/login", new LoginRequestDto { UserName = me.UserName, Password = "wrong" }));
        Assert.Contains("locked", await Refused(HttpStatusCode.Unauthorized, client.PostAsJsonAsync("api/auth/login", new LoginRequestDto { UserName = me.UserName, Password = "New@12345" })));
    }

    [Fact]
    public async Task Users_are_created_as_technicians_picked_deactivated_and_held_to_the_seat_licence()
    {
        var (id, _) = await api.NewTechnicianAsync();
        Assert.Contains((await Admin.GetFromJsonAsync<List<UserOptionDto>>("api/users/technicians"))!, x => x.Id == id);
        // A user without a password is refused, and so is an unknown role.
        await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/users", new SaveSystemUserDto { UserName = Unique("u"), Role = "Technician" }));
        await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/users", new SaveSystemUserDto { UserName = Unique("u"), Role = "Boss", Password = Password }));

        var user = (await Admin.GetFromJsonAsync<SystemUserDto>($"api/users/{id}"))!;
        var save = new SaveSystemUserDto { UserName = user.UserName, FullName = user.FullName, Role = "Technician", IsActive = false };
        await Send(Admin.PutAsJsonAsync($"api/users/{id}", save));
        // A deactivated user disappears from the technician picker and can no longer sign in.
        Assert.DoesNotContain((await Admin.GetFromJsonAsync<List<UserOptionDto>>("api/users/technicians"))!, x => x.Id == id);
        await Refused(HttpStatusCode.Unauthorized, api.CreateClient().PostAsJsonAsync("api/auth/login", new LoginRequestDto { UserName = user.UserName, Password = Password }));

        var settings = (await Admin.GetFromJsonAsync<AppSettingDto>("api/settings"))!;
        // Setting the limit to the current count of users in use leaves no free seat.
        settings.MaxUsersAllowed = settings.UsersInUse;
        await Send(Admin.PutAsJsonAsync("api/settings", settings));
        try
        {
            Assert.Contains("licence", await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/users",
                new SaveSystemUserDto { UserName = Unique("u"), Role = "Technician", Password = Password })));
            save.IsActive = true;
            // Reactivating the user would exceed the limit, yet an inactive user can still be
            // created, so inactive users do not take a seat.
            await Refused(HttpStatusCode.BadRequest, Admin.PutAsJsonAsync($"api/users/{id}", save));
            await Send(Admin.PostAsJsonAsync("api/users", new SaveSystemUserDto { UserName = Unique("u"), Role = "Technician", Password = Password, IsActive = false }));
        }
        finally
        {
            // Restores a high limit even when an assertion fails, so later tests can still add
            // users.
            settings.MaxUsersAllowed = 100;
            await Send(Admin.PutAsJsonAsync("api/settings", settings));
        }

        // After deletion the user returns 404.
        await Send(Admin.DeleteAsync($"api/users/{id}"));
        await Refused(HttpStatusCode.NotFound, Admin.GetAsync($"api/users/{id}"));
    }
}
