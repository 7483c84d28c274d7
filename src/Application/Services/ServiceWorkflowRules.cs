/*
 * Holds static rules that move a Service between statuses and keep its assignment, acceptance and
 * close times consistent. The methods change the passed entity and throw ValidationException when
 * a rule is broken, but they never save. Callers persist the entity and record timeline entries
 * themselves.
 */
using Application.Exceptions;
using Core.Constants;
using Core.Entities;

namespace Application.Services;

public static class ServiceWorkflowRules
{
    public static bool IsClosed(Service service) => service.StatusId == ServiceStatusIds.Closed;

    /// <summary>
    /// Any status other than New or Assigned counts as accepted, including Closed.
    /// </summary>
    public static bool IsAccepted(Service service) =>
        service.StatusId is not ServiceStatusIds.New and not ServiceStatusIds.Assigned;

    public static void ApplyTechnician(Service service, string? technicianId, DateTime nowUtc)
    {
        // Blank input means unassign. Trimming makes " abc " and "abc" compare equal.
        string? newTechnicianId = string.IsNullOrWhiteSpace(technicianId) ? null : technicianId.Trim();

        if (string.Equals(service.TechnicianId, newTechnicianId))
        {
            // When nothing changes, the dates and status are left untouched.
            return;
        }

        service.TechnicianId = newTechnicianId;
        // Any change of technician voids the earlier acceptance, including a handover to another
        // technician.
        service.AcceptedDateTime = null;

        if (newTechnicianId is null)
        {
            service.AssignedDateTime = null;
            // Unassigning drops an Assigned or Open service back to New. Later statuses keep their
            // value.
            if (service.StatusId is ServiceStatusIds.Assigned or ServiceStatusIds.Open)
            {
                service.StatusId = ServiceStatusIds.New;
            }
        }
        else
        {
            service.AssignedDateTime = nowUtc;
            // The range covers every status id from 0 up to Open's id. So reassigning an Open
            // service returns it to Assigned, and the new technician must accept it again.
            if (service.StatusId is >= 0 and <= ServiceStatusIds.Open)
            {
                service.StatusId = ServiceStatusIds.Assigned;
            }
        }
    }

    public static void ApplyManualStatus(Service service, M_ServiceStatus status, DateTime nowUtc)
    {
        if (ServiceStatusIds.WorkflowOnly.Contains(status.Id))
        {
            throw new ValidationException($"'{status.Name}' is set by the system and cannot be selected.");
        }

        // An inactive status is refused only when it would be newly set, so re-saving a service
        // already in that status still works.
        if (!status.IsActive && service.StatusId != status.Id)
        {
            throw new ValidationException($"Status '{status.Name}' is inactive.");
        }

        service.StatusId = status.Id;

        if (status.Id == ServiceStatusIds.Closed)
        {
            // ??= keeps the first close time when an already closed service is saved as Closed
            // again. Any other status clears the close time, which reopens the service.
            service.CloseDateTime ??= nowUtc;
        }
        else
        {
            service.CloseDateTime = null;
        }
    }

    public static int InitialStatus(string? technicianId) =>
        string.IsNullOrWhiteSpace(technicianId) ? ServiceStatusIds.New : ServiceStatusIds.Assigned;

    public static void EnsureTimesValid(Service service)
    {
        // The check runs only when both times are present.
        if (service.CheckInDateTime is not null
            && service.CloseDateTime is not null
            && service.CloseDateTime < service.CheckInDateTime)
        {
            throw new ValidationException("Close date time cannot be before the site check-in date time.");
        }
    }
}
