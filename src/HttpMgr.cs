/// <summary>
/// GameRoot's per-frame HTTP pump.
/// </summary>
public static class HttpMgr
{
	public static void ForUpdate()
	{
		// Nothing in these scripts queues HTTP requests, so there is nothing to pump.
	}
}
