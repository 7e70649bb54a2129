/*
 * After a successful Galaxy sign-in, sets up the achievement manager, then loads achievements and
 * stats; auth failure and loss do nothing.
 */
using UnityEngine;
using Galaxy.Api;

public class AuthenticationListener : GlobalAuthListener {
	public override void OnAuthSuccess() {
		AchievementManager.Init();
		PlatformDependentAchievementImplementation.LoadAchievements();
		PlatformDependentStatImplementation.LoadStats();
	}

	public override void OnAuthFailure(IAuthListener.FailureReason failureReason) {
	}

	public override void OnAuthLost() {
	}
}
