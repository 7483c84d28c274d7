/*
 * Raised when sign-in, refresh or session lookup fails; the message says why.
 */
namespace Application.Exceptions;

public class AuthException(string message) : Exception(message);
