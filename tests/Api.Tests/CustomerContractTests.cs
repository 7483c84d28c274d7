/*
 * Drives the customer and contract endpoints over HTTP with the admin client from the shared
 * ApiFactory fixture. Customers are checked for input normalization, custom field round-trips,
 * contract counts, lookup and refusals. Contracts are checked for derived numbers, end dates and
 * statuses, summary totals and filters. Because the fixture and its data are shared across the
 * collection, the tests filter by freshly created names or customer ids, or compare before and
 * after snapshots, instead of asserting absolute totals.
 */
using System.Net;
using System.Net.Http.Json;
using Application.DTOs;
using Application.Services;
using Core.ValueObjects;
using static Api.Tests.ApiFactory;

namespace Api.Tests;

[Collection(ApiCollection.Name)]
public class CustomerContractTests(ApiFactory api)
{
    private HttpClient Admin => api.Admin;

    [Fact]
    public async Task Customers_keep_custom_values_count_their_links_and_refuse_a_linked_delete()
    {
        // The server assigns the FieldKey of a new number field for the Customer entity, and the
        // customer's CustomFields dictionary must be keyed by that value.
        var key = (await Read<CustomFieldDefinitionDto>(Admin.PostAsJsonAsync("api/custom-fields",
            new CustomFieldDefinitionDto { EntityName = "Customer", DisplayName = Unique("Floors"), FieldType = "number" }))).FieldKey!;
        var name = Unique("Customer");
        var customer = await Read<CustomerDto>(Admin.PostAsJsonAsync("api/customers", new CustomerDto
        {
            Name = name, Email = "Desk@Example.com", PAN = "abcde1234f", CustomFields = new() { [key] = "12" }
        }));
        Assert.Equal(("desk@example.com", "ABCDE1234F", "12"), (customer.Email, customer.PAN, customer.CustomFields![key]!.ToString()));

        // A single contract whose start equals its end is enough to raise ContractCount to 1, and
        // it also gives the later delete a linked record.
        await Send(Admin.PostAsJsonAsync("api/contracts", new ContractDto { CustomerId = customer.Id, StartDate = BusinessTime.Today, EndDate = BusinessTime.Today }));
        var page = await Admin.GetFromJsonAsync<PagedResultDto<CustomerDto>>($"api/customers?search={name}");
        Assert.Equal(1, Assert.Single(page!.Items).ContractCount);
        // The lookup search uses only the last five characters of the name and must still find
        // exactly this customer.
        var lookup = await Admin.GetFromJsonAsync<List<LookupItemDto>>($"api/customers/lookup?search={name[^5..]}");
        Assert.Equal(customer.Id, Assert.Single(lookup!).Id);

        // The delete is refused because a contract still points at the customer.
        await Refused(HttpStatusCode.BadRequest, Admin.DeleteAsync($"api/customers/{customer.Id}"));
        // Reusing the name in lower case is refused, so duplicate names are detected regardless of
        // case.
        await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/customers", new CustomerDto { Name = name.ToLower() }));
        await Refused(HttpStatusCode.NotFound, Admin.GetAsync("api/customers/999999"));
    }

