namespace MelriLor.PCubed.Services
{
    // Services the stack starts that the game calls nothing of.
    public class LeaderboardService : OnlineService
    {
    }

    public class RewardService : OnlineService
    {
    }

    public class PrivateUserStateService : OnlineService
    {
    }

    public class BlobService : OnlineService
    {
    }
}
