/*
 * Lists the movement curve kinds: Line, Sin, Cos and Sigm.
 */
namespace Spline
{
	public enum MoveType
	{
		Line,
		Sin,
		Cos,
		Sigm
	}
}
