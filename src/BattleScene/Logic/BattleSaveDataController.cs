/*
 * Keeps battle progress in an encrypted file under the persistent data path so an interrupted
 * battle can be resumed, together with a retry record of the last server request. Callers fill the
 * data through Write or CreateKeyToken, which set the Write state that Save requires; Load reads
 * the file back into the Load state that Read requires. A PlayerPrefs counter of loads and the
 * saved app version decide in ValidateSaveFile whether the file may be used, and
 * ValidateBattleToken asks the server whether the saved key token is still valid. Battle speed and
 * auto mode are kept separately as JSON in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using UnityEngine;
using App.Service;
using App.Util;
using App.Model;

namespace BattleScene.Logic
{
	public partial class BattleSaveDataController : Singleton<BattleSaveDataController>
	{
		private const string BattleSaveCount = "BattleSaveCount";
		private const string ContinueCount = "ContinueCount";
		/// <summary>
		/// Holds the app version of the last save; a mismatch makes ValidateSaveFile delete the
		/// file.
		/// </summary>
		private const string BattleSaveAppVersion = "BattleSaveAppVersion";
		private const string BattleConfig = "BattleConfig";

		private const string fileName = "temp.dat";
		private string filePath;

		[SerializeField]
		private BattleSaveData saveData;

		[SerializeField]
		private BattleConfigData configData;

		// PlayerPrefsの参照回数(ファイルを開いた回数）
		[SerializeField]
		private int referenceCount;

		[SerializeField]
		private string appVersion;

		public bool HasValidatedBattleToken { get; private set; }

		private void Awake()
		{
			HasValidatedBattleToken = false;

			filePath = Application.persistentDataPath + "/" + fileName;

			state = SaveDataState.None;

			// Restores the load count across restarts; PlayerPrefs.GetInt gives 0 when the key is
			// absent.
			referenceCount = PlayerPrefs.GetInt(BattleSaveCount);


			DontDestroyOnLoad(this);
		}

		public void Reset()
		{
			saveData = new BattleSaveData();
			// In the Reset state a later Save is skipped until Write, Enable, Disable or
			// CreateKeyToken set the Write state.
			state = SaveDataState.Reset;
		}

		public void Clear()
		{
			if (IsExists())
			{
				System.IO.File.Delete(filePath);
			}

			PlayerPrefs.DeleteKey(BattleSaveCount);
			referenceCount = 0;

			PlayerPrefs.DeleteKey(ContinueCount);
			PlayerPrefs.DeleteKey(BattleSaveAppVersion);

			PlayerPrefs.Flush();

			Reset();
		}

		public void Disable()
		{
			// Forcing Write lets Save persist the flag even when nothing else changed.
			state = SaveDataState.Write;
			saveData.bEnabled = false;
			Save();
		}
		public void Enable()
		{
			state = SaveDataState.Write;
			saveData.bEnabled = true;
			Save();
		}

		public int ReadContinueCount()
		{
			return PlayerPrefs.GetInt(ContinueCount);
		}

		public void SaveContinueCount(int continueCount)
		{
			PlayerPrefs.SetInt(ContinueCount, continueCount);
			PlayerPrefs.Flush();
		}

		/// <summary>
		/// Writes only in the Write state; afterwards the load counter returns to 0 and the current
		/// app version is recorded, so a fresh save is again readable up to the configured limit.
		/// </summary>
		public void Save()
		{
			if (state != SaveDataState.Write)
			{
				Debug.LogWarning("Save data is not written, skip save.");
				return;
			}

			string saveString = Serialize(saveData);

			if (bEncrypt == true)
			{
				saveString = Cryptographer.Encrypt(CipherKey, saveString);
			}

			System.IO.File.WriteAllText(filePath, saveString, Encoding.UTF8);

			state = SaveDataState.Save;

			PlayerPrefs.SetInt(BattleSaveCount, 0);
			referenceCount = 0;

			PlayerPrefs.SetString(BattleSaveAppVersion, Versions.App);

			PlayerPrefs.Flush();
		}

		public bool IsExists()
		{
			return System.IO.File.Exists(filePath);
		}

		public bool ValidateSaveFile()
		{
			HasValidatedBattleToken = false;

			//ファイル調査してない
			if (!IsExists())
			{
				return false;
			}

			if (PlayerPrefs.GetString(BattleSaveAppVersion) != Versions.App)
			{
				Clear();
				return false;
			}

			// チュートリアル中はセーブ回復しない。
			if (TutorialManager.Instance.IsInTutorial && !TutorialManager.Instance.IsDoneNavigation(TutorialManager.NavigationId.InitBattleClear))
			{
				// During the tutorial, before InitBattleClear, the file counts as valid without
				// checking the load limit.
				return true;
			}
			Debug.Log("tutorial : " + TutorialManager.Instance.IsInTutorial + " nav : " + TutorialManager.Instance.IsDoneNavigation(TutorialManager.NavigationId.InitBattleClear));

			// With the constant missing the limit is 0, so the check below always clears the file;
			// with a limit of 1 the file is dropped after one Load, since Load raises the counter
			// to 1.
			int maxReferenceCount = App.Data.Constant.GetIntValue("battle_max_save_read_count", 0);

			//1度リトライ起動したらもうデータを復帰できない
			if (maxReferenceCount <= referenceCount)
			{
				Clear();
				return false;
			}

			return true;
		}

		public IEnumerator ValidateBattleToken()
		{
			Debug.Log("Check battle token...");
			HasValidatedBattleToken = false;

			// Reads a separate copy, leaving saveData and the state untouched.
			var temp = LoadFile();
			if (temp == null) yield break;

			long   battleId    = 0;
			string battleToken = string.Empty;
			int    roundOffset = 0;
			string keyToken    = string.Empty;

			BattleSaveDataChecker.RetryRequestState reqState = checker.CheckRequestState(temp, out battleId, out battleToken, out roundOffset, out keyToken);
			if (reqState == BattleSaveDataChecker.RetryRequestState.None) yield break;
			// A disabled file is still checked when the pending request is a continue.
			if (reqState != BattleSaveDataChecker.RetryRequestState.RetryContinue && temp.bEnabled == false)
			{
				Debug.Log("file is disabled.");
				yield break;
			}

			Debug.Log("Request state = " + reqState + " token[" + keyToken + "] Battle[" + battleId + "/" + battleToken + "/" + roundOffset + "]");

			var service = new BattleService();
			yield return service.RequestValidate(keyToken, battleToken, battleId, roundOffset);

			// On a failed or missing response the file is kept and HasValidatedBattleToken stays
			// false.
			if (service.ResponseBattleValidate == null || service.ResponseBattleValidate.IsError)
				yield break;

			if (!service.ResponseBattleValidate.is_valid)
				Clear();	// データ削除

			HasValidatedBattleToken = service.ResponseBattleValidate.is_valid;
			Debug.Log("Validation : " + HasValidatedBattleToken);
		}

		public IEnumerator Load()
		{
			Debug.Log("Try to load resume data.");
			if (!System.IO.File.Exists(filePath))
			{
				yield break;
			}

			// A second call after a successful load returns early, so the counter is not raised
			// twice.
			if (state == SaveDataState.Load)
			{
				Debug.LogWarning("SaveData should be loaded.");
				yield break;
			}

			saveData = LoadFile();
			yield return checker.Retry(saveData);

			if (saveData != null)
			{
				state = SaveDataState.Load;

				// Each successful load is counted and flushed at once, so a crash during the
				// resumed battle still counts toward battle_max_save_read_count.
				referenceCount++;

				PlayerPrefs.SetInt(BattleSaveCount, referenceCount);
				PlayerPrefs.Flush();

				if (IsAbortedFile())
				{
					Debug.Log("File is aborted file : round : " + saveData.battleInfo.currentRoundNum);
				}
			}
		}
	}

	// Encryption
	public partial class BattleSaveDataController
	{
		private BattleSaveDataChecker checker = new BattleSaveDataChecker();

		private const string CipherKey = "CIPHER_KEY_PLACEHOLDER";

		private const int KeyTokenLength = 32;

		private readonly bool bEncrypt = true;
	}

	// File IO
	public partial class BattleSaveDataController
	{
		/// <summary>
		/// Set by ReadBattleStart; RequestEndTransaction takes the battle token from it and sends
		/// an empty one if it was never read.
		/// </summary>
		private ResponseBattleStart tempBattleStart = null;

		private BattleSaveData LoadFile()
		{
			if (!System.IO.File.Exists(filePath))
			{
				return null;
			}

			BattleSaveData tempSaveData = null;
			try
			{
				string saveData = System.IO.File.ReadAllText(filePath);

				// An empty file yields null like a missing one; decryption or parse errors are
				// logged and also give null.
				if (!string.IsNullOrEmpty(saveData))
				{
					if (bEncrypt == true)
					{
						saveData = Cryptographer.Decrypt(CipherKey, saveData);
					}

					tempSaveData = Deserialize<BattleSaveData>(saveData);
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
			return tempSaveData;
		}

		private enum SaveDataState
		{
			None,
			Reset,
			Load,
			Save,
			Write,
		}

		private SaveDataState state = SaveDataState.None;

		public bool IsLoaded()
		{
			return state == SaveDataState.Load;
		}


		public bool IsAbortedFile()
		{
			if (!IsLoaded())
			{
				return false;
			}

			// A file that is not on its first round counts as aborted.
			return !saveData.IsFirstRound();
		}

		public void Read(IBattleSaveDataReadWriter rw)
		{
			if (!IsLoaded())
			{
				Debug.LogWarning("Save data is not loaded, can't read battle data.");
				return;
			}

			if (rw != null)
			{
				rw.Read(saveData);
			}
		}

		public void Write(IBattleSaveDataReadWriter rw)
		{
			if (rw != null)
			{
				rw.Write(saveData);
				// Only marks the data dirty; nothing reaches disk until Save is called.
				state = SaveDataState.Write;
			}
		}


		/// <summary>
		/// ToResponse and ToJson use JsonFx for values embedded as strings inside the save data,
		/// while Serialize and Deserialize use JsonUtility for the file and config themselves.
		/// </summary>
		public T ToResponse<T>(string response) 
		{
			T model = default(T);
			try
			{
				model = JsonFx.JsonReader.Deserialize<T>(response);
			}
			catch (JsonFx.JsonDeserializationException e)
			{
				Debug.LogError(e.Message + "[" + e.Index + "]\n" + e.StackTrace);
			}
			return model;
		}

		public string ToJson<T>(T obj)
		{
			var result = string.Empty;
			try
			{
				result = JsonFx.JsonWriter.Serialize(obj);
			}
			catch (JsonFx.JsonSerializationException e)
			{
				Debug.LogError(e.Message + "\n" + e.StackTrace);
			}

			return result;
		}

		public T Deserialize<T>(string data)
		{
			T result = default(T);
			try
			{
				result = JsonUtility.FromJson<T>(data);
			}
			catch( ArgumentException e )
			{
				Debug.LogError( e.Message + ": " + e.StackTrace ) ;
			}
			return result;
		}

		public string Serialize<T>(T obj)
		{
			return JsonUtility.ToJson(obj, true);
		}
	}

	// BattleConfig
	public partial class BattleSaveDataController
	{
		/// <summary>
		/// バトル倍速設定取得
		/// </summary>
		public int GetBattleConfigSpeed()
		{
			if (configData == null)
			{
				// Config is read from PlayerPrefs on first use; the setters change only memory
				// until SaveBattleConfig() is called.
				LoadBattleConfig(out configData);
			}
			return configData.battleSpeed;
		}

		/// <summary>
		/// バトル倍速設定
		/// </summary>
		public void SetBattleConfigSpeed(int speed)
		{
			if (configData == null)
			{
				LoadBattleConfig(out configData);
			}
			if (configData.battleSpeed != speed)
			{
				configData.battleSpeed = speed;
			}
		}
		/// <summary>
		/// オート設定取得
		/// </summary>
		public bool GetBattleConfigeAutoMode()
		{
			if (configData == null)
			{
				LoadBattleConfig(out configData);
			}
			return configData.battleAutoMode;
		}

		/// <summary>
		/// オート設定
		/// </summary>
		public void SetBattleConfigAutoMode(bool enable)
		{
			if (configData == null)
			{
				LoadBattleConfig(out configData);
			}
			if (configData.battleAutoMode != enable)
			{
				configData.battleAutoMode = enable;
			}
		}

		private void LoadBattleConfig(out BattleConfigData data)
		{
			string saveData = PlayerPrefs.GetString(BattleConfig);
			if (!string.IsNullOrEmpty(saveData))
			{
				data = Deserialize<BattleConfigData>(saveData);
			}
			else
			{
				// When no config is stored, a new BattleConfigData with its field defaults is
				// used.
				data = new BattleConfigData();
			}
		}
		private void SaveBattleConfig(BattleConfigData data)
		{
			string saveData = Serialize(data);
			PlayerPrefs.SetString(BattleConfig, saveData);
			PlayerPrefs.Flush();
		}
		public void SaveBattleConfig()
		{
			if (configData != null)
			{
				SaveBattleConfig(configData);
			}
		}
	}

	// BattleDataRead/Write
	public partial class BattleSaveDataController
	{
		public Battle ReadBattle(BattleSaveData data)
		{
			return ToResponse<Battle>(data.battleInfo.battle);
		}

		public ResponseBattleStart ReadBattleStart(BattleSaveData data)
		{
			tempBattleStart = ToResponse<ResponseBattleStart>(data.battleInfo.StartResponse);
			return tempBattleStart;
		}

		public void WriteBattle(BattleSaveData data, Battle battle)
		{
			data.battleInfo.battle = this.ToJson(battle);
		}

		public string CreateKeyToken(long battleID, BattleSaveData.RetryRequestInfo.TokenType type, Dictionary<string, string> reqParams, int offset = 0)
		{
			System.Random r = new System.Random((int)DateTime.Now.Ticks);
			StringBuilder keyToken = new StringBuilder();
			for (int i = 0; i < KeyTokenLength; i++)
			{
				// Each character is an upper-case letter: 26 * r.NextDouble() + 65 lies in [65,
				// 91) and is floored to 65..90, e.g. 0.5 gives 78, which is 'N'.
				char ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * r.NextDouble() + 65)));
				keyToken.Append(ch);
			}
			
			string token = keyToken.ToString();

			// Persists the token and request parameters at once, so after a crash the request can
			// still be resent or validated.
			saveData.SetRetryKey(token, battleID, type, ToJson(reqParams), offset);
			state = SaveDataState.Write;
			Save();

			Debug.Log("KeyToken = " + token);
			return token;
		}

		public void GetRetryParam(out Dictionary<string, string> reqParams)
		{
			reqParams = ToResponse<Dictionary<string, string>>(saveData.retryRequestInfo.postData);
			// tkey is added here because the typed BattleService methods store the parameters
			// before adding it; without this the resent request would carry no token.
			reqParams.Add("tkey", saveData.retryRequestInfo.keyToken);
		}

		public IEnumerator RequestEndTransaction(BattleService service)
		{
			var keyToken = saveData.retryRequestInfo.keyToken;
			var roundOffset = saveData.retryRequestInfo.roundOffset;
			var battleId = saveData.retryRequestInfo.battleId;
			var battleToken = string.Empty;
			if(tempBattleStart != null)
			{
				battleToken = tempBattleStart.battle_token;
			}

			yield return service.RequestEndTransaction(keyToken, battleToken, battleId, roundOffset);

			// The retry key stays saved if the call fails, so ending the transaction can be tried
			// again.
			if (service.ResponseEndTransaction != null && !service.ResponseEndTransaction.IsError)
			{
				// リトライ情報をクリアする
				this.saveData.ClearRetryKey();
				this.state = SaveDataState.Write;
				this.Save();
			}
		}
	}
}
