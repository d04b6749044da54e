/*
 * Events sent through the shell, grouped by blank lines into boot, sound, mission, dogfight, test
 * and consent, and tutorial. Values are implicit, so inserting a member renumbers every later one.
 */
namespace Shell
{
    public enum ShellEvent
    {
        PreferenceDidChange,
        SplashDidFinish,
        ServiceStartProgress,
        ServiceDidStart,
        AllServicesStartProgress,
        AllServicesDidStart,
        BootDidFinish,
        ServiceTierStatusMessageChanged,

        SoundEvent,

        PlayMission,
        MissionComplete,
        MissionFail,
        MissionDisconnected,

        PlayDogfight,
        DogfightComplete,
        DogfightFail,
        DogfightResult,
        DogfightError,

        TestLoadout,
        KochavaConsentStatusChange,

        TutorialStart,
        TutorialEnd,
        TutorialSkipped,
    }
}
