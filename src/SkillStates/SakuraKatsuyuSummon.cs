using EntityStates;
using SakuraMod.Survivors.Sakura.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SakuraMod.Survivors.Sakura.SkillStates
{
    // The cast's front end: plays the summon animation and hands the rest to a separate
    // show object that carries the summoner, the sealed flag and the mastery level.
    public class SakuraKatsuyuSummon : BaseState
    {
        public static float duration = 0.7f;

        public int mastery = 1;

        // Sent across the network with the state.
        public bool sealed_;

        /// <summary>
        /// The write order must match OnDeserialize: sealed_ first, then mastery.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(sealed_);
            writer.Write(mastery);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            sealed_ = reader.ReadBoolean();
            mastery = reader.ReadInt32();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            SakuraSkillUtil.PlayFitted(this, "FullBody, Override", "Summon", 1.2333333f, duration, 0.05f);

            // Nothing gates this on authority or server, so a show object is made wherever this
            // state enters.
            KatsuyuSummonShow show = new GameObject("KatsuyuSummonShow").AddComponent<KatsuyuSummonShow>();
            show.summoner = characterBody;
            show.sealed_ = sealed_;
            show.mastery = mastery;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority ends the state; other copies follow the state machine.
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
