namespace Dorsavia.Client.EntApi {

    /// <summary>
    /// License consumption mode.
    /// </summary>
    public enum ConsumptionMode {
        /// <summary>
        /// Cache is 0, so an unset ConsumptionMode defaults to Cache.
        /// </summary>
        Cache = 0,
        Checkout = 1,
    }
}
