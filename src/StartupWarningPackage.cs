/*
 * Empty package type marked obsolete, adding nothing to PackageBase.
 */
using System;

[Obsolete("廃止予定")]
public class StartupWarningPackage : PackageBase
{
	public StartupWarningPackage()
	{
	}
}
