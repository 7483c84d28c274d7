/*
 * Issues contract and service numbers by putting the cached settings prefix in front of the next
 * value of a PostgreSQL sequence.
 */
using Core.Interfaces;
using Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Services;

/// <summary>Numbers from two PostgreSQL sequences, with the prefixes of the AppSetting row.</summary>
public class DocumentNumberGenerator(AppDbContext db, IAppSettingsCache settings) : IDocumentNumberGenerator
{
    public async Task<string> NextContractNoAsync() =>
        (await settings.GetAsync()).ContractPrefix + await NextAsync(AppDbContext.Sequences.Contract);

    public async Task<string> NextServiceNoAsync() =>
        (await settings.GetAsync()).ServicePrefix + await NextAsync(AppDbContext.Sequences.Service);

    private async Task<string> NextAsync(string sequence)
    {
        // nextval advances the sequence even when the number is never used, so two calls never
        // share a value, although numbers may have gaps.
        var next = await db.Database.SqlQueryRaw<long>("SELECT nextval({0}::regclass) AS \"Value\"", sequence).SingleAsync();
        // Pads to at least three digits: 7 gives "007", while 1234 stays "1234".
        return next.ToString("000");
    }
}
