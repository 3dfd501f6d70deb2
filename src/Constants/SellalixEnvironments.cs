namespace DraraRel.Configuration.Constants
{
    /// <summary>
    /// Environment names; every whitelabel name ends with <see cref="WhitelabelSuffix"/>.
    /// </summary>
    public static class SellalixEnvironments
    {
        public const string WhitelabelSuffix = "Whitelabel";

        public const string Production = "Production";

        public const string ProductionWhitelabel = Production + WhitelabelSuffix;

        public const string StagingWhitelabel = "Staging" + WhitelabelSuffix;

        public const string DevelopmentWhitelabel = "Development" + WhitelabelSuffix;
    }
}
