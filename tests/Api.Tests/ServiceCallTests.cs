/*
 * Tests service calls over HTTP from two sides. The admin client drives assignment, manual status
 * changes, full updates, delete and the dashboard. A per-technician client drives the technician
 * portal. Each test builds its own customer, technician and service with ApiFactory helpers.
 * Status changes are checked through the service's StatusId and through its timeline events.
 */
using System.Net;
using System.Net.Http.Json;
using Application.DTOs;
using Core.Constants;
using Core.ValueObjects;
using static Api.Tests.ApiFactory;

namespace Api.Tests;

[Collection(ApiCollection.Name)]
public class ServiceCallTests(ApiFactory api)
{
    private HttpClient Admin => api.Admin;

    [Fact]
    public async Task Service_calls_are_assigned_moved_by_status_and_closed_with_a_timeline()
    {
        // The helper returns the new technician's id and an HttpClient acting as that technician,
        // and only the id is used here.
        var (technicianId, _) = await api.NewTechnicianAsync();
        var customer = await api.NewCustomerAsync();
        var service = await api.NewServiceAsync(customer.Id, technicianId);
        // A service created with a technician starts Assigned, and its timeline records Created
        // and then Assigned.
        Assert.Equal((ServiceStatusIds.Assigned, "Assigned"), (service.StatusId, service.StatusName));
        Assert.NotNull(service.TechnicianName);
        Assert.Equal(["Created", "Assigned"], (await Timeline(service.Id)).Select(x => x.EventType));

        // Status 4 is refused with a blank description, and status 3 is refused through the manual
        // endpoint even with a description, as is an unknown technician id.
        await Refused(HttpStatusCode.BadRequest, Admin.PutAsJsonAsync($"api/services/{service.Id}/status", new { statusId = 4, description = " " }));
        await Refused(HttpStatusCode.BadRequest, Admin.PutAsJsonAsync($"api/services/{service.Id}/status", new { statusId = 3, description = "open" }));
        await Refused(HttpStatusCode.BadRequest, Admin.PutAsJsonAsync($"api/services/{service.Id}/technician", new { technicianId = "nobody" }));

        // An empty AssignTechnicianDto unassigns the service, which drops it back to New.
        await Send(Admin.PutAsJsonAsync($"api/services/{service.Id}/technician", new AssignTechnicianDto()));
        Assert.Equal(ServiceStatusIds.New, (await Get(service.Id)).StatusId);

        // Status 4 with a description closes the service, stamps CloseDateTime, and adds a Closed
        // event carrying that description.
        await Send(Admin.PutAsJsonAsync($"api/services/{service.Id}/status", new { statusId = 4, description = "Fixed by phone" }));
        var closed = await Get(service.Id);
        Assert.Equal(ServiceStatusIds.Closed, closed.StatusId);
        Assert.NotNull(closed.CloseDateTime);
        Assert.Equal(("Closed", "Fixed by phone"), (await Timeline(service.Id)).Select(x => (x.EventType, x.Description)).Last());
        // A closed service can no longer be reassigned.
        await Refused(HttpStatusCode.BadRequest, Admin.PutAsJsonAsync($"api/services/{service.Id}/technician", new { technicianId }));

        var open = await Admin.GetFromJsonAsync<PagedResultDto<ServiceDto>>($"api/services?customerId={customer.Id}&statusGroup=open");
        Assert.Empty(open!.Items);
        await Send(Admin.DeleteAsync($"api/services/{service.Id}"));
        // After the delete, even the timeline route returns 404.
        await Refused(HttpStatusCode.NotFound, Admin.GetAsync($"api/services/{service.Id}/timeline"));
    }

    [Fact]
    public async Task Service_update_keeps_times_in_order_and_counts_the_call_time()
    {
        var service = await api.NewServiceAsync((await api.NewCustomerAsync()).Id);
        // The +05:30 offset is explicit; close is 95 minutes after check-in, so TotalCallMinutes
        // is expected to be 95.
        var checkIn = new DateTimeOffset(2026, 3, 2, 10, 0, 0, TimeSpan.FromHours(5.5));
        // An anonymous object stands in for the update DTO so the same payload can be copied below
        // with a changed closeDateTime.
        var update = new
        {
            service.CustomerId, service.ServiceTypeId, service.IssueTypeId, plannedDate = "2026-03-02",
            statusId = 4, statusDescription = "done", checkInDateTime = checkIn, closeDateTime = checkIn.AddMinutes(95)
        };
        await Send(Admin.PutAsJsonAsync($"api/services/{service.Id}", update));
        var saved = await Get(service.Id);
        Assert.Equal((95, new DateTime(2026, 3, 2)), (saved.TotalCallMinutes, saved.PlannedDate));

        // A close time one minute before check-in is refused.
        await Refused(HttpStatusCode.BadRequest, Admin.PutAsJsonAsync($"api/services/{service.Id}",
            update with { closeDateTime = checkIn.AddMinutes(-1) }));
    }

