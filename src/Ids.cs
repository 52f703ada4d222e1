/*
 * Holds achievement identifier strings as compile-time constants in three groups. Several of the
 * same strings are repeated as literal keys in ParentOrder.Init instead of referencing these
 * constants, so renaming one here does not change its parent link there.
 */
namespace ChallengingUnlocks
{
    internal static class Ids
    {
        // Achievement identifiers.
        public const string MechaFiend = "EvrotorMechaFiendDecompile";
        /// <summary>
        /// Of this first group, only MechaFiend and Biomass appear as literal keys in
        /// ParentOrder.Init.
        /// </summary>
        public const string Zenith = "EvrotorZenithFalseSon";
        public const string Biomass = "EvrotorBiomassFalseSon";
        public const string Shackled = "EvrotorShackledAcrid";
        public const string LunarVoidRex = "EvrotorLunarVoidRex";

        /// <summary>
        /// Every id in this group has a literal key in ParentOrder.Init that assigns its parent
        /// body directly.
        /// </summary>
        public const string CaptainAtlas = "EvrotorFenrisCaptainAtlas";
        public const string RailPyro = "EvrotorFenrisRailPyro";
        public const string RailKinetic = "EvrotorFenrisRailKinetic";
        public const string SummerRail = "EvrotorSummerRailgunner";
        public const string SummerVoid = "EvrotorSummerVoidFiend";
        public const string SolusRail = "EvrotorSolusRailgunnerPurge";
        public const string SteelCaptain = "EvrotorSteelConvictionCaptain";
        public const string FreereinSeeker = "EvrotorFreereinSeeker";
        public const string AdornedFalseSon = "EvrotorAdornedFalseSon";
        public const string MimikyuDrifter = "EvrotorMimikyuDrifter";

        /// <summary>
        /// None of the J-prefixed ids has a literal key in ParentOrder.Init, so within Init any
        /// parent body for them has to come from the Plugin dictionaries it copies first.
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
