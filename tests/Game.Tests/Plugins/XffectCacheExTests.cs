using App.Util;
using UnityEngine;
using Xft;
using Xunit;

namespace Game.Tests.Plugins
{
    // XffectCacheEx (src/App/Util) pools effect copies by prefab name on top of Xffect's cache: a
    // prefab with an XffectComponent on its root is copied once and kept; a stopped (inactive) copy
    // is handed out again before any new copy is made.
    public class XffectCacheExTests
    {
        public XffectCacheExTests() { EngineLoop.Reset(); }

        [Fact]
        public void StoppedEffectIsReusedAndBusyOnesGetANewCopy()
        {
            var prefab = new GameObject("fx_hit");
            prefab.AddComponent<XffectComponent>().AutoDestroy = true;
            var cache = new GameObject("XffectCache").AddComponent<XffectCacheEx>();

            GameObject first = cache.ReleaseEffect(prefab);
            Assert.Equal("fx_hit", first.name);
            Assert.False(first.GetComponent<XffectComponent>().AutoDestroy);

            GameObject second = cache.ReleaseEffect(prefab);
            Assert.NotSame(first, second);
            Assert.Equal(2, cache.transform.childCount);

            cache.StopEffect("fx_hit");
            Assert.False(first.activeSelf);
            Assert.False(second.activeSelf);

            GameObject third = cache.ReleaseEffect(prefab);
            Assert.Same(first, third);
            Assert.True(third.activeSelf);
            Assert.Equal(2, cache.transform.childCount);
            Assert.Equal(1, cache.CacheCount);
        }
    }
}
