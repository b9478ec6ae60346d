using System;
using UnityEngine;


namespace Effect
{
    /// <summary>
    /// パラメータアニメーション用クラス
    /// </summary>
    [System.Serializable]
    public class MaterialAnimeproperty
    {
        /// <summary>
        /// Selects whether the curve drives a float value or the gradient drives a color; no code
        /// shown here reads it.
        /// </summary>
        public enum Mode
        {
            Float,
            Color
        }

        /// <summary>
        /// Which of the two Mode kinds this entry animates.
        /// </summary>
        public Mode PropertyType;

        /// <summary>
        /// プロパティ名
        /// </summary>
        public string propertieName;

        /// <summary>
        /// 色変更用グラディエント
        /// </summary>
        public Gradient color;

        /// <summary>
        /// パラメータの上限値
        /// </summary>
        public float maxVal = 1.0f;

        /// <summary>
        /// パラメータ変更用グラフ
        /// </summary>
        public AnimationCurve curve = new AnimationCurve(
            new Keyframe(0.0f, 1.0f),
            new Keyframe(1.0f, 1.0f)
        );
    }
}
