/*
 * Turns each finished match into achievement reports, based on the game type, the right player's
 * score, the goal difference and a running count of consecutive wins. Every report first updates a
 * local value through SecurePlayerPrefs and then goes to the SocialManager passed to the
 * constructor. Incremental achievements add to the stored total, and standard ones store 1. The
 * consecutive-win counter lives only in this instance, so it lasts as long as the object does.
 */
using System;

public class GameGoalsManager
{
    /// <summary>
    /// Count of consecutive matches won by the right player. It goes up on each win and is set back
    /// to 0 on a draw or loss. It is never saved, so it starts at 0 with each new instance.
    /// </summary>
    private int _winWithoutLoosInGameSession;
    private SocialManager _socialManager;

    public GameGoalsManager(SocialManager socialManager)
    {
        _socialManager = socialManager;
    }

    public void ReportAchievementsAfterMatchEnded(MatchEndedEventArgs e)
    {
        // Matches that are neither network nor local-versus-computer report nothing and leave the
        // streak counter untouched.
        if (!e.IsNetworkGame 
            && !e.IsLocalGameWithComputer)
        {
            return;
        }

        // Only PlayerRight's score is counted, and every goal feeds all three goal achievements; a
        // score of 7 adds 7 to each local total.
        ReportIncrementalAchievement("ACHIEVEMENT_ID_SCORE_GOALS_50",  e.PlayerRight.Score);
        ReportIncrementalAchievement("ACHIEVEMENT_ID_SCORE_GOALS_500", e.PlayerRight.Score);
        ReportIncrementalAchievement("ACHIEVEMENT_ID_SCORE_GOALS_1K",  e.PlayerRight.Score);

        // A positive value means the right player won; for example, 6 to 2 gives 4. A draw gives 0
        // and falls through to the reset.
        int goalDifference = e.PlayerRight.Score - e.PlayerLeft.Score;
        if (goalDifference > 0)
        {
            _winWithoutLoosInGameSession++;
            // These cases fire only when the counter exactly equals 3, 5 or 10, so each threshold
            // is reported once per streak and an eleventh straight win adds nothing here.
            switch (_winWithoutLoosInGameSession)
            {
                case 3:
                    ReportStandartAchievement("ACHIEVEMENT_ID_THREE_WIN");
                    break;
                case 5:
                    ReportStandartAchievement("ACHIEVEMENT_ID_FIVE_WIN");
                    break;
                case 10:
                    ReportStandartAchievement("ACHIEVEMENT_ID_TEN_WIN");
                    break;
            }

            ReportStandartAchievement("ACHIEVEMENT_ID_WIN");
            // The computer branch is checked first, so the network branch runs only when the match
            // is not local-versus-computer.
            if (e.IsLocalGameWithComputer)
            {
                // Difficulty is read from the global options when the report is made, not from the
                // event. A value other than Easy, Medium or Hard reports only the generic win.
                DifficultyLevel difficultyLevel = GameManager.Instance.Options.DifficultyAsDifficultyLevel;
                switch (difficultyLevel)
                {
                    case DifficultyLevel.Easy:
                        ReportStandartAchievement("ACHIEVEMENT_ID_WIN_ROBOT_EZ");

                        ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_10"          , 1);
                        ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_EZ"          , 1);
                        ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_ROBOT"       , 1);
                        ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_COMPUTER_EZ" , 1);
                        // Both checks use the same difference, so a 10 to 0 win (difference 10)
                        // reports both the 5-or-more and the exactly-10 achievement.
                        if (goalDifference >= 5)
                        { ReportStandartAchievement("ACHIEVEMENT_ID_GRANG_DEFEAT_2"); }

                        if (goalDifference == 10)
                        { ReportStandartAchievement("ACHIEVEMENT_ID_SUPPER_DEFEAT"); }

                        break;
                    case DifficultyLevel.Medium:
                        ReportStandartAchievement("ACHIEVEMENT_ID_WIN_ROBOT_M");

                        ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_M"            , 1);
                        ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_ROBOT_2"      , 1);
                        ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_COMPUTER_M"   , 1);
                        ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_COMPUTER_M_10", 1);
                        if (goalDifference >= 5)
                        { ReportStandartAchievement("ACHIEVEMENT_ID_GRANG_DEFEAT_3"); }

                        if (goalDifference == 10)
                        { ReportStandartAchievement("ACHIEVEMENT_ID_SUPPER_DEFEAT_2"); }

                        break;
                    case DifficultyLevel.Hard:
                        ReportStandartAchievement("ACHIEVEMENT_ID_WIN_ROBOT_H");

                        ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_H"            , 1);
                        ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_ROBOT_3"      , 1);
                        ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_COMPUTER_H"   , 1);
                        ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_COMPUTER_H_10", 1);
                        if (goalDifference >= 5)
                        { ReportStandartAchievement("ACHIEVEMENT_ID_GRANG_DEFEAT");}

                        if (goalDifference == 10)
                        { ReportStandartAchievement("ACHIEVEMENT_ID_SUPPER_DEFEAT_3"); }

                        break;
                }
            }
            else if(e.IsNetworkGame)
            {
                ReportStandartAchievement("ACHIEVEMENT_ID_WIN_LAN");
                ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_10_LAN"     , 1);
                ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_COMPUTER"   , 1);
                ReportIncrementalAchievement("ACHIEVEMENT_ID_WIN_COMPUTER_2" , 1);
                ReportIncrementalAchievement("ACHIEVEMENT_ID_TOTO_WIN"       , 1);
            }
        }
        else
        {
            _winWithoutLoosInGameSession = 0;
        }
    }

    /// <summary>
    /// The public overloads pass a null callback to the private versions.
    /// </summary>
    public void ReportIncrementalAchievement(string key, double progress)
    {
        ReportIncrementalAchievement(key, progress, null);
    }

    private void ReportIncrementalAchievement(string key, double progress, Action<bool> callback)
    {
        // The local total is updated before the social report is sent, and the shown code does not
        // wait for the callback.
        SaveIncrementalAchievementLocal(key, progress);
        _socialManager.ReportIncrementAchievement(key, progress, callback);
    }

    public void ReportStandartAchievement(string key)
    {
        ReportStandartAchievement(key, null);
    }

    private void ReportStandartAchievement(string key, Action<bool> callback)
    {
        SaveStandartAchievementLocaly(key);
        _socialManager.ReportAchievement(key, callback);
    }

    private void SaveIncrementalAchievementLocal(string key, double progress)
    {
        // A key never stored reads as 0. For example, a stored 40 plus a progress of 7 saves 47.
        double currentProgress = GetAchievementLocal(key);
        SaveAchievementLocal(key, currentProgress + progress);
    }

    private void SaveStandartAchievementLocaly(string key)
    {
        // Overwrites any earlier value for the key with 1.
        SaveAchievementLocal(key, 1);
    }

    private void SaveAchievementLocal(string key, double value)
    {
        // The cast drops any fractional part, so a total of 2.9 is stored as 2.
        SecurePlayerPrefs.SetInt(key, (int)value);
    }

    private double GetAchievementLocal(string key)
    {
        return SecurePlayerPrefs.GetInt(key, 0);
    }
}
