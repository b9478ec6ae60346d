/*
 * Base class of the master data models, giving each one a debug dump of its public fields to the
 * Unity console.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace App.Model
{
    /// <summary>
    /// マスターデータモデルベースクラス
    /// </summary>
    public class ModelBase
    {

        /// <summary>
        /// プロパティをUnityEditor上に表示
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public void DebugProperties()
        {
            System.Type type = GetType();
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().Name);
            // GetFields returns public fields, including public constants such as the key strings
            // of Constant, which are printed too.
            FieldInfo[] properties = type.GetFields();
            foreach (FieldInfo prop in properties)
            {
                string propName = prop.Name;
                // A null field value, such as an unset string, makes ToString throw here.
                string val = prop.GetValue(this).ToString();
                sb.Append(string.Format(" [{0}:{1}]", propName, val));
            }
            UnityEngine.Debug.Log(sb.ToString());
        }
    }
}
