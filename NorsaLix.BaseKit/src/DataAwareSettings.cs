namespace NorsaLix.BaseKit
{
	/// <summary>
	/// 20000 ms equals the 20 s HttpRequestTimeoutSeconds.
	/// </summary>
	public static class DataAwareSettings
	{
        // Reload timeout in milliseconds
        public static int reloadTimeout = 20000;
	}
}
