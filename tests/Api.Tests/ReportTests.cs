/*
 * Seeds one customer with 26 contracts on a new product priced at 10, plus one service call. It
 * then checks the contract, service and product reports, first as JSON and then as Excel exports
 * read back with ClosedXML. The Workbook helper checks the export headers before it loads the
 * workbook.
 */
using System.Net.Http.Json;
using Application.DTOs;
using ClosedXML.Excel;
using Core.Models;
using Core.ValueObjects;
using static Api.Tests.ApiFactory;

namespace Api.Tests;

[Collection(ApiCollection.Name)]
public class ReportTests(ApiFactory api)
{
    private HttpClient Admin => api.Admin;

    [Fact]
    public async Task Reports_list_and_export_every_matching_row_as_a_workbook()
    {
        var customer = await api.NewCustomerAsync();
        var product = await api.NewMasterAsync("product-service-items");
        // Twenty-six is one more than the 25 items the JSON report returns, so it shows that the
        // list is paged while the export is not.
        for (var i = 0; i < 26; i++)
            await Send(Admin.PostAsJsonAsync("api/contracts", new ContractDto
            {
                CustomerId = customer.Id, StartDate = BusinessTime.Today, EndDate = BusinessTime.Today.AddYears(1), ProductServiceItemId = product, Price = 10
            }));
        var service = await api.NewServiceAsync(customer.Id);

        var page = await Admin.GetFromJsonAsync<PagedResultDto<ContractDto>>($"api/reports/contracts?customerId={customer.Id}");
        // The page holds 25 items, but TotalCount still reports all 26.
        Assert.Equal((25, 26), (page!.Items.Count(), page.TotalCount));
        using (var contracts = await Workbook($"api/reports/contracts/export?customerId={customer.Id}", "Contract_Report_"))
        {
            var sheet = contracts.Worksheet("Contract Report");
            // The export has 27 used rows: a header row plus all 26 contracts, and the header cell
            // in A1 reads "Contract No".
            Assert.Equal((27, "Contract No"), (sheet.LastRowUsed()!.RowNumber(), sheet.Cell(1, 1).GetString()));
            Assert.True(sheet.Cell(1, 1).Style.Font.Bold);
            // Column 7 of the first data row holds today's start date as a real date with the
            // dd-MMM-yyyy format.
            Assert.Equal((BusinessTime.Today, "dd-MMM-yyyy"), (sheet.Cell(2, 7).GetDateTime(), sheet.Cell(2, 7).Style.NumberFormat.Format));
        }

        var services = await Admin.GetFromJsonAsync<PagedResultDto<ServiceDto>>($"api/reports/services?customerId={customer.Id}");
        Assert.Equal(service.Id, Assert.Single(services!.Items).Id);
        using (var workbook = await Workbook($"api/reports/services/export?customerId={customer.Id}", "Service_Call_Report_"))
            Assert.Equal(service.ServiceNo, workbook.Worksheet(1).Cell(2, 1).GetString());

        var products = await Admin.GetFromJsonAsync<List<ProductReportRow>>("api/reports/products");
        var row = products!.Single(x => x.ProductServiceItemId == product);
        // 26 contracts at price 10 give 260; all run a year from today, so all count as active.
        Assert.Equal((26, 26, 260m), (row.TotalContracts, row.ActiveContracts, row.ContractValue));
        // A row with a null product id named "Unspecified" must exist and hold service calls.
        Assert.Contains(products!, x => x.ProductServiceItemId == null && x.ProductName == "Unspecified" && x.TotalServices > 0);
        var future = BusinessTime.Today.AddDays(1).ToString("yyyy-MM-dd");
        // A from-date of tomorrow leaves no rows at all, so products with nothing in range are
        // left out.
        Assert.Empty((await Admin.GetFromJsonAsync<List<ProductReportRow>>($"api/reports/products?from={future}"))!);
        using (var workbook = await Workbook("api/reports/products/export", "Product_Report_"))
            Assert.Equal(products!.Count + 1, workbook.Worksheet(1).LastRowUsed()!.RowNumber());
    }

    private async Task<XLWorkbook> Workbook(string url, string fileName)
    {
        var response = await Send(Admin.GetAsync(url));
        Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", response.Content.Headers.ContentType!.MediaType);
        // The Content-Disposition file name can be quoted, so the quotes are trimmed before the
        // prefix check.
        Assert.StartsWith(fileName, response.Content.Headers.ContentDisposition!.FileName!.Trim('"'));
        // The caller owns the returned workbook and disposes it with a using block.
        return new XLWorkbook(await response.Content.ReadAsStreamAsync());
    }
}
