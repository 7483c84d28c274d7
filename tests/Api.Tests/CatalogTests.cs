/*
 * Integration tests for master lists, service statuses, custom field definitions and
 * announcements, driven by the fixture's admin client. Technician clients check which endpoints
 * each role may reach.
 */
using System.Net;
using System.Net.Http.Json;
using Application.DTOs;
using static Api.Tests.ApiFactory;

namespace Api.Tests;

[Collection(ApiCollection.Name)]
public class CatalogTests(ApiFactory api)
{
    private HttpClient Admin => api.Admin;

    [Fact]
    public async Task Master_data_round_trips_and_refuses_duplicates_and_deletes_in_use()
    {
        var name = Unique("Span");
        var span = await Read<PeriodSpanDto>(Admin.PostAsJsonAsync("api/masters/period-spans", new { name, months = 6 }));
        Assert.Equal(6, (await Admin.GetFromJsonAsync<PeriodSpanDto>($"api/masters/period-spans/{span.Id}"))!.Months);

        // The same name in upper case is refused, so the duplicate check ignores case.
        await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/masters/period-spans", new { name = name.ToUpper(), months = 3 }));
        // get-or-create returns the existing span instead of adding a second one.
        Assert.Equal(span.Id, (await Read<PeriodSpanDto>(Admin.PostAsJsonAsync("api/masters/period-spans/get-or-create", new { name }))).Id);

        var areaName = Unique("Area");
        var areaId = await api.NewMasterAsync("areas", new { name = areaName });
        // Because the area name is unique, the search together with activeOnly must return exactly
        // this one area.
        var page = await Admin.GetFromJsonAsync<PagedResultDto<MasterDto>>($"api/masters/areas?search={areaName}&activeOnly=true");
        Assert.Equal(areaId, Assert.Single(page!.Items).Id);

        await Send(Admin.PostAsJsonAsync("api/customers", new CustomerDto { Name = Unique("Customer"), AreaId = areaId }));
        // An area used by a customer cannot be deleted. The unused period span can be deleted, and
        // afterwards it returns 404.
        await Refused(HttpStatusCode.BadRequest, Admin.DeleteAsync($"api/masters/areas/{areaId}"));
        await Send(Admin.DeleteAsync($"api/masters/period-spans/{span.Id}"));
        await Refused(HttpStatusCode.NotFound, Admin.GetAsync($"api/masters/period-spans/{span.Id}"));
    }

    [Fact]
    public async Task Service_statuses_offer_manual_and_technician_options_and_keep_system_ones()
    {
        var onSite = await Read<ServiceStatusDto>(Admin.PostAsJsonAsync("api/service-statuses",
            new ServiceStatusDto { Name = Unique("On site"), ShowTechnician = true, IsActive = true, SortOrder = 5 }));
        var hold = await Read<ServiceStatusDto>(Admin.PostAsJsonAsync("api/service-statuses",
            new ServiceStatusDto { Name = Unique("Hold"), IsActive = true, SortOrder = 6 }));

        var manual = await Admin.GetFromJsonAsync<List<ServiceStatusDto>>("api/service-statuses/manual-options");
        var technician = await Admin.GetFromJsonAsync<List<ServiceStatusDto>>("api/service-statuses/technician-options");
        // Intersect keeps the order of the manual list. Of ids 1 to 4 only 4 may appear, and it
        // must come before onSite, which must come before hold.
        Assert.Equal([4, onSite.Id, hold.Id], manual!.Select(x => x.Id).Intersect([1, 2, 3, 4, onSite.Id, hold.Id]));
        Assert.Contains(technician!, x => x.Id == onSite.Id);
        // Technician options hold only statuses with ShowTechnician set, and none of ids 1 to 4.
        Assert.DoesNotContain(technician!, x => x.Id == hold.Id || x.Id <= 4);

        // Status 4 cannot be renamed and status 1 cannot be deleted, while a status created here
        // can be deleted.
        await Refused(HttpStatusCode.BadRequest, Admin.PutAsJsonAsync("api/service-statuses/4", new ServiceStatusDto { Name = "Done" }));
        await Refused(HttpStatusCode.BadRequest, Admin.DeleteAsync("api/service-statuses/1"));
        await Send(Admin.DeleteAsync($"api/service-statuses/{hold.Id}"));
    }

