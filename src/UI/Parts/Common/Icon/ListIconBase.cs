using UnityEngine;
using UnityEngine.UI;
using Logic = BattleScene.Logic;
using App;
using App.Model;
using Icon = UI.Parts.Common.Icon;

namespace UI.Parts.Common.Icon
{
    /// <summary>
    /// ユーザー所持アイコン、編成リスト部アイコン向けの基本アイコンクラス。
    /// 必要に応じて親クラスでの処理をオーバーライドして挙動を変更する。
    /// 基本的で共通の挙動、それ以外の挙動はそれぞれの継承クラスで定義する。
    /// </summary>
    public class ListIconBase : ButtonIcon
    {
    }
}
