/*
 * Unit-tests the static ServiceWorkflowRules methods directly on Service entities, with no HTTP or
 * database. A fixed UTC Now makes the time stamps exact. The tests cover how assigning a
 * technician moves the status, which statuses may be set by hand, how closing stamps the close
 * time, and the check that close may not come before check-in.
 */
using Application.Exceptions;
using Application.Services;
using Core.Constants;
using Core.Entities;

namespace Api.Tests;

public class ServiceWorkflowRulesTests
{
    /// <summary>
    /// A fixed instant lets each stamped time be compared for exact equality.
    /// </summary>
    private static readonly DateTime Now = new(2026, 6, 15, 10, 0, 0, DateTimeKind.Utc);

    [Theory]
    [InlineData(ServiceStatusIds.New)]
    [InlineData(ServiceStatusIds.Assigned)]
    [InlineData(ServiceStatusIds.Open)]
    public void Assigning_moves_an_unclosed_service_to_Assigned_and_unassigning_back_to_New(int statusId)
    {
        // AcceptedDateTime starts set so the test can show that assigning clears it, and the
        // technician id " tech " is stored trimmed.
        var service = new Service { StatusId = statusId, TechnicianId = statusId == ServiceStatusIds.New ? null : "old", AcceptedDateTime = Now };

        ServiceWorkflowRules.ApplyTechnician(service, " tech ", Now);
        Assert.Equal(("tech", ServiceStatusIds.Assigned, (DateTime?)Now, (DateTime?)null),
            (service.TechnicianId, service.StatusId, service.AssignedDateTime, service.AcceptedDateTime));

        // Unassigning with null clears the technician and AssignedDateTime and returns the status
        // to New.
        ServiceWorkflowRules.ApplyTechnician(service, null, Now);
        Assert.Equal((null, ServiceStatusIds.New, (DateTime?)null), (service.TechnicianId, service.StatusId, service.AssignedDateTime));
    }

    [Fact]
    public void Assigning_keeps_a_manual_status()
    {
        // Status 7 is outside the assignment workflow, so assigning and unassigning leave it
        // unchanged.
        var service = new Service { StatusId = 7 };
        ServiceWorkflowRules.ApplyTechnician(service, "tech", Now);
        ServiceWorkflowRules.ApplyTechnician(service, null, Now);
        Assert.Equal(7, service.StatusId);
        Assert.Equal(ServiceStatusIds.Assigned, ServiceWorkflowRules.InitialStatus("tech"));
        // A whitespace-only technician counts as none when the starting status is chosen.
        Assert.Equal(ServiceStatusIds.New, ServiceWorkflowRules.InitialStatus(" "));
    }

    [Fact]
    public void Manual_status_refuses_workflow_and_inactive_statuses()
    {
        var service = new Service { StatusId = ServiceStatusIds.Open };

        // Assigned is a workflow status and cannot be set by hand, and an inactive status is
        // refused too.
        Assert.Throws<ValidationException>(() => ServiceWorkflowRules.ApplyManualStatus(service,
            new M_ServiceStatus { Id = ServiceStatusIds.Assigned, Name = "Assigned" }, Now));
        Assert.Throws<ValidationException>(() => ServiceWorkflowRules.ApplyManualStatus(service,
            new M_ServiceStatus { Id = 5, Name = "On Hold", IsActive = false }, Now));
        // The failed attempts leave the service Open.
        Assert.Equal(ServiceStatusIds.Open, service.StatusId);
    }

    [Fact]
    public void Closing_stamps_the_close_time_and_reopening_clears_it()
    {
        var service = new Service { StatusId = ServiceStatusIds.Open };

        // Closing stamps CloseDateTime with the given time, and moving to any other status, here
        // 5, clears it again.
        ServiceWorkflowRules.ApplyManualStatus(service, new M_ServiceStatus { Id = ServiceStatusIds.Closed, Name = "Closed" }, Now);
        Assert.Equal(Now, service.CloseDateTime);
        Assert.True(ServiceWorkflowRules.IsClosed(service));

        ServiceWorkflowRules.ApplyManualStatus(service, new M_ServiceStatus { Id = 5, Name = "On Hold" }, Now);
        Assert.Null(service.CloseDateTime);
    }

    [Fact]
    public void Close_before_check_in_is_refused()
    {
        // A close one minute before check-in throws, while a close equal to check-in passes.
        var service = new Service { CheckInDateTime = Now, CloseDateTime = Now.AddMinutes(-1) };
        Assert.Throws<ValidationException>(() => ServiceWorkflowRules.EnsureTimesValid(service));

        service.CloseDateTime = Now;
        ServiceWorkflowRules.EnsureTimesValid(service);
    }
}
