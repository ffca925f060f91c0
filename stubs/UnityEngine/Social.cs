// Stand-in for the Unity engine: Social and its platform interfaces; by default a local player who is not signed in.
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ShowAchievementsUI();
    }

    sealed class LocalPlatform : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser => this;
        public bool authenticated => false;
        public void ShowAchievementsUI() => Debug.Log("Achievements");
    }
}

namespace UnityEngine
{
    public static class Social
    {
        /// <summary>The platform Social forwards to; an outside stand-in (Play Games) may set its own.</summary>
        public static ISocialPlatform Active { get; set; } = new LocalPlatform();
        public static ILocalUser localUser => Active.localUser;
        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
    }
}