    [Fact]
    public async Task Technician_portal_accepts_checks_in_and_closes_only_its_own_services()
    {
        var (technicianId, technician) = await api.NewTechnicianAsync();
        var (otherId, _) = await api.NewTechnicianAsync();
        var customer = await api.NewCustomerAsync();
        var service = await api.NewServiceAsync(customer.Id, technicianId);
        var others = await api.NewServiceAsync(customer.Id, otherId);
        var url = $"api/technician/services/{service.Id}";

        // Another technician's service reads as 404 rather than 403, and the admin service list is
        // forbidden to a technician.
        await Refused(HttpStatusCode.NotFound, technician.GetAsync($"api/technician/services/{others.Id}"));
        await Refused(HttpStatusCode.Forbidden, technician.GetAsync("api/services"));
        // A check-in before the service is accepted is refused.
        await Refused(HttpStatusCode.BadRequest, technician.PostAsync($"{url}/check-in", null));
        // The technician is brand new, so only this one service counts as Assigned on the
        // dashboard.
        Assert.Equal(1, (await technician.GetFromJsonAsync<TechnicianDashboardDto>("api/technician/dashboard"))!.Assigned);

        await Send(technician.PostAsync($"{url}/accept", null));
        Assert.Equal(ServiceStatusIds.Open, (await technician.GetFromJsonAsync<ServiceDto>(url))!.StatusId);
        // Before check-in, closing is refused even with a resolution, and the technician may not
        // set status 4 directly.
        await Refused(HttpStatusCode.BadRequest, technician.PostAsJsonAsync($"{url}/close", new TechnicianServiceUpdateDto { FinalResolution = "Fixed" }));
        await Refused(HttpStatusCode.BadRequest, technician.PutAsJsonAsync($"{url}/status", new { statusId = 4, description = "done" }));

        await Send(technician.PostAsync($"{url}/check-in", null));
        // After check-in, closing is still refused until a FinalResolution has been saved by the
        // PUT that follows.
        await Refused(HttpStatusCode.BadRequest, technician.PostAsync($"{url}/close", null));
        await Send(technician.PutAsJsonAsync(url, new TechnicianServiceUpdateDto { FinalResolution = "Replaced belt" }));
        await Send(technician.PostAsync($"{url}/close", null));

        var closed = await technician.GetFromJsonAsync<ServiceDto>(url);
        Assert.Equal((ServiceStatusIds.Closed, "Replaced belt"), (closed!.StatusId, closed.FinalResolution));
        var events = (await technician.GetFromJsonAsync<List<ServiceTimelineDto>>($"{url}/timeline"))!.Select(x => x.EventType);
        // The last three timeline events must be Accepted, CheckedIn and Closed, in that order.
        Assert.Equal(["Accepted", "CheckedIn", "Closed"], events.TakeLast(3));
        // The closed group lists only this technician's own closed service.
        var mine = await technician.GetFromJsonAsync<PagedResultDto<ServiceDto>>("api/technician/services?statusGroup=closed");
        Assert.Equal(service.Id, Assert.Single(mine!.Items).Id);
    }

    [Fact]
    public async Task Admin_dashboard_counts_customers_open_unassigned_planned_and_closed_work()
    {
        // The dashboard is shared by every test, so the checks compare each count against this
        // snapshot.
        var before = (await Admin.GetFromJsonAsync<AdminDashboardDto>("api/dashboard"))!;
        var customer = await api.NewCustomerAsync();
        // This service has no technician, so it counts as open and unassigned, and its full PUT
        // with today's PlannedDate makes it count for today.
        var service = await api.NewServiceAsync(customer.Id);
        service.PlannedDate = BusinessTime.Today;
        await Send(Admin.PutAsJsonAsync($"api/services/{service.Id}", service));
        var closed = await api.NewServiceAsync(customer.Id);
        // The second service is closed at once, so it adds to ClosedThisMonth but not to
        // OpenServices.
        await Send(Admin.PutAsJsonAsync($"api/services/{closed.Id}/status", new { statusId = 4, description = "done" }));

        var after = (await Admin.GetFromJsonAsync<AdminDashboardDto>("api/dashboard"))!;
        Assert.Equal((before.TotalCustomers + 1, before.OpenServices + 1, before.UnassignedServices + 1, before.PlannedToday + 1, before.ClosedThisMonth + 1),
            (after.TotalCustomers, after.OpenServices, after.UnassignedServices, after.PlannedToday, after.ClosedThisMonth));
        // The service created and changed last must head RecentServices.
        Assert.Equal(closed.Id, after.RecentServices.First().Id);
    }

    private Task<ServiceDto> Get(int id) => Admin.GetFromJsonAsync<ServiceDto>($"api/services/{id}")!;

    private async Task<List<ServiceTimelineDto>> Timeline(int id) =>
        (await Admin.GetFromJsonAsync<List<ServiceTimelineDto>>($"api/services/{id}/timeline"))!;
}
