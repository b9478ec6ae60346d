// Game-server stand-in, download service: the resource server the client's LevelConfig.resourceDomain
// names (PathManager builds https:// URLs on it). It serves the asset bundle manifests and bundles, the
// master bundle, the bundle list and the ADX sound zips with their CRC check list, in the stand-ins'
// own format (the engine stand-in's AssetBundle.cs and the CRI stand-in's CriAtom.cs read it): a
// bundle is JSON listing its assets, data as bytes and art by name only; a sound zip holds
// <name>/<name>.acb, a JSON list of the cue sheet's cues. The master bundle and the bundles and sounds
// the client names from master rows are built from Masters at request time; an image it names (a
// banner) is art, answered with a blank PNG. It listens for TLS on a port of its own, with a
// certificate made at start that the host has the client's WWW trust.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace GameServerStandIn
{
	public partial class GameServer
	{
		private TcpListener downloadListener;

		/// <summary>The resource server's certificate (self-signed for 127.0.0.1, made at start).</summary>
		public X509Certificate2 DownloadCertificate { get; private set; }

		/// <summary>host:port of the resource server, the value the client's LevelConfig.resourceDomain takes.</summary>
		public string ResourceDomain { get { return "127.0.0.1:" + ((IPEndPoint)downloadListener.LocalEndpoint).Port; } }

		/// <summary>Starts the resource server (TLS on a port of its own).</summary>
		private void StartDownloads()
		{
			using (var rsa = RSA.Create(2048))
			{
				var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				var names = new SubjectAlternativeNameBuilder();
				names.AddIpAddress(IPAddress.Loopback);
				request.CertificateExtensions.Add(names.Build());
				using (var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30)))
					DownloadCertificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
			}
			downloadListener = new TcpListener(IPAddress.Loopback, 0);
			downloadListener.Start();
			var l = downloadListener;
			new Thread(() =>
			{
				while (true)
				{
					TcpClient client;
					try { client = l.AcceptTcpClient(); }
					catch { break; }
					ThreadPool.QueueUserWorkItem(_ => ServeDownload(client));
				}
			}) { IsBackground = true, Name = "GameServer downloads" }.Start();
			Write("resource server listening on https://" + ResourceDomain + "/");
		}

		private void StopDownloads()
		{
			if (downloadListener == null) return;
			downloadListener.Stop();
			downloadListener = null;
		}

		/// <summary>One GET over TLS: reads the request head, answers, closes the connection.</summary>
		private void ServeDownload(TcpClient client)
		{
			try
			{
				using (client)
				using (var tls = new SslStream(client.GetStream()))
				{
					tls.AuthenticateAsServer(DownloadCertificate);
					var head = new StringBuilder();
					int b;
					while ((head.Length < 4 || head[head.Length - 1] != '\n' || head[head.Length - 3] != '\n') && (b = tls.ReadByte()) >= 0) head.Append((char)b);
					var line = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Split(' ');
					if (line.Length < 2) return;
					var target = line[1];
					int q = target.IndexOf('?');
					string path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q)).Trim('/');
					var form = new Dictionary<string, string>();
					var query = System.Web.HttpUtility.ParseQueryString(q < 0 ? string.Empty : target.Substring(q + 1));
					foreach (string k in query.AllKeys) if (k != null) form[k] = query[k];

					int status;
					byte[] body;
					lock (sync)
					{
						body = Download(path, out status);
						requests.Add(new ReceivedRequest { Method = line[0], Path = path, Form = form, Headers = new Dictionary<string, string>(), Status = status });
					}
					Write(string.Format("{0} https /{1} -> {2}", line[0], path, status));
					var reply = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") +
						"\r\nContent-Type: application/octet-stream\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
					tls.Write(reply, 0, reply.Length);
					tls.Write(body, 0, body.Length);
					tls.Flush();
				}
			}
			catch (Exception e) when (e is IOException || e is System.Security.Authentication.AuthenticationException || e is ObjectDisposedException)
			{
				Write("resource server: " + e.Message);
			}
		}

		/// <summary>
		/// A download by path: asset/&lt;ab key&gt;/&lt;platform&gt;/... (manifest bundle, bundles, AssetBundleList.json),
		/// asset/&lt;ab key&gt;/Common/Sounds/... (CheckList.txt, sound zips), masterasset/&lt;master key&gt;/&lt;platform&gt;Master/...
		/// (its manifest bundle, the master bundle). A key is its version as 8 hex digits (the KeyGenerator
		/// stand-in's); another version's folder is not served.
		/// </summary>
		private byte[] Download(string path, out int status)
		{
			status = 200;
			var parts = path.Split(new[] { '/' }, 4);
			if (parts.Length == 4 && parts[0] == "asset" && parts[1] == AbVersion.ToString("x8"))
			{
				string folder = parts[2], name = parts[3];
				if (folder == "Common" && name == "Sounds/CheckList.txt") return Encoding.UTF8.GetBytes(CheckList());
				if (folder == "Common" && name.StartsWith("Sounds/"))
				{
					byte[] zip;
					if (SoundZips().TryGetValue(name.Substring("Sounds/".Length), out zip)) return zip;
				}
				else if (name == "AssetBundleList.json") return Encoding.UTF8.GetBytes(BundleList());
				else
				{
					var bundles = Bundles();
					if (name == folder) return ManifestBundle(folder, bundles);
					List<BundleAsset> assets;
					if (bundles.TryGetValue(name, out assets)) return BundleFile(name, assets);
				}
			}
			if (parts.Length == 4 && parts[0] == "masterasset" && parts[1] == MasterVersion.ToString("x8") && parts[2].EndsWith("Master"))
			{
				var bundles = new Dictionary<string, List<BundleAsset>> { { "master", MasterBundleAssets() } };
				if (parts[3] == parts[2]) return ManifestBundle(parts[2], bundles);
				if (parts[3] == "master") return BundleFile("master", bundles["master"]);
			}
			// An image the client names from master rows (banners, gasha banners) is art: a blank one.
			string extension = Path.GetExtension(path).ToLowerInvariant();
			if (parts[0] != "asset" && parts[0] != "masterasset" && (extension == ".png" || extension == ".jpg" || extension == ".jpeg"))
				return BlankPng();
			status = 404;
			return Encoding.UTF8.GetBytes("not found: " + path);
		}

		/// <summary>A blank image: a PNG of one transparent pixel.</summary>
		private static byte[] BlankPng()
		{
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			// 1 x 1, 8 bits a channel, RGBA, no interlace.
			PngChunk(png, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0 });
			var pixels = new MemoryStream();
			using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
				zlib.Write(new byte[] { 0, 0, 0, 0, 0 }, 0, 5);
			PngChunk(png, "IDAT", pixels.ToArray());
			PngChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void PngChunk(Stream png, string type, byte[] data)
		{
			var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			WriteBigEndian(png, (uint)data.Length);
			png.Write(typed, 0, typed.Length);
			WriteBigEndian(png, PngCrc(typed));
		}

		private static void WriteBigEndian(Stream stream, uint value)
		{
			stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
		}

		/// <summary>The CRC-32 a PNG chunk ends with.</summary>
		private static uint PngCrc(byte[] bytes)
		{
			uint crc = 0xFFFFFFFF;
			foreach (var b in bytes)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			return crc ^ 0xFFFFFFFF;
		}

		/// <summary>An asset in a bundle the server builds: data carries bytes, art is named only.</summary>
		private class BundleAsset
		{
			public string Name;
			public string Type;
			public byte[] Bytes;
			public List<string> SubAssets;
		}

		private static byte[] BundleFile(string name, List<BundleAsset> assets)
		{
			var list = assets.Select(a =>
			{
				var d = new Dictionary<string, object> { { "name", a.Name }, { "type", a.Type } };
				if (a.Bytes != null) d["bytes"] = Convert.ToBase64String(a.Bytes);
				if (a.SubAssets != null) d["subAssets"] = a.SubAssets;
				return d;
			}).ToList();
			return Encoding.UTF8.GetBytes(Json(new Dictionary<string, object> { { "name", name }, { "assets", list } }));
		}

		/// <summary>The manifest bundle (named after its folder): each bundle's name, hash (of its file) and dependencies.</summary>
		private static byte[] ManifestBundle(string name, Dictionary<string, List<BundleAsset>> bundles)
		{
			var list = bundles.Select(kv => new Dictionary<string, object> {
				{ "name", kv.Key }, { "hash", Hash(BundleFile(kv.Key, kv.Value)) }, { "dependencies", new string[0] } }).ToList();
			var manifest = Encoding.UTF8.GetBytes(Json(new Dictionary<string, object> { { "bundles", list } }));
			return BundleFile(name, new List<BundleAsset> { new BundleAsset { Name = "AssetBundleManifest", Type = "AssetBundleManifest", Bytes = manifest } });
		}

		private static string Hash(byte[] data)
		{
			using (var md5 = MD5.Create()) return string.Concat(md5.ComputeHash(data).Select(x => x.ToString("x2")));
		}

		/// <summary>AssetBundleList.json (AssetBundleManager.LoadAssetBundleMaster): each bundle's name as its url, crc and size.</summary>
		private string BundleList()
		{
			var list = Bundles().Select(kv =>
			{
				var file = BundleFile(kv.Key, kv.Value);
				return new Dictionary<string, object> {
					{ "url", kv.Key }, { "version", AbVersion }, { "crc", Crc32(file) }, { "type", 0 }, { "size", file.LongLength }, { "useTutorial", false } };
			}).ToList();
			return Json(new Dictionary<string, object> { { "AssetBundleList", list } });
		}

		/// <summary>The master bundle: one ScriptableObject asset a table, its rows as the table's response.</summary>
		private List<BundleAsset> MasterBundleAssets()
		{
			var assets = new List<BundleAsset>();
			foreach (var kv in MasterAssetTypes)
			{
				List<Dictionary<string, object>> rows;
				if (!Masters.TryGetValue(kv.Key, out rows)) continue;
				assets.Add(new BundleAsset {
					Name = "assets/resources/ab/master/" + kv.Value.ToLowerInvariant() + ".asset",
					Type = "App.Model.MasterAssets." + kv.Value,
					Bytes = Encoding.UTF8.GetBytes(Json(new Dictionary<string, object> { { "response", rows } })) });
			}
			return assets;
		}

		/// <summary>The client's master asset classes (App.Model.MasterAssets) by the table they hold.</summary>
		private static readonly Dictionary<string, string> MasterAssetTypes = new Dictionary<string, string> {
			{ "ability_detail", "AbilityDetailAsset" }, { "ap", "ApAsset" }, { "area", "AreaAsset" }, { "banner", "BannerAsset" },
			{ "bgm", "BgmAsset" }, { "book_unit", "BookUnitAsset" }, { "boost", "BoostAsset" }, { "combo", "ComboAsset" },
			{ "combo_member", "ComboMemberAsset" }, { "constant", "ConstantAsset" }, { "emblem", "EmblemAsset" },
			{ "emblem_level", "EmblemLevelAsset" }, { "emblem_recipe", "EmblemRecipeAsset" }, { "evolution_recipe", "EvolutionRecipeAsset" },
			{ "feature", "FeatureAsset" }, { "growth", "GrowthAsset" }, { "guerrilla", "GuerrillaAsset" },
			{ "guild_condition", "GuildConditionAsset" }, { "housing_item", "HousingItemAsset" }, { "icon", "IconAsset" },
			{ "item", "ItemAsset" }, { "item_recipe", "ItemRecipeAsset" }, { "level", "LevelAsset" }, { "quest", "QuestAsset" },
			{ "skill_levelup", "SkillLevelUpAsset" }, { "stage", "StageAsset" }, { "summon", "SummonAsset" },
			{ "tutorial", "TutorialAsset" }, { "unit_attribute", "UnitAttributeAsset" }, { "unit_effect", "UnitEffectAsset" } };

		/// <summary>Every bundle the base manifest lists, by name, with its assets: the bundles the client names by
		/// constant, and those it names from master rows. Art is asked of a bundle by name, so only atlases list
		/// theirs (their sprites, which the client picks by name among the atlas's sub-assets).</summary>
		private Dictionary<string, List<BundleAsset>> Bundles()
		{
			var bundles = new Dictionary<string, List<BundleAsset>>();
			foreach (var name in FixedBundles) bundles[name] = new List<BundleAsset>();
			// CharacterDownloadService: private/character/<resource unit id> (the unit id with its last digit 0).
			foreach (var id in Rows("unit").Select(r => Long(r, "id"))
				.Concat(GashaTables.SelectMany(t => Rows(t)).SelectMany(r => Longs(r, "unit_ids")))
				.Concat(Rows("round").SelectMany(r => Objects(r, "round_units")).Select(u => Long(u, "unit_id"))))
				bundles["private/character/" + (id - id % 10)] = new List<BundleAsset>();
			foreach (var r in Rows("feature")) bundles["public/basic/images/feature/" + Long(r, "id")] = new List<BundleAsset>();
			foreach (var r in Rows("patrol")) bundles["public/basic/patrol/ptl_m" + Long(r, "resource_id").ToString("D3")] = new List<BundleAsset>();
			foreach (var r in GashaTables.SelectMany(t => Rows(t)))
			{
				// PayGashaBannerAssetLoader: the SpriteStudio project and the banner background the row names.
				if (Str(r, "ss_name") != "") bundles["public/basic/ss/" + Str(r, "ss_name").ToLowerInvariant()] = new List<BundleAsset>();
				if (Str(r, "bg_name") != "") bundles["public/add/gashabanner/" + Str(r, "bg_name").ToLowerInvariant()] = new List<BundleAsset>();
			}
			foreach (var r in Rows("round"))
				if (Str(r, "map_background") != "") bundles["private/background/" + Str(r, "map_background").ToLowerInvariant()] = new List<BundleAsset>();
			bundles["public/basic/images/global"] = GlobalAtlases();
			return bundles;
		}

		/// <summary>The atlases of public/basic/images/global, named as IconContent, AtlasNameManager and CreateBase
		/// name them, each listing the sprites of the rows that name one.</summary>
		private List<BundleAsset> GlobalAtlases()
		{
			var atlases = new Dictionary<string, List<string>> {
				{ "Item", new List<string>() }, { "ItemEvolve", new List<string>() }, { "ItemEmblem", new List<string>() },
				{ "Emblem", new List<string>() }, { "UserIcon", new List<string>() }, { "Bgm", new List<string>() },
				{ "ShopIcon", new List<string> { "shop_none" } } };
			foreach (var r in Rows("item"))
			{
				long icon = Long(r, "icon_id");
				// AtlasNameManager.ConvertItemIconAtlasName: the icon id's millions say the atlas.
				string atlas = icon / 1000000 == 411 ? "ItemEvolve" : icon / 1000000 == 413 ? "ItemEmblem" : "Item";
				atlases[atlas].Add("icon_" + icon);
			}
			foreach (var r in Rows("emblem")) atlases["Emblem"].Add("Emb_" + Long(r, "icon_id"));
			foreach (var r in Rows("icon")) atlases["UserIcon"].Add("icon_" + Long(r, "id"));
			foreach (var r in Rows("bgm")) atlases["Bgm"].Add("bgm_" + Long(r, "icon_id"));
			foreach (var r in Rows("shop")) atlases["ShopIcon"].Add("shop_" + Long(r, "icon_id").ToString("00000"));
			return atlases.Select(kv => new BundleAsset {
				Name = "assets/resources/ab/public/basic/images/global/" + kv.Key.ToLowerInvariant() + ".png", Type = "Texture2D",
				SubAssets = kv.Value.Distinct().ToList() }).ToList();
		}

		private static readonly string[] GashaTables = { "pay_gasha", "free_gasha", "premium_gasha", "box_gasha" };

		private IEnumerable<Dictionary<string, object>> Rows(string table)
		{
			List<Dictionary<string, object>> rows;
			return Masters.TryGetValue(table, out rows) ? rows : Enumerable.Empty<Dictionary<string, object>>();
		}

		private static long Long(Dictionary<string, object> row, string field)
		{
			object v;
			return row.TryGetValue(field, out v) && v != null ? Convert.ToInt64(v) : 0;
		}

		private static string Str(Dictionary<string, object> row, string field)
		{
			object v;
			return row.TryGetValue(field, out v) && v != null ? v.ToString() : "";
		}

		private static IEnumerable<long> Longs(Dictionary<string, object> row, string field)
		{
			object v;
			return row.TryGetValue(field, out v) && v is IEnumerable<object> ? ((IEnumerable<object>)v).Select(Convert.ToInt64) : Enumerable.Empty<long>();
		}

		private static IEnumerable<Dictionary<string, object>> Objects(Dictionary<string, object> row, string field)
		{
			object v;
			return row.TryGetValue(field, out v) && v is IEnumerable<object> ? ((IEnumerable<object>)v).OfType<Dictionary<string, object>>() : Enumerable.Empty<Dictionary<string, object>>();
		}

		/// <summary>Bundles the client names by constant: the bundle lists TitlePackage sizes before My page and the
		/// tutorial, the batch loaders' SpriteStudio projects, images and effects, and the battle loader's fixed effects.</summary>
		private static readonly string[] FixedBundles = {
			// SpriteStudio projects (SpriteStudioDownloadService).
			"public/basic/ss/main", "public/basic/ss/card", "public/basic/ss/ui2", "public/basic/ss/ridertop", "public/basic/ss/skill",
			"public/basic/ss/guildeventanime", "public/basic/ss/adventure", "public/basic/ss/gasha2",
			// Images (ImageDownloadService, SSTextureDownloadService).
			"public/basic/images/questselect", "public/basic/images/serieslogo", "public/basic/images/menubackground",
			"public/basic/images/itemcard", "private/images/dliver", "public/add/images/ss",
			// Effects (EffectObjectDownloadService, AnimationClipDownloadService, the basic and battle effect prefabs).
			"public/add/effect/effectobject", "public/add/effect/animationclips", "public/add/effect/materials", "public/add/effect/mesh",
			"public/add/effect/shaders", "public/add/effect/textures", "private/carrier/rid_carrier",
			"public/basic/effect/riderappeareffect", "public/basic/effect/riderappear", "public/basic/effect/riderappearguest",
			"public/basic/effect/enemyappear", "public/basic/effect/spcutin", "public/basic/effect/spcutin_combo",
			"public/basic/effect/secondaryskill", "public/basic/effect/rivalcutin", "public/basic/effect/base_destruction",
			"public/basic/effect/base_recovery", "public/basic/effect/background", "public/basic/effect/e_supportcard",
			"public/basic/effect/status_poison", "public/basic/effect/status_life_heal", "public/basic/effect/status_stun",
			"public/basic/effect/status_up_a", "public/basic/effect/status_up_b", "public/basic/effect/status_down_a",
			"public/basic/effect/status_down_b", "public/basic/effect/extraaction",
			"public/add/effect/effectprefab/common_x_largeexplosion_00", "public/add/effect/effectprefab/common_x_middleexplosionmat_00",
			"public/add/effect/effectprefab/grd_x_plane_00", "public/add/effect/effectprefab/container_gray",
			"public/add/effect/effectprefab/container_brown", "public/add/effect/effectprefab/container_white",
			"public/add/effect/effectprefab/container_gold", "public/add/effect/effectprefab/container_rainbow",
			// The rest of TitlePackage's tutorial list: its battle's riders, enemies, motions, effects and story art.
			"private/character/130010945010", "private/character/124011135010", "private/character/109010114010",
			"private/character/101010313010", "private/character/123010143010", "private/character/116020132010",
			"private/character/124070132010", "private/character/127040111010", "private/character/127050131010",
			"private/character/127030141010", "private/character/301050110010", "private/character/301050130010",
			"private/character/301050140010", "private/character/409030130010",
			"public/basic/motion/rider/rid_gos_0109", "public/basic/motion/rider/rid_kmw_0111", "public/basic/motion/rider/rid_br1_0101",
			"public/basic/motion/rider/rid_dcd_0101", "public/basic/motion/rider/rid_dcd_0112", "public/basic/motion/rider/rid_ryu_0201",
			"public/basic/motion/rider/rid_kmw_0701", "public/basic/motion/rider/rid_wiz_0401", "public/basic/motion/rider/rid_wiz_0501",
			"public/basic/motion/rider/rid_wiz_0301", "public/basic/motion/enemy/common", "public/basic/motion/enemy/en1_km1_0501",
			"public/basic/motion/enemy/en2_br1_0301", "public/add/gashabanner/bg002", "private/background/rid_bg01",
			"public/add/effect/effectprefab/act_l_commonattack08_00", "public/add/effect/effectprefab/hit_x_impact_00",
			"public/add/effect/effectprefab/grd_x_normal_00", "public/add/effect/effectprefab/act_l_commonattack06_00",
			"public/add/effect/effectprefab/act_r_commonattack07_00", "public/add/effect/effectprefab/common_smallsmoke_00",
			"public/add/effect/effectprefab/common_upline_00", "public/add/effect/effectprefab/common_concentration_11",
			"public/add/effect/effectprefab/common_x_largeexplosionmat_00", "public/add/effect/effectprefab/act_x_gunattack01_00",
			"public/add/effect/effectprefab/hit_x_penetration_00", "public/add/effect/effectprefab/act_x_dcd0101spattack01_00",
			"public/add/effect/effectprefab/act_r_swordattack01_00", "public/add/effect/effectprefab/hit_x_impactslash_00",
			"public/add/effect/effectprefab/act_r_spearattack01_00", "public/add/effect/effectprefab/act_l_commonattack04_00",
			"public/add/effect/effectprefab/act_r_commonattack10_00", "public/add/effect/effectprefab/act_r_commonattack03_00",
			"public/add/effect/effectprefab/hit_r_crow_00", "public/add/effect/effectprefab/hit_x_arrow_00",
			"public/add/effect/effectprefab/act_l_commonattack03_00", "public/add/effect/effectprefab/hit_l_crow_00",
			"public/add/effect/effectprefab/act_r_commonattack06_00",
			"private/adv/background/adv_b001", "private/adv/background/adv_b029", "private/adv/background/adv_b016",
			"private/adv/object/adv_o015", "private/adv/object/adv_o014", "private/adv/object/adv_o016",
			"private/adv/character/adv_c010_1_r", "private/adv/character/adv_c001_1_l", "private/adv/character/adv_c001_5_r",
			"private/adv/character/adv_c001_3_l", "private/adv/character/adv_c001_6", "private/adv/character/adv_c001_5_l",
			"private/adv/character/adv_c003_1_r", "private/adv/character/adv_c003_4_r", "private/adv/character/adv_c001_4_l",
			"private/adv/character/adv_c003_5_r", "private/adv/character/adv_c001_2_l", "private/adv/character/adv_c003_2_r" };

		/// <summary>Every cue sheet served, by its zip's path under Sounds (without .zip), with its cue names: the
		/// sheets the client names by constant, the deck BGMs (BGM&lt;bgm id&gt;) and the rounds' BGMs.</summary>
		private Dictionary<string, List<string>> SoundSheets()
		{
			var sheets = new Dictionary<string, List<string>>();
			foreach (var kv in FixedSounds) sheets[kv.Key] = kv.Value.ToList();
			foreach (var name in SingleCueSounds) sheets[name] = new List<string> { name };
			// BattleBatchAssetLoader: the deck BGM "BGM<id>", and the round's map BGMs; a cue outside BGM_Battle has a
			// sheet of its own, named after it.
			var cues = Rows("bgm").Select(r => "BGM" + Long(r, "id"))
				.Concat(Rows("round").SelectMany(r => new[] { Str(r, "map_bgm"), Str(r, "map_fever_bgm") }));
			foreach (var cue in cues)
				if (cue != "" && !sheets["BGM_Battle"].Contains(cue)) sheets[cue] = new List<string> { cue };
			return sheets;
		}

		/// <summary>Cue sheets of several cues: SE (every SE cue the client names), BGM_Game (the scenes' BGMs),
		/// BGM_Battle (BattleBatchAssetLoader's common BGMs), and the sheets whose cues only data not here names
		/// (the battle's SE banks, named by its effect objects; BGM_ADV, named by the story scripts).</summary>
		private static readonly Dictionary<string, string[]> FixedSounds = new Dictionary<string, string[]> {
			{ "SE", new[] { "SE0001", "SE0002", "SE0003", "SE0004", "SE0005", "SE0006", "SE0007", "SE0009", "SE0010", "SE0011",
				"SE0012", "SE0014", "SE0015", "SE0016", "SE0017", "SE0018", "SE0019", "SE0020", "SE0021", "SE0022", "SE0024",
				"SE0025", "SE0026", "SE0027", "SE0030", "SE0031", "SE0032", "SE0033", "SE0034", "SE0036", "SE0037", "SE0038",
				"SE0040", "SE0041", "SE0042", "SE0043", "SE0044", "SE0045", "SE0048", "SE0049", "SE0050", "SE0051", "SE0052",
				"SE0053", "SE0054", "SE0055", "SE0056", "SE0057", "SE0084", "SE0088", "SE0089", "SE0090", "SE0091", "SE0092",
				"SE0093", "SE0094", "SE0095", "SE0096", "SE0097", "SE0098", "SE0099", "SE0100", "SE0101", "SE0102" } },
			{ "BGM_Game", new[] { "BGM0001", "BGM0002", "BGM0003", "BGM0004", "BGM0005", "BGM0006" } },
			{ "BGM_Battle", new[] { "BGM9999", "BGM9998", "JNG1001", "JNG1002" } },
			{ "SPA", new string[0] }, { "WP", new string[0] }, { "AP", new string[0] }, { "BGM_ADV", new string[0] } };

		/// <summary>Cue sheets of one cue named as the sheet (the client plays them by the sheet's name).</summary>
		private static readonly string[] SingleCueSounds = {
			"loginBonus_re1", "loginBonus_item", "j_tansa_start", "j_tansa_return",
			"kyouka_JNG", "kyouka_01", "kyouka_02", "kyouka_03", "kyouka_04", "kyouka_card",
			"j_kakusei_MA", "j_kakusei_MA_se1", "j_kakusei_MA_se2", "j_kakusei_MA_se3",
			"Gasya_Muryou10ren_MA", "Gasya_MuryouTanpatsu_MA", "j_kakin_MA", "Gasya_YuryouTanpatsu_MA", "Gasya_BGM",
			"Gasya_Yuryou10ren", "j_10ren_rider_level1-2", "j_10ren_rider_level3", "j_10ren_rider_level4", "j_10ren_rider_level5",
			"Box_gasha_MA", "Box_gasha_se1", "card_normal", "card_special", "j_emblem_create", "j_emblem_power",
			"BGM1017", "BGM9997" };

		/// <summary>The sound zips by their path under Sounds: &lt;name&gt;/&lt;name&gt;.acb inside, the acb a JSON list of the sheet's cues.</summary>
		private Dictionary<string, byte[]> SoundZips()
		{
			var zips = new Dictionary<string, byte[]>();
			foreach (var kv in SoundSheets())
			{
				string sheet = kv.Key.Split('/').Last();
				var acb = Encoding.UTF8.GetBytes(Json(new Dictionary<string, object> { { "cueSheet", sheet }, { "cues", kv.Value } }));
				using (var ms = new MemoryStream())
				{
					using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
					{
						var entry = zip.CreateEntry(sheet + "/" + sheet + ".acb");
						// A fixed time keeps the zip's bytes, and so its CRC, the same on every build.
						entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
						using (var s = entry.Open()) s.Write(acb, 0, acb.Length);
					}
					zips[kv.Key + ".zip"] = ms.ToArray();
				}
			}
			return zips;
		}

		/// <summary>CheckList.txt (AdxAssetLoader): a line a zip, path TAB CRC32 (8 hex digits) TAB size.</summary>
		private string CheckList()
		{
			return string.Concat(SoundZips().Select(kv => kv.Key + "\t" + Crc32(kv.Value).ToString("X8") + "\t" + kv.Value.Length + "\n"));
		}

		private static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (var x in data)
			{
				crc ^= x;
				for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return ~crc;
		}
	}
}
