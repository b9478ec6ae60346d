namespace UI.Module.Rider.Deck
{
	/// <summary>
	/// ドラッグ対象を判断するためのタイプ
	/// </summary>
	public enum DragTargetType
	{
		/// <summary>
		/// Tells apart where a drop came from.
		/// </summary>
		None,			// 対象外
		RiderList,		// ライダーリスト（選択中のもの）からのドロップ
		RiderDeckList,	// ライダーデッキスロットのリストからのドロップ
	}
}
