/*
 * Base contract that the Shell services extend: a settable tier, a start progress value, and an
 * IEnumerator start routine that a caller steps through.
 */
using System.Collections;

namespace Shell
{
	public interface IService
	{
		int serviceTier { get; set; }
		float serviceStartProgress { get; }
		IEnumerator StartService ();
	}
}
