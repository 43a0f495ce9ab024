using System;
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SurvivorFramework.Forms
{
    // The body's forms. forms[0] is the base form; Request switches, puts the active form's buff
    // on the body and lets its stat adds in through RecalculateStatsAPI.
    public class FormController : MonoBehaviour
    {
        public List<FormDef> forms = new List<FormDef> { new FormDef { id = "Base", displayName = "Base" } };
        public FormMode mode;
        // The text the resource HUD shows under the bar.
        public Func<string> abilityStatus;
        public event Action<int, int> onFormChanged;
        public int ActiveForm { get; private set; }

        private static bool hooked;
        private CharacterBody body;

        private void Awake()
        {
            // Each body gets its own list, so forms added to one body never reach the prefab or
            // another body.
            forms = new List<FormDef>(forms);
            body = GetComponent<CharacterBody>();
            if (!hooked)
            {
                hooked = true;
                RecalculateStatsAPI.GetStatCoefficients += AddStats;
            }
        }

        public void Request(int index)
        {
            if (index == ActiveForm) return;
            int from = ActiveForm;
            ActiveForm = index;
            if (body && NetworkServer.active)
            {
                if (forms[from].buff) body.RemoveBuff(forms[from].buff);
                if (forms[index].buff) body.AddBuff(forms[index].buff);
            }
            // A form without a buff still changes the stats.
            if (body) body.RecalculateStats();
            onFormChanged?.Invoke(from, index);
        }

        private static void AddStats(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            FormController fc = sender ? sender.GetComponent<FormController>() : null;
            if (!fc) return;
            for (int i = 0; i <= fc.ActiveForm; i++)
            {
                FormDef f = fc.forms[i];
                if (f.damage != null) args.damageMultAdd += f.damage();
                if (f.armor != null) args.armorAdd += f.armor();
                if (f.speed != null) args.moveSpeedMultAdd += f.speed();
                if (f.attackSpeed != null) args.attackSpeedMultAdd += f.attackSpeed();
                if (f.regen != null) args.baseRegenAdd += f.regen();
            }
        }
    }
}
