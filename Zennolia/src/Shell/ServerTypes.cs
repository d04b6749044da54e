/*
 * Results of server start-up and reported server states; Success and Active are 0, the defaults.
 */
namespace Shell
{
	public enum ServerInitializationResult
	{
		Success,
		Blocked,
		Maintenance,
		Deprecated,
		Banned,
		Failed,
		GateServerError,
		InvalidSwitchToken,
	}

	public enum ServerStatus
	{
		Active,
		Maintenance,
		MaintenancePending,
		Deprecated,
		Error,
	}
}
