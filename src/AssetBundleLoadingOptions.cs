/*
 * Bit flags for how a bundle loads; controllers test FORCE_RELOAD and CHECK_LOCALIZATION.
 */
using System;

[Flags]
public enum AssetBundleLoadingOptions
{
	FORCE_RELOAD = 1,
	OPTIONAL = 2,
	CHECK_LOCALIZATION = 4,
}
