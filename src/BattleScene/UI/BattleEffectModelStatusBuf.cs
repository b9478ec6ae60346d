/*
 * Tints a looping status-buff effect with a color picked by its effect id. A static table maps
 * every listed loop effect id to one of the RGB constants, so Up and Down variants share a color
 * and A and B variants differ; only purple gives its Down and Up B variants separate shades. After
 * the base class finishes OnCreate, SetColor walks every Xft effect layer under the effect object
 * and writes the color into the layer and into each of its active nodes.
 */
using static App.Model.AbilityDetail;
using BattleScene.Logic;
using System.Collections.Generic;
using UnityEngine;

namespace BattleScene.UI
{
    public class BattleEffectModelStatusBuf : BattleEffectModelLoopBuf
    {
        /// <summary>
        /// Components are written on the 0–255 scale and converted to Unity's 0–1 floats by
        /// CreateColorByRGB.
        /// </summary>
        private static readonly Color BlueA = CreateColorByRGB(0, 84, 255);
        private static readonly Color BlueB = CreateColorByRGB(94, 30, 255);
        private static readonly Color LightBlueA = CreateColorByRGB(0, 228, 255);
        private static readonly Color LightBlueB = CreateColorByRGB(0, 242, 200);
        private static readonly Color RedA = CreateColorByRGB(255, 0, 0);
        private static readonly Color RedB = CreateColorByRGB(255, 0, 108);
        private static readonly Color OrangeA = CreateColorByRGB(255, 138, 0);
        private static readonly Color OrangeB = CreateColorByRGB(255, 186, 0);
        private static readonly Color GreenA = CreateColorByRGB(94, 223, 0);
        private static readonly Color GreenB = CreateColorByRGB(0, 198, 126);
        private static readonly Color PurpleA = CreateColorByRGB(189, 0, 223);
        private static readonly Color PurpleB1 = CreateColorByRGB(234, 0, 255);
        private static readonly Color PurpleB2 = CreateColorByRGB(234, 70, 255);
        private static readonly Color YellowA = CreateColorByRGB(255, 234, 0);
        private static readonly Color YellowB = CreateColorByRGB(234, 255, 0);


        /// <summary>
        /// Static initializers run in textual order, so the color fields above must stay declared
        /// before this table or it would capture default colors. Ids not listed here are rejected
        /// by SetColor.
        /// </summary>
        private static readonly Dictionary<EffectId, Color> EffectIdColorTable = new Dictionary<EffectId, Color>()
        {
            {EffectId.LoopEffectADownBlue, BlueA},
            {EffectId.LoopEffectBDownBlue, BlueB},
            {EffectId.LoopEffectAUpBlue, BlueA},
            {EffectId.LoopEffectBUpBlue, BlueB},

            {EffectId.LoopEffectADownLightBlue, LightBlueA},
            {EffectId.LoopEffectBDownLightBlue, LightBlueB},
            {EffectId.LoopEffectAUpLightBlue, LightBlueA},
            {EffectId.LoopEffectBUpLightBlue, LightBlueB},

            {EffectId.LoopEffectADownRed, RedA},
            {EffectId.LoopEffectBDownRed, RedB},
            {EffectId.LoopEffectAUpRed, RedA},
            {EffectId.LoopEffectBUpRed, RedB},

            {EffectId.LoopEffectADownOrange, OrangeA},
            {EffectId.LoopEffectBDownOrange, OrangeB},
            {EffectId.LoopEffectAUpOrange, OrangeA},
            {EffectId.LoopEffectBUpOrange, OrangeB},

            {EffectId.LoopEffectADownGreen, GreenA},
            {EffectId.LoopEffectBDownGreen, GreenB},
            {EffectId.LoopEffectAUpGreen, GreenA},
            {EffectId.LoopEffectBUpGreen, GreenB},

            {EffectId.LoopEffectADownPurple, PurpleA},
            {EffectId.LoopEffectBDownPurple, PurpleB1},
            {EffectId.LoopEffectAUpPurple, PurpleA},
            {EffectId.LoopEffectBUpPurple, PurpleB2},

            {EffectId.LoopEffectADownYellow, YellowA},
            {EffectId.LoopEffectBDownYellow, YellowB},
            {EffectId.LoopEffectAUpYellow, YellowA},
            {EffectId.LoopEffectBUpYellow, YellowB},
        };


        public BattleEffectModelStatusBuf(EffectId id, Transform root)
            : base(id, root)
        {

        }

        private static Color CreateColorByRGB(int r, int g, int b)
        {
            // Each byte is divided by 255, so (0, 84, 255) becomes about (0, 0.33, 1); the
            // three-argument Unity constructor leaves alpha at 1.
            return new Color(r / 255f, g / 255f, b / 255f);
        }

        private void SetColor()
        {
            // An unlisted id is logged and the effect keeps the colors it was created with.
            if (!EffectIdColorTable.ContainsKey(effectId))
            {
                Debug.LogErrorFormat("Invalid effectId[" + effectId + "].");
                return;
            }
            Color color = EffectIdColorTable[effectId];
            // GetComponentsInChildren also returns a layer on the effect object itself, not only
            // on its children.
            Xft.EffectLayer[] layers = effect.GetComponentsInChildren<Xft.EffectLayer>();
            foreach (var layer in layers)
            {
                if (layer == null)
                    continue;
                layer.Color1 = color;
                // Color1 is set even when a layer has no active node list; nodes that are already
                // alive get the tint directly as both their current and start color.
                if (layer.ActiveENodes == null)
                    continue;
                foreach (var node in layer.ActiveENodes)
                {
                    if (node == null)
                        continue;
                    node.Color = color;
                    node.StartColor = color;
                }
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            SetColor();
        }
    }
}
