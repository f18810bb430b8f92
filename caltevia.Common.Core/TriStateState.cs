/*
 * Distinguishes null, unknown and present values; default(TriStateState) is Null.
 */
namespace caltevia.Common.Core
{
	public enum TriStateState : int
	{
		Null = 0,
		UnknownValue = 1,
		Value = 2
	}
}
