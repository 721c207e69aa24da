/*
 * Declares a timer period range struct and one-shot/periodic mode enum.
 */
namespace AT
{
	public struct TimerCaps
	{
		public int periodMin;
		public int periodMax;
	}

	public enum TimerMode
	{
		OneShot,
		Periodic
	}
}
