using System;
using System.IO;
using UnityEngine;
using Xunit;

// The host loop and the game's statics are one per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the player afresh with a data folder of its own, and can read what was logged.
/// </summary>
public abstract class HostTest : IDisposable
{
	private readonly TextWriter m_console = Console.Out;
	private readonly StringWriter m_log = new StringWriter();
	protected readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "racer-tests", Guid.NewGuid().ToString("N"));

	protected HostTest()
	{
		Host.Restart();
		Application.persistentDataPath = m_dataPath;
		Console.SetOut(m_log);
	}

	protected string Log
	{
		get { return m_log.ToString(); }
	}

	public virtual void Dispose()
	{
		Host.Restart();
		Console.SetOut(m_console);
		if (Directory.Exists(m_dataPath))
		{
			Directory.Delete(m_dataPath, true);
		}
	}
}
