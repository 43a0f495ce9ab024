using System;
using RoR2;
using UnityEngine;

namespace SurvivorFramework.Forms
{
    // One form: its look, its buff, and what it adds to the stats (null adds nothing). The adds are
    // read at each stat recalculation, so they may depend on the body.
    public class FormDef
    {
        public string id;
        public string displayName;
        public Color color = Color.white;
        public BuffDef buff;
        public Func<float> damage;         //damage multiplier add, 0.3 = +30%
        public Func<float> armor;
        public Func<float> speed;          //move speed multiplier add
        public Func<float> attackSpeed;    //attack speed multiplier add
        public Func<float> regen;          //health per second
    }
}
