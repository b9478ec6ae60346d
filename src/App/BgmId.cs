/*
 * BGM IDs: None is -1, so Title, declared next, implicitly takes 0.
 */
namespace App
{
	public enum BgmId
	{
		None = -1,
		//? ---------------------------------------
		//? BattleBgmIndexCalculatorで利用される値はそのままで、追加のみ可
		//? Debugメニューでのラベルの出力対応が楽になるようにする
		//? -> XXXLabel(XXXBgmId)で取得できるような感じ
		//? ---------------------------------------
		Title,				//title
	}
}
