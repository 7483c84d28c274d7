using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Persistence;

internal static class QueryExtensions
{
    /// <summary>Contains-style, case-insensitive match pattern for ILIKE with escape character \ (its own \, % and _ escaped); null when there is no search.</summary>
    public static string? SearchPattern(this PagedQuery query) =>
        string.IsNullOrWhiteSpace(query.Search) ? null : $"%{Regex.Replace(query.Search.Trim(), @"[\\%_]", @"\$0")}%";

    /// <summary>Sorts by the column that SortField names (a DTO property that the entity shares), else by the fallback.</summary>
    public static IQueryable<T> Sort<T>(this IQueryable<T> source, PagedQuery query,
        Expression<Func<T, object?>> fallback, bool fallbackDescending = false)
    {
        // Only scalar or string properties qualify, so navigation or collection names fall back.
        // The match ignores case, but the declared name is what reaches EF.
        var property = typeof(T).GetProperties().FirstOrDefault(x =>
            string.Equals(x.Name, query.SortField, StringComparison.OrdinalIgnoreCase)
            && (x.PropertyType.IsValueType || x.PropertyType == typeof(string)));

        // With no match, direction comes from fallbackDescending, not from query.IsDescending.
        if (property is null)
            return fallbackDescending ? source.OrderByDescending(fallback) : source.OrderBy(fallback);

        Expression<Func<T, object?>> key = x => EF.Property<object?>(x!, property.Name);
        return query.IsDescending ? source.OrderByDescending(key) : source.OrderBy(key);
    }

    /// <summary>One page, or every row when PageSize is -1.</summary>
    public static async Task<PagedList<T>> ToPagedAsync<T>(this IQueryable<T> source, PagedQuery query)
    {
        // Counted before paging, so TotalCount is the whole filtered set.
        var total = await source.CountAsync();
        if (query.PageSize != -1)
            source = source.Skip((Math.Max(query.PageNumber, 1) - 1) * query.PageSize).Take(query.PageSize);

        return new PagedList<T> { Items = await source.ToListAsync(), TotalCount = total };
    }

    public static Task InsertAsync<T>(this AppDbContext db, T entity) where T : class
    {
        db.Add(entity);
        return db.SaveChangesAsync();
    }

    public static Task RemoveAsync<T>(this AppDbContext db, T entity) where T : class
    {
        db.Remove(entity);
        return db.SaveChangesAsync();
    }

    /// <summary>Saves an entity that may have been read without tracking.</summary>
    public static Task SaveAsync<T>(this AppDbContext db, T entity) where T : class
    {
        // A detached entity is attached with every column marked modified. A tracked one saves
        // only its changed columns.
        if (db.Entry(entity).State == EntityState.Detached)
            db.Update(entity);
        return db.SaveChangesAsync();
    }
}
