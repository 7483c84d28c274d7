namespace Core.Entities;

public class M_Area : MasterEntity { }

public class M_ServiceType : MasterEntity { }

public class M_IssueType : MasterEntity { }

public class M_ProductServiceItem : MasterEntity { }

public class M_ContractType : MasterEntity { }

/// <summary>How long one contract period runs, in months.</summary>
public class M_PeriodSpan : MasterEntity
{
    /// <summary>
    /// Defaults to 12, one year per period.
    /// </summary>
    public int Months { get; set; } = 12;
}
