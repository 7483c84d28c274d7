/*
 * Maps the domain entities, the Identity tables and refresh tokens onto PostgreSQL. Model building
 * registers the master lists, the number sequences and the unique indexes, seeds the lifecycle
 * statuses and the single settings row, and stores custom fields as jsonb. It then walks every
 * entity in Customer's namespace plus RefreshToken to set date handling and foreign-key delete
 * rules. The walk comes last, so it sees every property and relationship set up above it.
 */
using Core.Constants;
using Core.Entities;
using Core.ValueObjects;
using Infrastructure.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Infrastructure.Persistence;

public class AppDbContext(DbContextOptions<AppDbContext> options) : IdentityDbContext<AppUser>(options)
{
    public DbSet<Customer> Customers => Set<Customer>();
    public DbSet<Contract> Contracts => Set<Contract>();
    public DbSet<Service> Services => Set<Service>();
    public DbSet<ServiceTimeline> ServiceTimelines => Set<ServiceTimeline>();
    public DbSet<M_ServiceStatus> ServiceStatuses => Set<M_ServiceStatus>();
    public DbSet<CustomFieldDefinition> CustomFieldDefinitions => Set<CustomFieldDefinition>();
    public DbSet<AppSetting> AppSettings => Set<AppSetting>();
    public DbSet<SystemAnnouncement> SystemAnnouncements => Set<SystemAnnouncement>();
    public DbSet<RefreshToken> RefreshTokens => Set<RefreshToken>();

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // Sets up the Identity tables first; the loop below leaves them alone, since they are
        // neither in Customer's namespace nor RefreshToken.
        base.OnModelCreating(builder);

        // These lists have no DbSet, so these calls are what put them in the model.
        builder.Entity<M_Area>();
        builder.Entity<M_ServiceType>();
        builder.Entity<M_IssueType>();
        builder.Entity<M_ProductServiceItem>();
        builder.Entity<M_ContractType>();
        builder.Entity<M_PeriodSpan>();

        // The two named sequences whose names are held in the nested Sequences class.
        builder.HasSequence<long>(Sequences.Contract);
        builder.HasSequence<long>(Sequences.Service);

        builder.Entity<Contract>().HasIndex(x => x.ContractNo).IsUnique();
        builder.Entity<Service>().HasIndex(x => x.ServiceNo).IsUnique();
        builder.Entity<ServiceTimeline>().HasOne(x => x.Service).WithMany().OnDelete(DeleteBehavior.Cascade);
        builder.Entity<RefreshToken>().HasIndex(x => x.TokenHash).IsUnique();
        // The settings id is never generated, so the seeded row keeps id 1.
        builder.Entity<AppSetting>().Property(x => x.Id).ValueGeneratedNever();

        // The lifecycle statuses are seeded with fixed ids; statuses added later start after them.
        builder.Entity<M_ServiceStatus>().Property(x => x.Id).HasIdentityOptions(startValue: 100);
        builder.Entity<M_ServiceStatus>().HasData(
            new M_ServiceStatus { Id = ServiceStatusIds.New, Name = "New", ColorCode = "#6c757d", IsActive = true, SortOrder = 1, IsSystem = true },
            new M_ServiceStatus { Id = ServiceStatusIds.Assigned, Name = "Assigned", ColorCode = "#0d6efd", IsActive = true, SortOrder = 2, IsSystem = true },
            new M_ServiceStatus { Id = ServiceStatusIds.Open, Name = "Open", ColorCode = "#fd7e14", IsActive = true, SortOrder = 3, IsSystem = true },
            new M_ServiceStatus { Id = ServiceStatusIds.Closed, Name = "Closed", ColorCode = "#198754", IsActive = true, SortOrder = 4, IsSystem = true });
        // Seeds the one settings row with id 1 and every other property at its default.
        builder.Entity<AppSetting>().HasData(new AppSetting { Id = 1 });

        // Compares dictionaries by their serialized JSON, so in-place edits to CustomFields count
        // as changes. The snapshot is a deep copy made by a serialize and deserialize round trip.
        var jsonComparer = new ValueComparer<Dictionary<string, object>?>(
            (a, b) => JsonColumn.Serialize(a) == JsonColumn.Serialize(b),
            v => JsonColumn.Serialize(v).GetHashCode(),
            v => JsonColumn.Deserialize(JsonColumn.Serialize(v)));
        // All three entities store CustomFields as jsonb through the same converter and comparer.
        builder.Entity<Customer>().Property(x => x.CustomFields).HasColumnType("jsonb")
            .HasConversion(v => JsonColumn.Serialize(v), v => JsonColumn.Deserialize(v), jsonComparer);
        builder.Entity<Contract>().Property(x => x.CustomFields).HasColumnType("jsonb")
            .HasConversion(v => JsonColumn.Serialize(v), v => JsonColumn.Deserialize(v), jsonComparer);
        builder.Entity<Service>().Property(x => x.CustomFields).HasColumnType("jsonb")
            .HasConversion(v => JsonColumn.Serialize(v), v => JsonColumn.Deserialize(v), jsonComparer);

        // Stamps are stored as UTC; a value without an offset is business wall-clock time.
        var utc = new ValueConverter<DateTime, DateTime>(
            v => BusinessTime.ToUtc(v), v => DateTime.SpecifyKind(v, DateTimeKind.Utc));

        foreach (var entity in builder.Model.GetEntityTypes().Where(x => x.ClrType.Namespace == typeof(Customer).Namespace
                     || x.ClrType == typeof(RefreshToken)))
        {
            foreach (var property in entity.GetProperties())
            {
                // Both nullable and non-nullable DateTime properties are covered, and each gets
                // either a date column or the UTC converter, never both.
                if (property.ClrType == typeof(DateTime) || property.ClrType == typeof(DateTime?))
                {
                    // Only Contract.StartDate, Contract.EndDate and Service.PlannedDate become
                    // date columns. Every other DateTime, such as RefreshToken.ExpiresAt, goes
                    // through BusinessTime.ToUtc on write and is read back with Kind Utc and no
                    // shift.
                    if (IsBusinessDate(entity.ClrType, property.Name))
                        property.SetColumnType("date");
                    else
                        property.SetValueConverter(utc);
                }
            }

            // Deletes are checked by the services ("in use"), so the database refuses instead of cascading.
            foreach (var foreignKey in entity.GetForeignKeys().Where(x => x.PrincipalEntityType.ClrType != typeof(Service)
                         && x.DeclaringEntityType.ClrType != typeof(RefreshToken)))
                foreignKey.DeleteBehavior = DeleteBehavior.Restrict;
        }
    }

    /// <summary>Calendar dates of the business (Kind Unspecified), as the services set them.</summary>
    private static bool IsBusinessDate(Type entity, string property) =>
        (entity == typeof(Contract) && property is nameof(Contract.StartDate) or nameof(Contract.EndDate))
        || (entity == typeof(Service) && property == nameof(Service.PlannedDate));

    /// <summary>
    /// Public, so code outside the context can name the same sequences.
    /// </summary>
    public static class Sequences
    {
        public const string Contract = "contract_numbers";
        public const string Service = "service_numbers";
    }
}
