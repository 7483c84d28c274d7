/*
 * Role name constants; All lists both names for validation.
 */
namespace Infrastructure.Identity;

public static class Roles
{
    public const string Admin = "Admin";
    public const string Technician = "Technician";

    public static readonly string[] All = [Admin, Technician];
}
