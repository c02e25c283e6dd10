/*
 * Timing constants for the binocular module's alpha transitions.
 */
namespace Core.TourModules.BinocularModule
{
    public static class BinocularModuleConstants
    {
        private const float AlphaTransactionDurationRelative = .1f;
        
        public const float AlphaTransactionDuration = 0.15f;
        /// <summary>
        /// The 1.35 delay plus the 0.15 transition ends at 1.5, equal to
        /// TourObjectConstants.TransactionDuration.
        /// </summary>
        public const float AlphaTransaction01Delay = 1.35f;
    }
}
