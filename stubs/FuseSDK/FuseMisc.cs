// Stand-in for the Fuse Powered SDK's FuseMisc types that the game's FuseMisc/Enums.cs does not hold.
namespace FuseMisc
{
	public struct RewardedInfo
	{
		public string RewardItem;
		public int RewardAmount;
	}

	public static class Constants
	{
		public const string RewardedAdOptionKey_ShowPreRoll = "FuseRewardedAdOptionKey_ShowPreRoll";
		public const string RewardedAdOptionKey_ShowPostRoll = "FuseRewardedAdOptionKey_ShowPostRoll";
	}
}
