/*
 * Keeps achievements as named local objects, each with a condition read from save entries, death
 * counts or level icons. Unlocks and a total star score are reported through Unity's Social API
 * after Google Play Games is activated and authenticated. Init fills the static achievements
 * dictionary before authenticating, so the authentication callback can submit the star total, load
 * platform achievements and then test every condition. Setting Achieved to true reports 100 %
 * progress, but only if the shared instance exists and the platform reports it is authenticated.
 * Other code unlocks achievements directly through SetAchieved or NewLevelFinishedWithFiveStars.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GameCenter : MonoBehaviour
{
    /// <summary>
    /// Raised just before the leaderboard or achievements UI is shown.
    /// </summary>
    public event Callback OnGameCenterOpened;

    //==================Achievement IDs:

    public const string ACHIEVEMENT_FIRST_FIVE_STARS = "YOUR_ACHIEVEMENT_ID_FIRST_FIVE_STARS";
    public const string ACHIEVEMENT_FIRST_FOUR_STARS = "YOUR_ACHIEVEMENT_ID_FIRST_FOUR_STARS";
    public const string ACHIEVEMENT_FIRST_ZERO_STARS = "YOUR_ACHIEVEMENT_ID_FIRST_ZERO_STARS";

    public const string ACHIEVEMENT_DIED_HUNDRED_TIMES = "YOUR_ACHIEVEMENT_ID_DIED_HUNDRED_TIMES";
    public const string ACHIEVEMENT_DIED_THOUSAND_TIMES = "YOUR_ACHIEVEMENT_ID_DIED_THOUSAND_TIMES";

    public const string ACHIEVEMENT_FINISHED_FARM = "YOUR_ACHIEVEMENT_ID_FINISHED_FARM";
    public const string ACHIEVEMENT_FINISHED_BARRACKS = "YOUR_ACHIEVEMENT_ID_FINISHED_BARRACKS";
    public const string ACHIEVEMENT_FINISHED_CHAPEL = "YOUR_ACHIEVEMENT_ID_FINISHED_CHAPEL";
    public const string ACHIEVEMENT_FINISHED_TEMPLE = "YOUR_ACHIEVEMENT_ID_FINISHED_TEMPLE";
    public const string ACHIEVEMENT_FINISHED_WASTELANDS = "YOUR_ACHIEVEMENT_ID_FINISHED_WASTELANDS";
    public const string ACHIEVEMENT_FINISHED_TIME_LABYRINTH = "YOUR_ACHIEVEMENT_ID_FINISHED_TIME_LABYRINTH";
    public const string ACHIEVEMENT_FINISHED_ENEMY_TOWN = "YOUR_ACHIEVEMENT_ID_FINISHED_ENEMY_TOWN";
    public const string ACHIEVEMENT_FINISHED_GAME = "YOUR_ACHIEVEMENT_ID_FINISHED_GAME";

    /// <summary>
    /// The "all levels" achievement counts as earned once this ID is a key in
    /// MainScript.instance.levels.
    /// </summary>
    public const int FINAL_LEVEL_ID = 1092;
    public const string ACHIEVEMENT_FINISHED_ALL_LEVELS = "YOUR_ACHIEVEMENT_ID_FINISHED_ALL_LEVELS";

    public const string ACHIEVEMENT_FINISHED_FIVE_LEVELS_WITH_FIVE_STARS = "YOUR_ACHIEVEMENT_ID_FIVE_LEVELS_WITH_FIVE_STARS";
    public const string ACHIEVEMENT_FINISHED_TWENTYFIVE_LEVELS_WITH_FIVE_STARS = "YOUR_ACHIEVEMENT_ID_TWENTYFIVE_LEVELS_WITH_FIVE_STARS";
    public const string ACHIEVEMENT_FINISHED_FIFTY_LEVELS_WITH_FIVE_STARS = "YOUR_ACHIEVEMENT_ID_FIFTY_LEVELS_WITH_FIVE_STARS";
    public const string ACHIEVEMENT_FINISHED_HUNDRED_LEVELS_WITH_FIVE_STARS = "YOUR_ACHIEVEMENT_ID_HUNDRED_LEVELS_WITH_FIVE_STARS";
    public const string ACHIEVEMENT_FINISHED_ALL_LEVELS_WITH_FIVE_STARS = "YOUR_ACHIEVEMENT_ID_ALL_LEVELS_WITH_FIVE_STARS";

    public const string LEADERBOARD_NUMBER_OF_STARS = "YOUR_LEADERBOARD_ID_NUMBER_OF_STARS";

    /// <summary>
    /// Number of five-star levels needed for the final five-star achievement.
    /// </summary>
    private const int TOTAL_NUMBER_OF_LEVELS = 135;

    private int FIRST_LEVEL_ID = 738;

    /// <summary>
    /// Each ID gets a condition that checks the matching entry in LevelIcon.achievementLevels.
    /// </summary>
    string[] worldAchievements = new string[] { ACHIEVEMENT_FINISHED_FARM, ACHIEVEMENT_FINISHED_BARRACKS, ACHIEVEMENT_FINISHED_CHAPEL, ACHIEVEMENT_FINISHED_TEMPLE, ACHIEVEMENT_FINISHED_WASTELANDS, ACHIEVEMENT_FINISHED_TIME_LABYRINTH, ACHIEVEMENT_FINISHED_ENEMY_TOWN, ACHIEVEMENT_FINISHED_GAME };

    public static GameCenter instance;

    bool authenticationHandlerSetUp;

    /// <summary>
    /// Static and keyed by ID; every Init replaces all entries with new, unachieved objects.
    /// </summary>
    public static Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();

    /// <summary>
    /// Unknown IDs are ignored instead of throwing.
    /// </summary>
    public static void SetAchieved(string id)
    {
        if (achievements != null && achievements.ContainsKey(id))
        {
            achievements[id].Achieved = true;
        }
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        Init();
    }

    /// <summary>
    /// Passes the negation of showSignUpRequest as the second argument of Authenticate, so the
    /// default call passes true.
    /// </summary>
    public void Init(bool showSignUpRequest = false)
    {
        Debug.Log("Trying to init game center with sign up request: " + showSignUpRequest);

        // Must run before Authenticate so the dictionary is full when OnAuthenticationFinished
        // tests it.
        SetUpAchievements();

        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
        GooglePlayGames.PlayGamesPlatform.Activate();

        GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(OnAuthenticationFinished, !showSignUpRequest);
    }

    /// <summary>
    /// Records the callback result; the AuthenticationSuccessful property queries the platform
    /// instead.
    /// </summary>
    bool authenticationSuccessful;

    public void ShowLeaderboard()
    {
        Debug.Log("Show leaderboard!");
        Utility.Trigger(OnGameCenterOpened);
        Social.ShowLeaderboardUI();
    }

    /// <summary>
    /// Clears only the local flags; nothing is reported to the platform.
    /// </summary>
    public void ResetAllAchievements() {
        foreach (Achievement achievement in achievements.Values) {
            achievement.ForceReset();
        }
    }

    /// <summary>
    /// Each assignment goes through the Achieved setter, so each one is also reported.
    /// </summary>
    public void UnlockAllAchievements() {
        foreach (Achievement achievement in achievements.Values) {
            achievement.Achieved = true;
        }
    }

    /// <summary>
    /// Score is the sum of winPoints over all save entries. For example, entries with 5, 3 and 0
    /// give 8.
    /// </summary>
    public void SubmitNumberOfStars() {
        int score = 0;
        SaveAndLoad.SaveEntries.ForEach((entry) => {
            score += entry.winPoints;
        });

        Debug.Log("Submitting score: " + score);

        SubmitScore(LEADERBOARD_NUMBER_OF_STARS, score);
    }

    public void SubmitScore(string leaderboard, int value) {
        // Asynchronous; the result is only logged.
        Social.ReportScore(value, leaderboard, success =>
        {
            Debug.Log("Report score: " + (success ? "Success" : "Failed"));
        });
    }

    /// <summary>
    /// Conditions are lambdas that read save data when Test runs, not when they are set up here.
    /// </summary>
    void SetUpAchievements() {
        SetUpAchievement(ACHIEVEMENT_FIRST_FIVE_STARS, () => {
            // Met by any single save entry with exactly 5 win points.
            foreach (XMLSaveEntry entry in SaveAndLoad.SaveEntries) {
                if (entry.winPoints == 5) {
                    return true;
                }
            }
            return false;
        });

        SetUpAchievement(ACHIEVEMENT_FIRST_FOUR_STARS, () => {
            foreach (XMLSaveEntry entry in SaveAndLoad.SaveEntries) {
                if (entry.winPoints == 4) {
                    return true;
                }
            }
            return false;
        });

        SetUpAchievement(ACHIEVEMENT_FIRST_ZERO_STARS, () => {
            foreach (XMLSaveEntry entry in SaveAndLoad.SaveEntries) {
                if (entry.winPoints == 0) {
                    return true;
                }
            }
            return false;
        });

        SetUpAchievement(ACHIEVEMENT_DIED_HUNDRED_TIMES, () => {
            return DeathCounter.TotalNumberOfDeaths >= 100;
        });

        SetUpAchievement(ACHIEVEMENT_DIED_THOUSAND_TIMES, () => {
            return DeathCounter.TotalNumberOfDeaths >= 1000;
        });

        SetUpAchievement(ACHIEVEMENT_FINISHED_ALL_LEVELS, () => {
            return MainScript.instance.levels.ContainsKey(FINAL_LEVEL_ID);
        });

        foreach (string world in worldAchievements) {
            // Copied into a local so each lambda captures its own ID.
            string myAchievement = world;
            SetUpAchievement(myAchievement, () => {
                // A world with no registered level icon counts as not finished.
                if (LevelIcon.achievementLevels.ContainsKey(myAchievement)) {
                    return LevelIcon.achievementLevels[myAchievement].iconState == IconState.Finished;
                }
                return false;
            });
        }

        SetUpAchievement(ACHIEVEMENT_FINISHED_FIVE_LEVELS_WITH_FIVE_STARS, () => {
            return NumberOfLevelsWithFiveStars >= 5;
        });

        SetUpAchievement(ACHIEVEMENT_FINISHED_TWENTYFIVE_LEVELS_WITH_FIVE_STARS, () => {
            return NumberOfLevelsWithFiveStars >= 25;
        });

        SetUpAchievement(ACHIEVEMENT_FINISHED_FIFTY_LEVELS_WITH_FIVE_STARS, () => {
            return NumberOfLevelsWithFiveStars >= 50;
        });

        SetUpAchievement(ACHIEVEMENT_FINISHED_HUNDRED_LEVELS_WITH_FIVE_STARS, () => {
            return NumberOfLevelsWithFiveStars >= 100;
        });

        SetUpAchievement(ACHIEVEMENT_FINISHED_ALL_LEVELS_WITH_FIVE_STARS, () => {
            return NumberOfLevelsWithFiveStars >= TOTAL_NUMBER_OF_LEVELS;
        });
    }

    /// <summary>
    /// Recomputed from all save entries on each read.
    /// </summary>
    int NumberOfLevelsWithFiveStars {
        get {
            return SaveAndLoad.SaveEntries.Where(l => l.winPoints == 5).ToList().Count;
        }
    }

    /// <summary>
    /// Assigning by key overwrites any earlier achievement with the same ID.
    /// </summary>
    void SetUpAchievement(string name, Achievement.Condition condition) {
        Achievement achievement = new Achievement(name);
        achievement.condition = condition;
        achievements[name] = achievement;
    }

    /// <summary>
    /// Test changes only unachieved entries whose condition now holds.
    /// </summary>
    void TestAllAchievements() {
        Debug.Log("Test all achievements");
        foreach (Achievement achievement in achievements.Values) {
            achievement.Test();
        }
    }
        
    public void ShowAchievements()
    {
        Utility.Trigger(OnGameCenterOpened);
        Debug.Log("Show Achievements");
        Social.ShowAchievementsUI();
    }

    /// <summary>
    /// Asks the platform each time rather than using authenticationSuccessful.
    /// </summary>
    public bool AuthenticationSuccessful
    {
        get
        {
            return GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated();
        }
    }

    /// <summary>
    /// Indexes the dictionary directly, so Init must have run. Every call re-sets each met
    /// threshold, and the setter reports it again. With 27 five-star levels, the first, five and
    /// twenty-five achievements are set.
    /// </summary>
    public void NewLevelFinishedWithFiveStars() {
        achievements[ACHIEVEMENT_FIRST_FIVE_STARS].Achieved = true;

        int numberOfFiveStars = NumberOfLevelsWithFiveStars;

        Debug.Log("Increased number of five stars to " + numberOfFiveStars);

        if (numberOfFiveStars >= 5) {
            achievements[ACHIEVEMENT_FINISHED_FIVE_LEVELS_WITH_FIVE_STARS].Achieved = true;
        }

        if (numberOfFiveStars >= 25) {
            achievements[ACHIEVEMENT_FINISHED_TWENTYFIVE_LEVELS_WITH_FIVE_STARS].Achieved = true;
        }

        if (numberOfFiveStars >= 50) {
            achievements[ACHIEVEMENT_FINISHED_FIFTY_LEVELS_WITH_FIVE_STARS].Achieved = true;
        }

        if (numberOfFiveStars >= 100) {
            achievements[ACHIEVEMENT_FINISHED_HUNDRED_LEVELS_WITH_FIVE_STARS].Achieved = true;
        }

        if (numberOfFiveStars >= TOTAL_NUMBER_OF_LEVELS) {
            achievements[ACHIEVEMENT_FINISHED_ALL_LEVELS_WITH_FIVE_STARS].Achieved = true;
        }
    }

    /// <summary>
    /// On success the star total is submitted and platform achievements are loaded, and their
    /// callback tests the local conditions.
    /// </summary>
    void OnAuthenticationFinished(bool success) {
        authenticationSuccessful = success;
        if (success) {
            Debug.Log("Authenticated, checking achievements");
            SubmitNumberOfStars();
            Social.LoadAchievements(ProcessLoadedAchievements);
        }
        else {
            Debug.Log("Failed to authenticate");
        }
    }

    /// <summary>
    /// The parameter shadows the static dictionary. Only its length is used, and local tests run
    /// only if the platform returned at least one achievement.
    /// </summary>
    void ProcessLoadedAchievements(UnityEngine.SocialPlatforms.IAchievement[] achievements) {
        if (achievements.Length == 0) {
            Debug.Log("Error: no achievements found");
        }
        else {
            Debug.Log("Got " + achievements.Length + " achievements");
            TestAllAchievements();
        }
    }

    /// <summary>
    /// Local record of one achievement: the platform ID, a condition and an unlock flag whose
    /// setter reports progress.
    /// </summary>
    public class Achievement {
        private string name;
        public delegate bool Condition();
        public Condition condition;
        bool _achieved;

        public Achievement(string name) {
            this.name = name;
        }

        /// <summary>
        /// Conditions are evaluated only for locked achievements. Every entry made by
        /// SetUpAchievement has a condition.
        /// </summary>
        public void Test() {
            if (!Achieved) {
                if (condition.Invoke()) {
                    Achieved = true;
                }
            }
        }

        public void ForceReset() {
            _achieved = false;
        }

        public bool Achieved {
            get {
                return _achieved;
            }

            // Setting false only clears the flag; setting true reports even if it was already
            // true.
            set {
                _achieved = value;
                if (value) {
                    Debug.Log("Achievement " + name + " unlocked");
                    if (GameCenter.instance) {
                        if (GameCenter.instance.AuthenticationSuccessful) {
                            // 100.0 reports the achievement as complete; the outcome is only
                            // logged.
                            Social.ReportProgress(name, 100.0, result => {
                                if (result) {
                                    Debug.Log("Successfully reported achievement progress");
                                }
                                else {
                                    Debug.Log("Failed to report achievement");
                                }
                                return;
                            });
                        }
                    }
                }
            }
        }
    }
}
