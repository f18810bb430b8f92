/*
 * Office releases keyed by major version number; 13 has no member.
 */
namespace caltevia.Common.Core
{
	public enum OfficeVersion : int
	{
		Unknown = 0,
		Older = 9,
		OfficeXp = 10,
		Office2003 = 11,
		Office2007 = 12,
		Office2010 = 14,
		Office2013 = 15,
		Office2016 = 16,
		Newer = 17
	}
}
