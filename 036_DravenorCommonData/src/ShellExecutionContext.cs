namespace Dravenor.Common.Data
{
	/// <summary>
	/// Defines on which parent process the process has been invoked. Used to separate
	/// Desktop shell from application execution.
	/// </summary>
	public enum ShellExecutionContext
	{
		Desktop,
		Application,
		/// <summary>
		/// Unknown is last, so the default value is Desktop, not Unknown.
		/// </summary>
		Unknown,

		// Names other parts use for these values.
		WinLogon = Desktop,
		WinLogonContext = Desktop,
		Shell = Desktop,
		USER = Desktop,
		PublishedApplicationContext = Application,
		RemoteDesktopSession = Application,
		RemoteDesktopServices = Application
	}
}
