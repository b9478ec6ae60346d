namespace App
{
	public enum SeId
	{
		/// <summary>
		/// None is -1 so that Click is 0; the values after it feed index calculation, so add new
		/// entries only at the end.
		/// </summary>
		None			= -1,

		//? ---------------------------------------
		//? SystemSeIndexCalculatorで利用される値はそのままで、追加のみ可
		//? ---------------------------------------
		//? システム用
		//? ---------------------------------------
		Click,				// ボタンとか
		Info,				// お知らせ等
		OkOrSkip,			// OKボタンの音
		StrongOk,			// 実行してよざんすか
		MenuSelect,			// おじょんが～
		Unselectable,		// 選択不可
		CancelOrBack,		// キャンセルボタンの音、画面戻り時
		WindowOpen,			// ウィンドウ出現ボタンの音
		WindowClose,		// ウィンドウけしていいかよきゃざんすか
		Swipe,				// スワイプ
		Sortie,				// 取りに行くぞーっ！
		ResultNumber,		// リザルト文字がドババーン！
	}
}
