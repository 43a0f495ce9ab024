/*
 * Checks the resource bar text and the icon layout for Sakura. It then points the HUD at a spawned
 * ally, which lacks these components, and checks that the icons clear and the bar goes inactive.
 */
using RoR2;
using SakuraMod.Survivors.Sakura.Components;
using SurvivorFramework.UI;
using Xunit;

namespace SakuraMod.Tests
{
    public class HudTests
    {
        [Fact]
        public void BarAndIconsShowForSakuraAndHideForABodyWithoutThem()
        {
            var game = Play.Run("wait 0.5");
            var bar = game.hud.GetComponent<ResourceHud>();
            // The seal percentage varies over time, so the regex takes any number of digits there.
            Assert.Matches(@"^CHAKRA 100/100  SEAL \d+%  \[C\] Charge$", bar.text);
            Assert.Equal(-200f, SakuraKatsuyuIcon.Shown.localPosition.x);
            Assert.Equal(-100f, SakuraTechniqueIcon.Shown.localPosition.x);
            // The bar reaches left over the Katsuyu icon, the leftmost one.
            Assert.True(bar.bar.localPosition.x - bar.bar.sizeDelta.x / 2f <= SakuraKatsuyuIcon.Shown.localPosition.x);

            game.hud.targetBodyObject = game.Spawn("ally", new UnityEngine.Vector3(3f, 1f, 0f)).gameObject;
            // The wait gives the HUD a tick to react to the new target body before the asserts.
            game.Run("wait 0.1");
            Assert.Null(SakuraKatsuyuIcon.Shown);
            Assert.Null(SakuraTechniqueIcon.Shown);
            Assert.False(bar.bar.gameObject.activeSelf);
        }
    }
}
