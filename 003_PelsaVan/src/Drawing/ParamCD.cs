namespace PelsaVan.Drawing
{
    /// <summary>
    /// Call depths handed to the Checker methods as skipTrace, so a failed check is reported
    /// against the right frame.
    /// </summary>
    internal static class ParamCD
    {
        /// <summary>The method that called the check, the same depth as the Checker default.</summary>
        public const int Caller = 1;
    }
}
