/// <summary>
/// Where a tutorial "call" command keeps the values its screen step reads:
/// "call,&lt;step&gt;,offsetX,offsetY,duration,loopCount" (index 0 is the command, 1 the step key).
/// </summary>
public static class NavigationKeys
{
	/// <summary>矢印の表示位置のずれ（画面X）</summary>
	public const int Arrow_OffsetScreenX = 2;
	/// <summary>矢印の表示位置のずれ（画面Y）</summary>
	public const int Arrow_OffsetScreenY = 3;
	/// <summary>矢印のフェード時間（ミリ秒）</summary>
	public const int Arrow_Duration = 4;
	/// <summary>矢印の繰り返し回数</summary>
	public const int Arrow_LoopCount = 5;
}
