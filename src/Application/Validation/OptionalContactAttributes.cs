using System.ComponentModel.DataAnnotations;

namespace Application.Validation;

/// <summary>
/// Validates an e-mail address only when one is given: a null or blank value counts as valid,
/// anything else must pass <see cref="EmailAddressAttribute"/>.
/// </summary>
public class OptionalEmailAddressAttribute : ValidationAttribute
{
    private static readonly EmailAddressAttribute InnerValidator = new();

    public override bool IsValid(object? value)
    {
        // Null, blank or non-string values all count as valid; only a non-blank string is checked.
        if (value is not string text || string.IsNullOrWhiteSpace(text))
        {
            return true;
        }

        return InnerValidator.IsValid(text);
    }

    public override string FormatErrorMessage(string name) => $"The {name} field is not a valid e-mail address.";
}

/// <summary>
/// Same rule as the e-mail check: a null, blank or non-string value is valid, anything else must
/// pass PhoneAttribute.
/// </summary>
public class OptionalPhoneAttribute : ValidationAttribute
{
    private static readonly PhoneAttribute InnerValidator = new();

    public override bool IsValid(object? value)
    {
        if (value is not string text || string.IsNullOrWhiteSpace(text))
        {
            return true;
        }

        return InnerValidator.IsValid(text);
    }

    public override string FormatErrorMessage(string name) => $"The {name} field is not a valid phone number.";
}
