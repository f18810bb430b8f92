/*
 * Identifies the four Office host applications; numbered from zero, Word first.
 */
namespace caltevia.Common.Core.Helper
{
	public enum OfficeApplication : int
	{
		Word,
		Excel,
		PowerPoint,
		Outlook
	}
}
