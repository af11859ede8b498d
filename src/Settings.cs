using UnityEngine;

/// <summary>
/// The game's settings, on the RaceControl object: saved to Settings.sav through CloudSave and kept in
/// step with its cloud copy.
/// </summary>
public class Settings : CloudSave
{
	private const int c_saveVersion = 1;
	private const string c_filename = "Settings.sav";

	private static bool s_cloudSync = true;
	private static Settings s_instance = null;

	private bool m_isLoaded = false;

	/// <summary>
	/// Whether saves are kept in the cloud; changing it saves.
	/// </summary>
	public static new bool CloudSync
	{
		get
		{
			return s_cloudSync;
		}
		set
		{
			if (value != s_cloudSync)
			{
				s_cloudSync = value;
				if (s_instance != null)
				{
					s_instance.Save();
				}
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		s_instance = this;
		Load();
		m_isLoaded = true;
	}

	protected override void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
		base.OnDestroy();
	}

	private void Update()
	{
		base.CloudSync();
	}

	protected override int SaveVersion
	{
		get
		{
			return c_saveVersion;
		}
	}

	protected override string Filename
	{
		get
		{
			return c_filename;
		}
	}

	protected override LoadStatus Load(ReadSerialiser _serialiser, bool _additive)
	{
		bool cloudSync = s_cloudSync;
		_serialiser.Serialise(ref cloudSync);
		if (!_serialiser.Sentinal())
		{
			return LoadStatus.Corrupted;
		}

		s_cloudSync = cloudSync;
		return LoadStatus.Success;
	}

	protected override bool Save(WriteSerialiser _serialiser)
	{
		_serialiser.Serialise(ref s_cloudSync);
		return _serialiser.Sentinal();
	}

	protected override void OnSaveDataUpdated()
	{
		Save();
	}

	protected override bool ReadyForCloudSync
	{
		get
		{
			return m_isLoaded;
		}
	}
}
