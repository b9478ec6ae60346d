/*
 * A singleton that lasts across scenes, sets up the CriWare audio runtime and plays SE and BGM
 * through two CriAtomSource components. Awake initializes CriWare, registers the built-in SE and
 * BGM cue sheets and loads saved volumes. Downloaded audio is registered by name as AdxPlayData,
 * and the string and AdxPlayData overloads of PlaySE and PlayBGM resolve through it and add cue
 * sheets as needed. Only one downloaded BGM cue sheet is kept registered: adding one removes the
 * previous one. Volumes are clamped to 0..1; the Set methods change the playing source, while the
 * Save methods only write PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace App
{
    public class SoundManager : Singleton<SoundManager>
    {
        private bool criWareEverInit = false;
        public CriWareInitializer criWareInitializer;
        public GameObject criWareErrorHandler;

        public CriAtomSource seSource;
        public CriAtomSource bgmSource;
		private const string seCueSheetName = "se_build-in";
		private const string bgmCueSheetName = "bgm_build-in";

        public List<string> seAllCueSheetNameList = new List<string>();
        public int currentSeCueSheetNameIndex = -1;

		private const string commonAcfFilePath = "Sounds/Rider.acf";
		private const string seAcbFilePath = "Sounds/" + seCueSheetName + ".acb";
		private const string bgmAcbFilePath = "Sounds/"  + bgmCueSheetName + ".acb";
		private const string bgmAwbFilePath = "Sounds/" + bgmCueSheetName + ".awb";
        private const string previewAcfFilePath = "Sounds/Debug/PreviewRider.acf";
		private string commonAcfFullPath;

		//------------------------
		// BGM用のCueSheet名
		private string currentDownloadBgmCueSheetName;


		/// <summary>
		/// Keyed by adx name; PlaySE(SeId) checks it for an "SE" entry before falling back to the
		/// built-in sheet.
		/// </summary>
		protected Dictionary<string, AdxPlayData> adxDataList = new Dictionary<string, AdxPlayData> ();


        // bgm volume
        private const string BgmVolumeKey = "BgmVolume";
        private const string SeVolumeKey = "SeVolume";
        private const float VolumeMin = 0.0f;
        private const float VolumeMax = 1.0f;
        private const float VolumeDefault = 0.5f;

        /// <summary>
        /// Stays at 0.5 unless Awake finds a saved value.
        /// </summary>
        private float seVolume = VolumeDefault;
        private float bgmVolume = VolumeDefault;

        public float DefaultVolume
        {
            get {return VolumeDefault; }
        }

        public float SEVolume
        {
            get { return this.seVolume; }
        }

        public float BGMVolume
        {
            get { return this.bgmVolume; }
        }

        void Awake()
        {
            DontDestroyOnLoad(gameObject);

            // create sound manager.
			CriWareInitializer initializer = Instantiate(this.criWareInitializer) as CriWareInitializer;
            if (initializer != null)
            {
                initializer.atomConfig.usesInGamePreview = Core.Core.LevelConfig.useInGamePreview;
                // The in-game preview setting switches both the preview flag and the ACF file to
                // the debug preview one.
                initializer.atomConfig.acfFileName = Core.Core.LevelConfig.useInGamePreview ? previewAcfFilePath : commonAcfFilePath;
                initializer.Initialize();
            }
            initializer.transform.SetParent(this.transform);

            var handler = Instantiate(this.criWareErrorHandler) as GameObject;
            handler.transform.SetParent(this.transform);

			// The root "/CRIWARE" object is kept across scene loads and given a CriAtom component
			// if it lacks one, before any cue sheet is added.
			GameObject cw = GameObject.Find("/CRIWARE");
			DontDestroyOnLoad (cw);
			CriAtom cri = cw.GetComponent<CriAtom> ();
			if (cri == null) {
				cw.AddComponent<CriAtom> ();
			}

            // CueSheetのデバイス領域への登録はAwake時点で行う。


            CriAtom.AddCueSheet(seCueSheetName, seAcbFilePath);
			// The built-in sheets are registered at startup so PlaySE(SeId) and PlayBGM(BgmId) can
			// refer to them by name alone; only the BGM sheet has an AWB file.
			CriAtom.AddCueSheet (bgmCueSheetName, bgmAcbFilePath, bgmAwbFilePath);

			// Volume設定
			{
				// Saved values are clamped on load; a missing key keeps the 0.5 default.
				if (PlayerPrefs.HasKey (BgmVolumeKey)) {
					this.bgmVolume = this.ClampVolume (PlayerPrefs.GetFloat (BgmVolumeKey));
				}

				if (PlayerPrefs.HasKey (SeVolumeKey)) {
					this.seVolume = this.ClampVolume (PlayerPrefs.GetFloat (SeVolumeKey));
				}
			}
		}


		//--------------------------------
		// サウンドタイプ別CueSheet追加
        private CriAtomCueSheet CriAddCueSheet(string cueSheetName, string acbFilePath, string awbFilePath = null, SoundType soundType = SoundType.None)
        {
			// BGMのダウンロードファイルは、現在のCueSheetをRemoveして管理する
			if (soundType == SoundType.DownloadBgm) {
				// Passing the field by ref also sets it to null, so a second call cannot remove
				// the same sheet twice. Other sound types return null without loading anything.
				RemoveCueSheet (ref currentDownloadBgmCueSheetName);
				currentDownloadBgmCueSheetName = cueSheetName;
			} else {
				return null;
			}

			// デバイス領域に読み込みを行う。
			var cueSheet = CriAtom.AddCueSheet(cueSheetName, acbFilePath, awbFilePath);
			return cueSheet;
		}

		/// <summary>
		/// A null name does nothing; after removal the caller's variable is set to null.
		/// </summary>
		private void RemoveCueSheet(ref string cueSheetName)
		{
			if (cueSheetName != null)
			{
				CriAtom.RemoveCueSheet(cueSheetName);
				cueSheetName = null;
			}
		}
			


		//-----------------------------
		// AdxPlayData setter/getter

        // 汎用AdxPlayDataデータ
        // DL保存したデータのPlay用
		public void AddAdxData(string adxName, AdxPlayData adxData)
		{
			// A duplicate name is ignored, so the first registered data stays in use.
			if (!this.adxDataList.ContainsKey (adxName)) {
				this.adxDataList.Add (adxName, adxData);
			}
		}

		public bool TryGetAdxData(string adxName, out AdxPlayData adxData)
		{
			return this.adxDataList.TryGetValue (adxName, out adxData);
		}

		// AdxPlayDataの保持状況を取得する
		public bool HasAdxData(string adxName)
		{
			return this.adxDataList.ContainsKey (adxName);
		}

		//　AdxPlayDataの解放処理を呼び出し元でコール
		public void ClearAdxData()
		{
			// Only empties the lookup; no cue sheet is removed from CriAtom here.
			this.adxDataList.Clear ();
		}

		//-----------------------
		// PlaySE

		public CriAtomSource PlaySE(SeId seId)
		{
			// A registered "SE" entry takes priority, and the cue name from SoundDiconary is
			// played from that downloaded sheet.
			if (this.adxDataList.ContainsKey ("SE")) {
				return this.PlaySE ("SE", SoundDiconary.GetSeCueName (seId));
			} else {
				this.seSource.cueSheet = seCueSheetName;
				this.seSource.cueName = SoundDiconary.GetSeCueName (seId);
				this.seSource.volume = this.SEVolume;
				this.seSource.Play ();
				return this.seSource;
			}
		}

        public void StopSE(CriAtomSource source)
        {
            source.Stop();
        }

		//-----------------------
		// PlayBGM

        public void PlayBGM(BgmId bgmId, bool forcePlay = false)
        {
			string cueName = SoundDiconary.GetBgmCueName (bgmId);

			// A cue that is already set is not restarted unless forcePlay is true; StopBGM empties
			// cueName so the next call plays again.
			if (!forcePlay && this.bgmSource.cueName.CompareTo (cueName) == 0) {
				return;
			}				
			this.bgmSource.cueSheet = bgmCueSheetName;
			this.bgmSource.cueName = cueName;
			this.bgmSource.volume = this.BGMVolume;
			this.bgmSource.Play ();
        }

		public void StopBGM()
		{
			if (this.bgmSource != null) {
				this.bgmSource.Stop ();
				// Clearing the cue name means the next PlayBGM is not skipped as a repeat.
				this.bgmSource.cueName = string.Empty;
			}
		}

		public CriAtomSource PlaySE(AdxPlayData adxPlayData, string cueName = "")
		{
			string newCueSheetName = adxPlayData.CueSheetName;
			// Registers the sheet only if CriAtom does not have it yet.
			this.SetSECueSheet (newCueSheetName, adxPlayData.AcbFilePath ());

			seSource.cueSheet = newCueSheetName;
			if (string.IsNullOrEmpty (cueName)) {
				this.seSource.cueName = adxPlayData.CueName;
			} else {
				this.seSource.cueName = cueName;
			}
			this.seSource.volume = this.SEVolume;
			// The low-latency Android voice pool is enabled only on this downloaded-SE path.
			this.seSource.androidUseLowLatencyVoicePool = true;
			this.seSource.Play ();
			return this.seSource;
		}

		public CriAtomSource PlaySE(string adxFileName, string cueName = "")
		{
			AdxPlayData adxPlayData = null;
			if (this.adxDataList.TryGetValue (adxFileName, out adxPlayData)) {
				return this.PlaySE (adxPlayData, cueName);
			} else {
				Debug.LogError ("Cannot find data with adxFileName: " + adxFileName);
				return null;
			}
		}

		// SEを切り替えた時だけ実行されるようにする
		public void SetSECueSheet(string newCueSheetName, string acbFilePath)
		{
			// An empty path loads nothing, so the sheet must already be registered for playback to
			// find it.
			if (!string.IsNullOrEmpty (acbFilePath)) {
				if (CriAtom.GetCueSheet (newCueSheetName) == null) {
					CriAtom.AddCueSheet (newCueSheetName, acbFilePath); 
				}
			}
		}
			

		// 追加したCueSheetからBGMの再生を行う
        public void PlayBGM(AdxPlayData adxPlayData, bool forcePlay = false)
        {
			this.PlayBGM (adxPlayData, adxPlayData.CueName, forcePlay);
		}

		// 追加したCueSheetからBGMの指定再生を行う
		public void PlayBGM(AdxPlayData adxPlayData, string cueName, bool forcePlay = false)
		{
			string newCueSheetName = adxPlayData.CueSheetName;

			// 新しいキューと現在のキューが一緒な場合は、再生を省略する
			if (!forcePlay && (cueName.CompareTo (this.bgmSource.cueName) == 0)) {
				return;
			}
			this.bgmSource.volume = this.BGMVolume;
			// Replaces any previously added downloaded BGM sheet before the new cue is assigned.
			CriAddCueSheet (newCueSheetName, adxPlayData.AcbFilePath (), adxPlayData.AwbFilePath (), SoundType.DownloadBgm);
			bgmSource.cueSheet = newCueSheetName;
			bgmSource.cueName = cueName;
			bgmSource.Play ();
		}
			
		public void PlayBGM(string adxFileName, bool forcePlay = false)
		{
			// The file name doubles as the cue name.
			this.PlayBGM (adxFileName, adxFileName, forcePlay);
		}

		public void PlayBGM(string adxFileName, string cueName, bool forcePlay = false)
		{
			AdxPlayData adxPlayData = null;
			if (this.adxDataList.TryGetValue (adxFileName, out adxPlayData)) {
				this.PlayBGM (adxPlayData, cueName, forcePlay);
			} else {
				Debug.LogError ("Cannot find data with adxFileName: " + adxFileName);
			}
		}

		// BGM再生中、ボリュームを調節するとき呼ばれる
		public void SaveBGMVolume(float volume)
		{
			// Only persists the value; the playing volume changes through SetBGMVolume.
			PlayerPrefs.SetFloat (BgmVolumeKey, this.ClampVolume (volume));
		}

		public void SaveSEVolume(float volume)
		{
			PlayerPrefs.SetFloat (SeVolumeKey, this.ClampVolume (volume));
		}

        // volumeを設定したいタイミングでこれを呼ぶ。
        public void SetBGMVolume(float volume)
        {
            // For example, 1.4 becomes 1.0 and -0.2 becomes 0.0 before reaching the source.
            this.bgmVolume = this.ClampVolume (volume);
            this.bgmSource.volume = this.bgmVolume;
        }

        public void SetSEVolume(float volume)
        {
            this.seVolume = this.ClampVolume (volume);
            this.seSource.volume = this.seVolume;
        }

        private float ClampVolume(float volume)
        {
            return Mathf.Clamp (volume, VolumeMin, VolumeMax);
        }

    }
}
