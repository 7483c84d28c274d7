namespace Core.Interfaces;

/// <summary>Mints the sequential numbers shown to operators on contracts and services.</summary>
public interface IDocumentNumberGenerator
{
    /// <summary>Takes the next number in the contracts sequence with AppSetting.ContractPrefix - e.g. "AMC-003".</summary>
    Task<string> NextContractNoAsync();

    /// <summary>Takes the next number in the services sequence with AppSetting.ServicePrefix - e.g. "SRV-001".</summary>
    Task<string> NextServiceNoAsync();
}
