/*
 * Contract counts per status bucket and the total remaining payment.
 */
namespace Application.DTOs;

public class ContractSummaryDto
{
    public int Active { get; set; }
    public int Expiring { get; set; }
    public int Expired { get; set; }
    public int Upcoming { get; set; }
    public decimal RemainingPayment { get; set; }
}
