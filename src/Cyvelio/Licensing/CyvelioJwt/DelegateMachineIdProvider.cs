namespace Cyvelio.Licensing.CyvelioJwt;

/// <summary>Supplies the machine id from a delegate, such as MachineFingerprint.GetMachineId.</summary>
public sealed class DelegateMachineIdProvider : IMachineIdProvider
{
    private readonly Func<string?> _getMachineId;

    public DelegateMachineIdProvider(Func<string?> getMachineId)
    {
        _getMachineId = getMachineId;
    }

    public string GetMachineId() => _getMachineId();
}
