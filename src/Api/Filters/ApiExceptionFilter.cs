/*
 * Turns the three known service exception types into JSON error responses while MVC handles
 * exceptions.
 */
using Application.Exceptions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Api.Filters;

/// <summary>The services' exceptions as status codes, each with { "message": ... }.</summary>
public class ApiExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        var status = context.Exception switch
        {
            ValidationException => StatusCodes.Status400BadRequest,
            NotFoundException => StatusCodes.Status404NotFound,
            AuthException => StatusCodes.Status401Unauthorized,
            _ => 0
        };
        // Zero marks an unmapped exception; leaving it unhandled lets it carry on past this
        // filter.
        if (status == 0)
            return;

        context.Result = new ObjectResult(new { message = context.Exception.Message }) { StatusCode = status };
        context.ExceptionHandled = true;
    }
}
