/*
 * Returns the admin dashboard figures from the dashboard service in a single GET, for the Admin
 * role only.
 */
using Application.DTOs;
using Application.Services;
using Infrastructure.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Api.Controllers;

[ApiController]
[Route("api/dashboard")]
[Authorize(Roles = Roles.Admin)]
public class DashboardController(IDashboardService dashboard) : ControllerBase
{
    [HttpGet]
    public Task<AdminDashboardDto> Get() => dashboard.GetAdminDashboardAsync();
}
