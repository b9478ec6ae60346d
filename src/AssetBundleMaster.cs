using System.Collections.Generic;

/// <summary>
/// アセットバンドルマスタクラス
/// </summary>
public class AssetBundleMaster
{
	/// <summary>
	/// アセットバンドル情報クラス
	/// </summary>
	public class AssetInfo
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AssetInfo() { }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="url">URL</param>
		/// <param name="version">バージョン</param>
		/// <param name="crc">CRC</param>
		/// <param name="type">コンテンツ種別</param>
		/// <param name="size">サイズ</param>
		public AssetInfo(string url, uint version, uint crc, uint type, long size, bool useTutorial)
		{
			// Holds one asset bundle entry as deserialised from master data; the parameterless
			// constructor keeps it usable by deserialisers.
			this.url = url;
			this.version = version;
			this.crc = crc;
			this.type = type;
			this.size = size;
			this.useTutorial = useTutorial;
		}

		/// <summary>
		/// URLを取得
		/// </summary>
		/// <value>URL</value>
		public string url
		{
			get;
			set;
		}

		/// <summary>
		/// バージョンを取得
		/// </summary>
		/// <value>バージョン</value>
		public uint version
		{
			get;
			set;
		}

		/// <summary>
		/// CRCを取得
		/// </summary>
		/// <value>CRC</value>
		public uint crc
		{
			get;
			set;
		}

		/// <summary>
		/// コンテンツ種別を取得
		/// </summary>
		public uint type
		{
			get;
			set;
		}

		/// <summary>
		/// サイズ
		/// </summary>
		public long size
		{
			get;
			set;
		}

		/// <summary>
		/// チュートリアルで使用するかどうか
		/// </summary>
		public bool useTutorial
		{
			get;
			set;
		}

	}

	/// <summary>
	/// アセットバンドル情報リスト
	/// </summary>
	public List<AssetInfo> AssetBundleList = new List<AssetInfo>();

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public AssetBundleMaster()
	{
	}
}
