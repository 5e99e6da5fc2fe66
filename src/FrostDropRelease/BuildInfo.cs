/*
 * Holds the release version string and numeric build number as constants.
 */
namespace FrostDropRelease
{
	static class BuildInfo
	{
		public const string Version = "1.0";
		public const long BuildNumber = 20261029;
	}
}
