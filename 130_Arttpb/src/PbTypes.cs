/*
 * Lists the kinds of allocation, with None as the zero default.
 */
namespace Arttpb
{
	public enum PbTypes
	{
		None,
		Tt,
		Hd
	}
}
