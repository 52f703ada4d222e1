// Plain stand-in for the game's entity states (EntityStates): the state base with its age and
// body, the timed chest's opening and Void Fiend's corrupt mode. Not the game.
using System;
using System.Runtime.CompilerServices;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public class EntityState
    {
        protected float fixedAge { get; set; }
        protected CharacterBody characterBody { get; set; }

        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
    }
}

namespace EntityStates.TimedChest
{
    public class Opening : EntityState
    {
        public static Action onOpened;
    }
}

namespace EntityStates.VoidSurvivor.CorruptMode
{
    public class CorruptMode : EntityState
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FixedUpdate() => base.FixedUpdate();
    }
}
