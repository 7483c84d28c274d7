/*
 * A period span master row with its length in months, twelve by default.
 */
namespace Application.DTOs;

public class PeriodSpanDto : MasterDto
{
    public int Months { get; set; } = 12;
}
