using System.Reflection;
using UI.Animation.Battle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Plugins
{
    // GaugeButtonAnimation (src/UI/Animation/Battle) clamps the value to 0..1 and, when animated,
    // has iTween run the gauge from its fill to the value over |difference| seconds, calling its
    // SetGaugeLangth each frame; reaching 1 calls OnMaxGaugeCallback.
    public class GaugeButtonAnimationTests
    {
        public GaugeButtonAnimationTests() { EngineLoop.Reset(); }

        static GaugeButtonAnimation Make(Image gauge)
        {
            var anim = new GameObject("gauge button").AddComponent<GaugeButtonAnimation>();
            typeof(GaugeButtonAnimation).GetField("buttonGaugeContent", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(anim, gauge);
            return anim;
        }

        [Fact]
        public void AnimatedGaugeFillsOverTimeToTheClampedValueAndCallsTheMaxCallbackOnce()
        {
            var gauge = new GameObject("fill").AddComponent<Image>();
            gauge.fillAmount = 0.5f;
            var anim = Make(gauge);
            int maxCalls = 0;
            anim.OnMaxGaugeCallback = () => maxCalls++;

            anim.GaugeAnimation(3f, true);
            EngineLoop.Run(16);
            // Quarter of the 0.5 s run: on its way, not there yet.
            Assert.InRange(gauge.fillAmount, 0.51f, 0.99f);
            Assert.Equal(0, maxCalls);

            EngineLoop.Run(30);
            Assert.Equal(1f, gauge.fillAmount);
            Assert.Equal(1, maxCalls);
        }

        [Fact]
        public void UnanimatedGaugeIsSetAtOnceAndBelowMaxCallsNothing()
        {
            var gauge = new GameObject("fill").AddComponent<Image>();
            var anim = Make(gauge);
            int maxCalls = 0;
            anim.OnMaxGaugeCallback = () => maxCalls++;

            anim.GaugeAnimation(-2f, false);
            Assert.Equal(0f, gauge.fillAmount);
            anim.GaugeAnimation(0.7f, false);
            Assert.Equal(0.7f, gauge.fillAmount);
            Assert.Equal(0, maxCalls);
        }
    }
}
