namespace Shell
{
	public static class PlayerChangeMaskExtensions
	{
		/// <summary>
		/// True when the mask holds any of the flags.
		/// </summary>
		public static bool Has(this PlayerChangeMask mask, PlayerChangeMask flags)
		{
			return (mask & flags) != 0;
		}
	}
}
