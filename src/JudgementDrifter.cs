/*
 * Registers the Drifter Judgement achievement the same way, with no prerequisite achievement.
 */
using RoR2;

namespace ChallengingUnlocks
{
    [RegisterAchievement(Ids.JDrifter, "Skins.Evrotor.EvrotorJudgementDrifter", null, 5, typeof(JudgementServer))]
    public class JudgementDrifter : JudgementAchievement
    {

    }
}
