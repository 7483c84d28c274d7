/*
 * One contract as the client sees and edits it, with the names of its customer, area, type, period
 * and product item carried beside their ids. Phone and email fields are checked by attributes from
 * Application.Validation.
 */
using Application.Validation;

namespace Application.DTOs;

public class ContractDto
{
    public int Id { get; set; }
    public string? ContractNo { get; set; }
    public int CustomerId { get; set; }
    public string? CustomerName { get; set; }
    public string? ContactPerson { get; set; }
    [OptionalPhone]
    public string? ContactNumber { get; set; }
    [OptionalPhone]
    public string? AltContactNumber { get; set; }
    [OptionalEmailAddress]
    public string? Email { get; set; }
    public string? Address { get; set; }
    public int? AreaId { get; set; }
    public string? AreaName { get; set; }
    public string? MapLocation { get; set; }
    public int? ContractTypeId { get; set; }
    public string? ContractTypeName { get; set; }
    public int? PeriodSpanId { get; set; }
    public string? PeriodSpanName { get; set; }
    /// <summary>
    /// With EndDate, this decides the Upcoming, Active, Expiring or Expired bucket; a null date
    /// matches none of those filters.
    /// </summary>
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int Quantity { get; set; } = 1;
    public int? ProductServiceItemId { get; set; }
    public string? ProductServiceItemName { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Summed per product item as ContractValue in the product report.
    /// </summary>
    public decimal Price { get; set; }
    public string? SerialNo { get; set; }
    public string? TermsAndConditions { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Above zero means money is still owed; zero or below counts as settled in the list filter.
    /// </summary>
    public decimal RemainingPayment { get; set; }
    public string? PaymentNote { get; set; }
    /// <summary>
    /// Values read back through JsonColumn arrive as JsonElement rather than plain CLR values.
    /// </summary>
    public Dictionary<string, object?>? CustomFields { get; set; }
    public string? Status { get; set; }
    public int? DaysToExpire { get; set; }
    public int ServiceCount { get; set; }
}
