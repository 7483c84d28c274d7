/*
 * Starts the web API. It binds regional options and sets the business time zone, registers the
 * application and infrastructure services, adds controllers with the exception filter and sets up
 * JWT bearer authentication from the Jwt section. Once the app is built, the database is
 * initialised before the pipeline runs, with authentication placed before authorization.
 */
using Api.Filters;
using Application.DependencyInjection;
using Application.Services;
using Core.ValueObjects;
using Infrastructure;
using Infrastructure.Identity;
using Infrastructure.Persistence;
using Microsoft.AspNetCore.Authentication.JwtBearer;

var builder = WebApplication.CreateBuilder(args);

var regional = builder.Configuration.GetSection(RegionalOptions.SectionName);
builder.Services.Configure<RegionalOptions>(regional);
// This is set once at startup from the same section bound above; if the section is missing, null
// is passed.
BusinessTime.Configure(regional.Get<RegionalOptions>()?.TimeZoneId);

builder.Services.AddApplication();
builder.Services.AddInfrastructure(builder.Configuration);
builder.Services.AddControllers(options =>
{
    options.Filters.Add<ApiExceptionFilter>();
    // Server-set fields such as ServiceDto.ServiceNo are not required of a request body.
    options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
});

var jwt = builder.Configuration.GetSection(JwtOptions.SectionName).Get<JwtOptions>() ?? new JwtOptions();
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options => options.TokenValidationParameters = new()
    {
        ValidIssuer = jwt.Issuer,
        ValidAudience = jwt.Audience,
        IssuerSigningKey = AuthService.SigningKey(jwt)
    });
builder.Services.AddAuthorization();

var app = builder.Build();
// Awaited before Run, so no request is served until it finishes.
await DbInitializer.InitializeAsync(app.Services);

app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();

public partial class Program;
