/*
 * Carries a percentage to progress handlers and a Cancel flag they can set to stop the cipher
 * loop.
 */
using System;

internal sealed class ProgressEventArgs : EventArgs
{
	public int Percent;

	public bool Cancel;

	public ProgressEventArgs()
	{
	}

	public ProgressEventArgs(int percent)
	{
		Percent = percent;
	}

	public ProgressEventArgs(int percent, bool cancel)
	{
		Percent = percent;
		Cancel = cancel;
	}
}
