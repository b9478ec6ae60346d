/*
 * Holds the directory and file names used to play an ADX cue. It builds full ACB and AWB paths by
 * joining TargetDir with each name, and the AWB path is null when no AWB file name is set.
 */
namespace App
{
	public class AdxPlayData
	{
		public AdxPlayData()
		{
		}

		public string TargetDir
		{
			get ;
			set ;
		}
		public string AcbFileName
		{
			get ;
			set ;
		}

		public string AwbFileName
		{
			get ;
			set ;
		}

		public string CueSheetName
		{
			get ;
			set ;
		}

		public string CueName
		{
			get ;
			set ;
		}

		public string ZipCrc
		{
			get ;
			set ;
		}

		public string AcbFilePath()
		{
			return PathManager.Combine( TargetDir , AcbFileName ) ;
		}

		public string AwbFilePath()
		{
			if( AwbFileName == null )
			{
				return null ;
			}
			return PathManager.Combine( TargetDir , AwbFileName ) ;
		}
	}
}
