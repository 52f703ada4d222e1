/*
 * Registers the Artificer Judgement achievement; its behaviour is inherited, and JudgementServer
 * does the tracking.
 */
using RoR2;

namespace ChallengingUnlocks
{
    [RegisterAchievement(Ids.JArtificer, "Skins.Evrotor.EvrotorJudgementArtificer", null, 5, typeof(JudgementServer))]
    public class JudgementArtificer : JudgementAchievement
    {

    }
}