    /// <summary>
    /// Each row breaks one field: a PAN one letter short, a PAN ending in a digit, a GSTIN one
    /// character short, and a GSTIN whose first character is a letter.
    /// </summary>
    [Theory]
    [InlineData("ABCD1234F", null)]
    [InlineData("ABCDE12345", null)]
    [InlineData(null, "27ABCDE1234F1Z")]
    [InlineData(null, "A7ABCDE1234F1Z5")]
    public async Task Customer_PAN_and_GSTIN_formats_are_checked(string? pan, string? gstin)
    {
        var message = await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/customers",
            new CustomerDto { Name = Unique("Customer"), PAN = pan, GSTIN = gstin }));
        // The error text must name the failing field, and a null pan marks the GSTIN rows.
        Assert.Contains(pan is null ? "GSTIN" : "PAN", message);
    }

    [Fact]
    public async Task Customer_contact_fields_are_validated_by_their_attributes()
    {
        // Both requests carry a unique name, so only the malformed email or phone can cause the
        // 400.
        await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/customers", new CustomerDto { Name = Unique("C"), Email = "not-an-email" }));
        await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/customers", new CustomerDto { Name = Unique("C"), Phone = "call me" }));
    }

    [Fact]
    public async Task Contracts_take_a_number_an_end_date_from_the_period_span_a_status_and_a_summary()
    {
        // The expected contract number pattern is built from the configured prefix rather than a
        // literal.
        var prefix = (await Admin.GetFromJsonAsync<AppSettingDto>("api/settings"))!.ContractPrefix;
        var customer = await api.NewCustomerAsync();
        // No EndDate is sent with the contract, so the server must derive it from this 12-month
        // span.
        var spanId = await api.NewMasterAsync("period-spans", new { name = Unique("Span"), months = 12 });
        var before = await Admin.GetFromJsonAsync<ContractSummaryDto>("api/contracts/summary");

        // A start 11 months back plus 12 months leaves about one month to run, which the test
        // expects to be reported as Expiring.
        var start = BusinessTime.Today.AddMonths(-11);
        var contract = await Read<ContractDto>(Admin.PostAsJsonAsync("api/contracts", new ContractDto
        {
            CustomerId = customer.Id, StartDate = start, PeriodSpanId = spanId, Price = 500, RemainingPayment = 120, SerialNo = Unique("SN")
        }));
        // The number must be the prefix followed by at least three digits.
        Assert.Matches($"^{prefix}\\d{{3,}}$", contract.ContractNo);
        Assert.Equal(ContractStatusRules.CalculateEndDate(start, 12), contract.EndDate);
        Assert.Equal((ContractStatusRules.Expiring, customer.Name), (contract.Status, contract.CustomerName));

        var after = await Admin.GetFromJsonAsync<ContractSummaryDto>("api/contracts/summary");
        // Only Expiring rises by one and RemainingPayment by 120, while the other counts stay the
        // same and Price 500 plays no part.
        Assert.Equal((before!.Active, before.Expiring + 1, before.Expired, before.Upcoming, before.RemainingPayment + 120),
            (after!.Active, after.Expiring, after.Expired, after.Upcoming, after.RemainingPayment));

        var expiring = await Admin.GetFromJsonAsync<PagedResultDto<ContractDto>>($"api/contracts?customerId={customer.Id}&status=expiring");
        Assert.Equal(contract.Id, Assert.Single(expiring!.Items).Id);
        // The contract is Expiring, so the Active filter for this customer returns nothing.
        var active = await Admin.GetFromJsonAsync<PagedResultDto<ContractDto>>($"api/contracts?customerId={customer.Id}&status=Active");
        Assert.Empty(active!.Items);
        Assert.Single((await Admin.GetFromJsonAsync<List<ContractDto>>($"api/customers/{customer.Id}/contracts"))!);
    }

    [Fact]
    public async Task Contracts_refuse_bad_dates_and_a_reused_serial_number()
    {
        var customer = await api.NewCustomerAsync();
        var serial = Unique("SN");
        // The first contract runs 40 days, and its serial is reused in lower case below.
        var first = await Read<ContractDto>(Admin.PostAsJsonAsync("api/contracts",
            new ContractDto { CustomerId = customer.Id, StartDate = BusinessTime.Today, EndDate = BusinessTime.Today.AddDays(40), SerialNo = serial }));

        // A serial that differs only in case counts as reused.
        await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/contracts",
            new ContractDto { CustomerId = customer.Id, StartDate = BusinessTime.Today, EndDate = BusinessTime.Today, SerialNo = serial.ToLower() }));
        await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/contracts",
            new ContractDto { CustomerId = customer.Id, StartDate = BusinessTime.Today, EndDate = BusinessTime.Today.AddDays(-1) }));
        // Neither EndDate nor PeriodSpanId is given, so no end date can be found and the request
        // is refused.
        await Refused(HttpStatusCode.BadRequest, Admin.PostAsJsonAsync("api/contracts",
            new ContractDto { CustomerId = customer.Id, StartDate = BusinessTime.Today }));

        // The whole DTO read back from the create is sent in the PUT, so only Notes changes, and a
        // contract ending 40 days out must still read Active.
        first.Notes = "renewed";
        await Send(Admin.PutAsJsonAsync($"api/contracts/{first.Id}", first));
        Assert.Equal(ContractStatusRules.Active, (await Admin.GetFromJsonAsync<ContractDto>($"api/contracts/{first.Id}"))!.Status);
    }
}