    [Fact]
    public async Task Custom_field_key_is_built_from_the_display_name_and_dropdown_options_are_cleaned()
    {
        // The options contain padding, a case-only duplicate and blank lines.
        var field = await Read<CustomFieldDefinitionDto>(Admin.PostAsJsonAsync("api/custom-fields", new CustomFieldDefinitionDto
        {
            EntityName = "service", DisplayName = "2nd Port No.", FieldType = "Dropdown", Options = " A \nb\nB\n\n"
        }));
        // The entity name is normalised to "Service" and the type is lower-cased. The key is built
        // from the words of the display name. Options are trimmed, blank lines are dropped, and
        // "B" is dropped as a repeat of "b", so the first spelling is kept.
        Assert.Equal(("Service", "f2ndPortNo", "dropdown", "A\nb"), (field.EntityName, field.FieldKey, field.FieldType, field.Options));

        // A display name that differs only in case and punctuation produces a key that already
        // exists, so it is refused. A dropdown without options and an unknown entity are refused
        // as well.
        await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/custom-fields",
            new CustomFieldDefinitionDto { EntityName = "Service", DisplayName = "2nd port no", FieldType = "text" }));
        await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/custom-fields",
            new CustomFieldDefinitionDto { EntityName = "Service", DisplayName = "Choice", FieldType = "dropdown" }));
        await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/custom-fields",
            new CustomFieldDefinitionDto { EntityName = "Invoice", DisplayName = "Code", FieldType = "text" }));

        var listed = await Admin.GetFromJsonAsync<List<CustomFieldDefinitionDto>>("api/custom-fields?entityName=Service");
        Assert.Contains(listed!, x => x.Id == field.Id);
        await Send(Admin.DeleteAsync($"api/custom-fields/{field.Id}"));
    }

    [Fact]
    public async Task Announcements_catalog_and_active_only()
    {
        var shown = await Read<SystemAnnouncementDto>(Admin.PostAsJsonAsync("api/announcements",
            new SystemAnnouncementDto { Title = Unique("Shown"), Message = "Hello", IsActive = true }));
        var hidden = await Read<SystemAnnouncementDto>(Admin.PostAsJsonAsync("api/announcements",
            new SystemAnnouncementDto { Title = Unique("Hidden"), Message = "Later", IsActive = true }));
        // Deactivated through an update, so this announcement exists but is not active.
        hidden.IsActive = false;
        await Send(Admin.PutAsJsonAsync($"api/announcements/{hidden.Id}", hidden));
        // An announcement without a message is refused.
        await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/announcements", new SystemAnnouncementDto { Title = "No message" }));

        var all = await Admin.GetFromJsonAsync<List<SystemAnnouncementDto>>("api/announcements");
        var (_, technician) = await api.NewTechnicianAsync();
        var active = await technician.GetFromJsonAsync<List<SystemAnnouncementDto>>("api/announcements/active");
        // Announcements are stamped as created by the admin, shown as Administrator.
        Assert.Equal("Administrator", all!.Single(x => x.Id == shown.Id).CreatedBy);
        Assert.Contains(all!, x => x.Id == hidden.Id);
        Assert.Contains(active!, x => x.Id == shown.Id);
        Assert.DoesNotContain(active!, x => x.Id == hidden.Id);
        // Technicians can read only the active list, not the full catalogue.
        await Refused(HttpStatusCode.Forbidden, technician.GetAsync("api/announcements"));
        await Refused(HttpStatusCode.NotFound, Admin.DeleteAsync("api/announcements/999999"));
    }
}
