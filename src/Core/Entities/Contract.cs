/*
 * A contract held by one customer: contact and site details, lookup ids for type, period and
 * product, start and end dates, price and the balance still owed, custom fields and audit stamps.
 * The navigation properties link it to its customer, its lookup records and the services raised
 * under it.
 */
namespace Core.Entities;

public class Contract
{
    public int Id { get; set; }
    /// <summary>
    /// Starts empty; IDocumentNumberGenerator.NextContractNoAsync mints values made of
    /// AppSetting.ContractPrefix plus the next sequence number.
    /// </summary>
    public string ContractNo { get; set; } = string.Empty;
    public int CustomerId { get; set; }

    public string? ContactPerson { get; set; }
    public string? ContactNumber { get; set; }
    public string? AltContactNumber { get; set; }
    public string? Email { get; set; }
    public string? Address { get; set; }
    public int? AreaId { get; set; }
    public string? MapLocation { get; set; }

    public int? ContractTypeId { get; set; }
    public int? PeriodSpanId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int Quantity { get; set; } = 1;
    public int? ProductServiceItemId { get; set; }
    public string? Description { get; set; }
    public decimal Price { get; set; }
    public string? SerialNo { get; set; }
    public string? TermsAndConditions { get; set; }
    public string? Notes { get; set; }

    /// <summary>Balance still owed under this contract.</summary>
    public decimal RemainingPayment { get; set; }
    public string? PaymentNote { get; set; }

    public Dictionary<string, object>? CustomFields { get; set; }

    public string? CreatedBy { get; set; }
    /// <summary>
    /// Defaults to the UTC clock, so it is stored in UTC; BusinessTime.DateOf turns it into a
    /// business calendar date.
    /// </summary>
    public DateTime CreatedDate { get; set; } = DateTime.UtcNow;
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedDate { get; set; }

    // Navigation
    public Customer Customer { get; set; } = null!;
    public M_Area? Area { get; set; }
    public M_ContractType? ContractType { get; set; }
    public M_PeriodSpan? PeriodSpan { get; set; }
    public M_ProductServiceItem? ProductServiceItem { get; set; }
    public ICollection<Service> Services { get; set; } = new List<Service>();
}
