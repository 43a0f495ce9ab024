using UnityEngine;

namespace SakuraMod.Survivors.Sakura.SkillStates
{
    // A technique state on the Body machine. SakuraTilt leans the model along Direction while Dashing.
    public interface ISakuraTechnique
    {
        bool Dashing { get; }
        Vector3 Direction { get; }
    }
}
