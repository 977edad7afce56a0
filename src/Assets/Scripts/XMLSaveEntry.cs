/*
 * One level's best result in the save file: level id (stored as the XML attribute "level"), stars,
 * time, version, deaths and gold dots. UpdateValues runs after a finish: it works out stars
 * through WinPoint.Calculate, overwrites the stats only when they improve, reports achievements,
 * and then records the last played level and saves through SaveAndLoad.
 */
using System.Xml;
using System.Xml.Serialization;

public class XMLSaveEntry {

    /// <summary>
    /// XmlSerializer needs this constructor; it stamps the current version, which a stored version
    /// then overwrites during loading.
    /// </summary>
    public XMLSaveEntry() {
		if (MainScript.instance) {
			id = MainScript.instance.CurrentLevelId;
		}
        versionNumber = VersionNumber.Version;
    }

    public XMLSaveEntry(int id) {
        this.id = id;
        versionNumber = VersionNumber.Version;
    }

	/// <summary>
	/// LoadXML uses this hash to find duplicates; Equals is not overridden.
	/// </summary>
	public override int GetHashCode () {
		return (VersionNumber.GetMainBuildNumber(versionNumber) + id).GetHashCode();
	}

    [XmlAttribute("level")]
    public int id;
	/// <summary>
	/// -1 means not finished; LevelFinished checks for &gt;= 0.
	/// </summary>
	public int winPoints = -1;
	public float time = 0.0f;
	public string versionNumber = null;
	public int numberOfDeaths = 0;
    public int goldDots = 0;

	public bool LevelFinished {
		get {
			return winPoints >= 0;
		}
	}

	public void AddDeath() {
		++numberOfDeaths;
	}

	public void UpdateValues() {
		int newWinPoints = WinPoint.Calculate();
		if (newWinPoints == 0) {
			// Sent on every zero-star finish, even without Game Center authentication.
			GameCenter.SetAchieved("ACHIEVEMENT_ID_ZERO_STARS");
		}
		if (newWinPoints > winPoints) {
			bool friendStatsEvent = false;
			// The first finish goes from -1 to any result, including 0, and is the only time a
			// unique completion is reported.
			if (winPoints == -1) {
				friendStatsEvent = true;
			}

			time = MainScript.instance.CurrentGameTimeWithSpeed;
			versionNumber = VersionNumber.Version;
			winPoints = newWinPoints;
			goldDots = Player.instance.numberOfCollectedGoldDots;
			if (GameCenter.instance && GameCenter.instance.AuthenticationSuccessful) {
				if (newWinPoints == WinPoint.numberOfWinPoints) {
					GameCenter.instance.NewLevelFinishedWithFiveStars();
				}
				if (newWinPoints == WinPoint.numberOfWinPoints-1) {
					GameCenter.SetAchieved("ACHIEVEMENT_ID_FOUR_STARS");
				}

				if (id == 1092) {
                    GameCenter.SetAchieved ("ACHIEVEMENT_ID_FOCUS_ON_THE_GOAL");
				}

			}
			if (friendStatsEvent) {
				GoogleAnalyticsHandler.SendUniqueLevelCompletion(this);
			}
		}
		// Runs on every call, so the save file is rewritten after each finish even without an
		// improvement.
		SaveAndLoad.LastPlayedLevelId = id;
		SaveAndLoad.LastPlayedLevelIdVersionNumber = VersionNumber.Version;
		SaveAndLoad.Save();
	}
}
