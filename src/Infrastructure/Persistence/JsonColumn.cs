using System.Text.Json;

namespace Infrastructure.Persistence;

/// <summary>CustomFields dictionaries to and from their jsonb column; values come back as JsonElement.</summary>
internal static class JsonColumn
{
    public static string Serialize(Dictionary<string, object>? value) => JsonSerializer.Serialize(value);

    public static Dictionary<string, object>? Deserialize(string value) =>
        JsonSerializer.Deserialize<Dictionary<string, object>>(value);
}
