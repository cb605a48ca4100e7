namespace TalteLio.Domain.Model
{
    /// <summary>
    /// Names of rules every server holds, for Proxy.GetRule.
    /// </summary>
    public static class StaticRules
    {
        /// <summary>
        /// The rule of a new mapping row that has no source yet.
        /// </summary>
        public const string EmptyRuleId = "Empty";
    }
}
