namespace Application.Services;

/// <summary>One column of an export: the header to show and how to read it off a row.</summary>
public sealed record ExcelColumn<T>(string Header, Func<T, object?> Value, string? Format = null);
