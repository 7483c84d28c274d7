/*
 * A customer as the client sees and edits it, with custom fields and counts of linked contracts
 * and services; phone and email fields are checked by attributes from Application.Validation.
 */
using Application.Validation;

namespace Application.DTOs;

public class CustomerDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? ContactPerson { get; set; }
    public string? PrimaryContactPerson { get; set; }
    [OptionalPhone]
    public string? Phone { get; set; }
    [OptionalPhone]
    public string? AltPhone { get; set; }
    public string? Website { get; set; }
    [OptionalEmailAddress]
    public string? Email { get; set; }
    public string? AddressLine1 { get; set; }
    public int? AreaId { get; set; }
    public string? MapLocation { get; set; }
    /// <summary>
    /// PAN and GSTIN are matched by the customer list search but not by the lookup search.
    /// </summary>
    public string? PAN { get; set; }
    public string? GSTIN { get; set; }
    /// <summary>
    /// Inactive customers are left out of LookupAsync results.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public Dictionary<string, object?>? CustomFields { get; set; }
    public int ContractCount { get; set; }
    public int ServiceCount { get; set; }
}
