/*
 * Dollhouse transition duration, 1.5, equal to TourObjectConstants.TransactionDuration.
 */
namespace Core.TourModules.DollhouseModule
{
    public static class DollhouseModuleConstants
    {
        public const float TransactionDuration = 1.5f;
    }
}
