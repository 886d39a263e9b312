namespace Cyvelio.Licensing.CyvelioJwt
{
    /// <summary>
    /// Supplies the stable per-machine identifier that JWT tokens are bound to.
    /// </summary>
    public interface IMachineIdProvider
    {
        /// <summary>
        /// Returns the stable machine identifier for the current host.
        /// </summary>
        string GetMachineId();
    }
}
