/*
 * Hosts the API in-process against a PostgreSQL database named per fixture. On start it signs in
 * the seeded admin and raises the seat limit; on dispose it drops the database. The static helpers
 * wrap HTTP calls: Send asserts success, Read also deserialises the body, and Refused asserts a
 * given failure status and returns the body.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Application.DTOs;
using Application.DTOs.Auth;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;

namespace Api.Tests;

/// <summary>The program on a fresh PostgreSQL database of its own, dropped at the end; HTTP helpers.</summary>
public class ApiFactory : WebApplicationFactory<Program>, IAsyncLifetime
{
    public const string AdminPassword = "Admin@12345";
    public const string Password = "Tech@12345";

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, which is valid inside an unquoted
    /// identifier.
    /// </summary>
    private readonly string _database = $"fieldservice_test_{Guid.NewGuid():N}";
    private string ConnectionString => $"Host=localhost;Port=5432;Database={_database};Username=postgres;Password=postgres";

    public HttpClient Admin { get; private set; } = null!;

    /// <summary>
    /// Points the program's Default connection string at this fixture's database.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.UseSetting("ConnectionStrings:Default", ConnectionString);

    public async Task InitializeAsync()
    {
        // The first CreateClient starts the host. This admin client carries the bearer token for
        // every admin call in the tests.
        Admin = await SignInAsync("admin", AdminPassword);
        var settings = await Admin.GetFromJsonAsync<AppSettingDto>("api/settings");
        // The seat limit is raised so tests can create many technicians.
        settings!.MaxUsersAllowed = 100;
        await Send(Admin.PutAsJsonAsync("api/settings", settings));
    }

    async Task IAsyncLifetime.DisposeAsync()
    {
        // The host is disposed first and the pools are cleared so no connection stays open. The
        // drop runs from the "postgres" database, since PostgreSQL cannot drop the database a
        // session is connected to, and WITH (FORCE) ends any remaining sessions.
        await DisposeAsync();
        NpgsqlConnection.ClearAllPools();
        await using var connection = new NpgsqlConnection(ConnectionString.Replace(_database, "postgres"));
        await connection.OpenAsync();
        await new NpgsqlCommand($"DROP DATABASE IF EXISTS {_database} WITH (FORCE)", connection).ExecuteNonQueryAsync();
    }

    public async Task<HttpClient> SignInAsync(string userName, string password)
    {
        var client = CreateClient();
        var auth = await Read<AuthResponseDto>(client.PostAsJsonAsync("api/auth/login", new LoginRequestDto { UserName = userName, Password = password }));
        // As a default header, the token goes with every later request made from this client.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", auth.AccessToken);
        return client;
    }

    /// <summary>A new active technician: its id and a client signed in as it.</summary>
    public async Task<(string Id, HttpClient Client)> NewTechnicianAsync()
    {
        var user = await Read<SystemUserDto>(Admin.PostAsJsonAsync("api/users", new SaveSystemUserDto
        {
            UserName = Unique("tech"), FullName = Unique("Tech"), Role = "Technician", Password = Password
        }));
        return (user.Id, await SignInAsync(user.UserName, Password));
    }

    /// <summary>
    /// The default body is only a unique name; lists that need more fields pass their own body.
    /// </summary>
    public async Task<int> NewMasterAsync(string list, object? body = null) =>
        (await Read<MasterDto>(Admin.PostAsJsonAsync($"api/masters/{list}", body ?? new { name = Unique(list) }))).Id;

    public async Task<CustomerDto> NewCustomerAsync() =>
        await Read<CustomerDto>(Admin.PostAsJsonAsync("api/customers", new CustomerDto { Name = Unique("Customer") }));

    /// <summary>
    /// Each new service gets a new service type and a new issue type.
    /// </summary>
    public async Task<ServiceDto> NewServiceAsync(int customerId, string? technicianId = null) =>
        await Read<ServiceDto>(Admin.PostAsJsonAsync("api/services", new ServiceDto
        {
            CustomerId = customerId,
            ServiceTypeId = await NewMasterAsync("service-types"),
            IssueTypeId = await NewMasterAsync("issue-types"),
            TechnicianId = technicianId
        }));

    /// <summary>
    /// Unique("tech") keeps 4 + 9 = 13 characters: "tech-" followed by the first 8 hex digits of
    /// the GUID.
    /// </summary>
    public static string Unique(string prefix) => $"{prefix}-{Guid.NewGuid():N}"[..(prefix.Length + 9)];

    public static async Task<T> Read<T>(Task<HttpResponseMessage> request)
    {
        var response = await Send(request);
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    public static async Task<HttpResponseMessage> Send(Task<HttpResponseMessage> request)
    {
        var response = await request;
        // The failure message shows the status code and the response body.
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}: {await response.Content.ReadAsStringAsync()}");
        return response;
    }

    /// <summary>Asserts the status code and returns the { message } of an error.</summary>
    public static async Task<string> Refused(HttpStatusCode expected, Task<HttpResponseMessage> request)
    {
        var response = await request;
        Assert.Equal(expected, response.StatusCode);
        // The body is returned as raw text, not parsed; for 403 an empty string is returned
        // without reading the body.
        return response.StatusCode == HttpStatusCode.Forbidden ? "" : (await response.Content.ReadAsStringAsync());
    }
}

[CollectionDefinition(Name)]
public class ApiCollection : ICollectionFixture<ApiFactory>
{
    public const string Name = "api";
}
