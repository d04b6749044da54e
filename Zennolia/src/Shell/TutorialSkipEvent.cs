/*
 * A single tutorial skip event, LoadingDone, with value 0.
 */
namespace Shell
{
    public enum TutorialSkipEvent
    {
        LoadingDone,
    }
}
