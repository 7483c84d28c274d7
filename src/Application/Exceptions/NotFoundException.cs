/*
 * Signals that a requested record does not exist; carries only a message.
 */
namespace Application.Exceptions;

public class NotFoundException(string message) : Exception(message);
