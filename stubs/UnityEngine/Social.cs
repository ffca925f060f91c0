// Stand-in for the Unity engine: Social and its platform interfaces; by default a local player who signs in at once.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
    }

    sealed class LocalPlatform : ISocialPlatform, ILocalUser
    {
        internal readonly Dictionary<string, double> progress = new Dictionary<string, double>();
        public ILocalUser localUser => this;
        public string id => "local";
        public string userName => "Local Player";
        public bool authenticated { get; private set; }
        public void Authenticate(Action<bool> callback) { authenticated = true; callback?.Invoke(true); }
        public void ReportProgress(string achievementID, double value, Action<bool> callback)
        {
            progress[achievementID] = Math.Max(value, progress.TryGetValue(achievementID, out var old) ? old : 0);
            callback?.Invoke(true);
        }
        public void ShowAchievementsUI() => Debug.Log("Achievements: " + string.Join(", ", progress));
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
