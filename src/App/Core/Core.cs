
/*
 * Holds app, level and effect configuration, loaded once by the static constructor on first use;
 * the level configuration depends on the app configuration's build level.
 */
namespace App.Core{
	public static class Core{		

		static Core(){	
			Config = AppConfig.Load ();			
			// Must follow the Config assignment, since it reads Config.buildLevel.
			LevelConfig = LevelConfig.Load (Config.buildLevel);
			EffectConfig = EffectConfig.Load ();
		}

		public static string DomainApp{ 
			get{
				return LevelConfig.Domain;
			} 
		}			
		public static AppConfig Config{ 
			get; 
			private set;
		}
		public static LevelConfig LevelConfig{
			get;
			private set;
		}
		public static EffectConfig EffectConfig{
			get;
			private set;
		}
	}
}
