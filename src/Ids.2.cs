namespace ChallengingUnlocks
{
    /// <summary>
    /// Achievement ids are persisted per player, so renaming a value orphans earned unlocks. Each
    /// value must be unique across all registered achievements.
    /// </summary>
    internal static class Ids
    {
        public const string MechaFiend = "EvrotorMechaFiendDecompile";
        public const string Zenith = "EvrotorZenithFalseSon";
        public const string Biomass = "EvrotorBiomassFalseSon";
        public const string Shackled = "EvrotorShackledAcrid";
        public const string LunarVoidRex = "EvrotorLunarVoidRex";

        /// <summary>
        /// The J constants pair with the Judgement achievement classes; Artificer and Drifter are
        /// registered here.
        /// </summary>
        public const string JCommando = "EvrotorJudgementCommando";
        public const string JHuntress = "EvrotorJudgementHuntress";
        public const string JAcrid = "EvrotorJudgementAcrid";
        public const string JLoader = "EvrotorJudgementLoader";
        public const string JEngi = "EvrotorJudgementEngi";
        public const string JMerc = "EvrotorJudgementMerc";
        public const string JBandit = "EvrotorJudgementBandit";
        public const string JArtificer = "EvrotorJudgementArtificer";
        public const string JDrifter = "EvrotorJudgementDrifter";
    }
}
