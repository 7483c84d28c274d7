/*
 * Signals rejected input; AuthService uses it to report Identity's errors as one message.
 */
namespace Application.Exceptions;

public class ValidationException(string message) : Exception(message);
