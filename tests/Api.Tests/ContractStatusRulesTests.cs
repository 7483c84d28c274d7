/*
 * Unit tests of the contract status and date rules against a fixed today.
 */
using Application.Services;

namespace Api.Tests;

public class ContractStatusRulesTests
{
    private static readonly DateTime Today = new(2026, 6, 15);

    /// <summary>
    /// The cases are: start after today gives Upcoming; 31 days to the end gives Active; 30 days,
    /// or an end today, gives Expiring; an end before today gives Expired.
    /// </summary>
    [Theory]
    [InlineData("2026-06-16", "2027-06-15", ContractStatusRules.Upcoming)]
    [InlineData("2026-06-15", "2026-07-16", ContractStatusRules.Active)]
    [InlineData("2026-01-01", "2026-07-15", ContractStatusRules.Expiring)]
    [InlineData("2026-01-01", "2026-06-15", ContractStatusRules.Expiring)]
    [InlineData("2025-06-15", "2026-06-14", ContractStatusRules.Expired)]
    public void Status_turns_at_each_boundary(string start, string end, string expected)
    {
        Assert.Equal(expected, ContractStatusRules.GetStatus(DateTime.Parse(start), DateTime.Parse(end), Today));
    }

    /// <summary>
    /// Twelve months from the first of a month end on the last day of the month before the start
    /// month. An end 30 days from today gives 30 days to expire.
    /// </summary>
    [Fact]
    public void End_date_is_the_day_before_the_period_runs_out()
    {
        Assert.Equal(new DateTime(2027, 1, 31), ContractStatusRules.CalculateEndDate(new DateTime(2026, 2, 1), 12));
        Assert.Equal(30, ContractStatusRules.DaysToExpire(new DateTime(2026, 7, 15), Today));
    }
}
