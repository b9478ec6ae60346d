/*
 * Wraps one comma-separated script line, splitting it into fields read by index, with the first
 * field as the command name; it also carries loaded assets and a finish callback for the player.
 */
using UnityEngine;
using System;
using App;
public class AdvCommand
{
	//DL種別
	public const string DlBgm = "bgm"; //BGM
	public const string DlSe = "se"; //SE
	public const string DlEffect = "effect"; //エフェクト
	public const string DlBg = "bg"; //背景
	public const string DlChara = "chara"; //キャラ
	public const string DlObj = "obj"; //オブジェクト

	public Action<AdvCommand> onFinishCommand;

	public string line;
	string[] args;

	//アセット
	public Sprite sprite;
	public AdxPlayData adxPlayData;
	public GameObject effectPrefab;

	public AdvCommand(string line)
	{
		this.line = line;
		this.args = line.Split(',');
	}

	public string this[int i]
	{
		get
		{
			// An index past the last field logs a warning and returns null instead of throwing;
			// for example, "bg,room" has Length 2, so this[2] is null.
			if (i >= this.args.Length) {
				Debug.LogWarningFormat ("index out of range. index:{0}, line:{1}, len:{2}", i, line, args.Length);
				return null;
			}
			return this.args[i];
		}
	}

	public string Command
	{
		get
		{
			return this[0];
		}
	}

	public int Length
	{
		get
		{
			return args.Length;
		}
	}
}
