/*
 * Cannon minigame timing events, the values an ITimingEventListener<CannonTimingEvent> receives;
 * members number from zero in the order listed.
 */
namespace TimingEvents
{
    public enum CannonTimingEvent
    {
        StartCharacterIntro,
        IntroFinished,
        OctopusReady,
        StartShooting,
        Shoot,
        ShootFinished,
        ReactionFinished,
        StartReload,
        QuickReloadTap,
        QuickReloadDrag,
        ReloadFinished,
        StartEating,
        EatingFinished,
        StartAngry,
        AngryFinished,
        Victory
    }
}
