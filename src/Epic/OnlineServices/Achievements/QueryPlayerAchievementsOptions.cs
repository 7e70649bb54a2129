/*
 * Holds two ProductUserId values, a target user and a local user, passed together as one options
 * object.
 */
namespace Epic.OnlineServices.Achievements {
	public class QueryPlayerAchievementsOptions {
		public ProductUserId TargetUserId { get; set; }

		public ProductUserId LocalUserId { get; set; }
	}
}
