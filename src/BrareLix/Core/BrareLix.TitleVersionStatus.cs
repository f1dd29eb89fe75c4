/*
 * Lifecycle status of a title version, numbered from Deprecate (0) to Test (3).
 */
namespace BrareLix.Core
{
	public enum TitleVersionStatus
	{
		Deprecate = 0,
		Available = 1,
		Current = 2,
		Test = 3,
	}
}
