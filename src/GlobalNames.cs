/// <summary>
/// String constants grouped in nested structs: name prefixes, PlayerPrefs keys, the API path,
/// animator state and parameter names, and guild status values. Only the PlayerPrefs keys are
/// public; the rest are internal and visible only within the same assembly. GUIFrame uses matching
/// literals such as SHOW and CLOSING instead of these constants, so a change here does not reach
/// it.
/// </summary>
public class GlobalNames
{
    public struct Prefix
    {
        internal const string prefab = "pref_";
        internal const string sprite = "spr_";
        internal const string scene = "scene_";
    }

    public struct PlayerPrefs{
        public const string musicEnabled = "music_enabled";
        public const string soundEnabled = "sound_enabled";
    }

    public struct Server{
        internal const string API = "/api/";
    }

    public struct AnimatorStateName{
        internal const string opening = "OPENING";
        internal const string closing = "CLOSING";
    }

    public struct AnimatorParameter{
        internal const string show = "SHOW";
        internal const string speed = "SPEED";
        internal const string highlighted = "HIGHLIGHTED";
        internal const string normal = "NORMAL";
        internal const string disabled = "DISABLED";
        internal const string finished = "FINISHED";
        internal const string claim = "CLAIM";
    }

    public struct Guild
    {
        public struct Status
        {
            internal const string active = "active";
            internal const string invited = "invited";
            internal const string pending = "pending";
            internal const string none = "none";
        }
    }
}
