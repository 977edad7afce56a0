/*
 * Menu icon that shows only once GameCenter exists and is authenticated. A click logs the same
 * analytics event and opens the leaderboard, with Init(true) as the other branch.
 */
using UnityEngine;

public class LeaderboardsButton : MenuIcon {
	public override bool Condition(){
		return GameCenter.instance && GameCenter.instance.AuthenticationSuccessful;
	}
	public override void ButtonClicked(){
		GoogleAnalyticsHandler.GameCenterButtonClicked();
		if(GameCenter.instance.AuthenticationSuccessful){
			GameCenter.instance.ShowLeaderboard();
		}
		else{
			GameCenter.instance.Init(true);
		}
	}
}
