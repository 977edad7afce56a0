/*
 * Menu icon that shows only while GameCenter.instance exists. A click logs an analytics event,
 * then shows achievements if authenticated or otherwise calls Init(true).
 */
using UnityEngine;

public class GameCenterButton : MenuIcon {

	public Sprite androidIcon;

	void Awake(){
		GetComponent<SpriteRenderer>().sprite = androidIcon;
	}
	
	public override bool Condition(){
		return GameCenter.instance;
	}
	public override void ButtonClicked(){
		GoogleAnalyticsHandler.GameCenterButtonClicked();
		if(GameCenter.instance.AuthenticationSuccessful){
			GameCenter.instance.ShowAchievements();
		}
		else{
			GameCenter.instance.Init(true);
		}
	}
}
