/*
 * Bundles one ProductUserId with an array of achievement id strings as a single options object.
 */
namespace Epic.OnlineServices.Achievements {
	public class UnlockAchievementsOptions {
		public ProductUserId UserId { get; set; }

		public string[] AchievementIds { get; set; }
	}
}
