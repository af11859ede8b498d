/*
 * Loads and saves one encrypted file for a subclass. It keeps a local copy and, when the cloud
 * document store is available, a copy in the store's directory. Load restores a missing local file
 * from a downloaded cloud copy, reads the local file, then reads the cloud file additively, and
 * sets m_canSaveToCloud from the results. Save writes the local file and copies it to the cloud
 * only while that flag holds, and CloudSync retries the cloud read to set the flag again.
 */
using UnityEngine;
using System.IO;
using System.Security.Cryptography;

public abstract class CloudSave : MonoBehaviour
{
	/// <summary>
	/// Starts false, so nothing is copied to the cloud before Load or CloudSync has checked the
	/// cloud copy.
	/// </summary>
	protected bool m_canSaveToCloud = false;

	protected virtual void Awake()
	{
		// The handler is removed from this static event in OnDestroy, so a destroyed component is
		// not called.
		GPCloudStore.documentStoreUpdatedEvent += OnDocumentStoreUpdated;
	}
	
	protected virtual void OnDestroy()
	{
		GPCloudStore.documentStoreUpdatedEvent -= OnDocumentStoreUpdated;
	}

	protected virtual void OnDocumentStoreUpdated(string _filename, bool _isDownloaded)
	{
		// Download completions (true) leave the flag alone; only other updates to this component's
		// file disable cloud saving.
		if (!_isDownloaded &&
			_filename == Filename)
		{
			// The document has been updated by another
			// source, don't touch it until the game has restarted them
			// and we can resync our state.
			Debug.Log(string.Format("Save: Document updated in cloud, cloud saving disabled {0}", Filename));
			m_canSaveToCloud = false;
		}
	}

	//
	// Load
	//
	protected virtual void Load()
	{
		// Removes a file in the cloud directory that the store does not track, so the existence
		// checks below see only tracked files.
		CloudUtils.DeleteUnmanagedCloudFile(Filename);

		string localPath = CloudUtils.LocalFilePath(Filename);
		string cloudPath = CloudUtils.CloudFilePath(Filename);

		bool isCloudAvailable = CloudUtils.DocumentStoreAvailable;
		bool cloudFileExists = false;
		bool cloudFileDownloaded = false;
		bool restoredFromCloud = false;

		if (isCloudAvailable)
		{
			if (File.Exists(cloudPath))
			{
				cloudFileExists = CloudUtils.IsFileInCloud(Filename);
				// When the store tracks the file but has no local copy yet, this starts a download
				// and returns false, so the cloud copy is ignored on this pass.
				cloudFileDownloaded = CloudUtils.IsFileDownloaded(Filename);
			}

			if (!File.Exists(localPath) &&
				cloudFileExists &&
				cloudFileDownloaded)
			{
				try
				{
					Debug.Log(string.Format("Save: Attempting to restore save from cloud {0}", Filename));
					File.Copy(cloudPath, localPath);
				}
				catch (System.Exception e)
				{
					Debug.LogError(e.ToString());
				}

				if (File.Exists(localPath))
				{
					restoredFromCloud = true;
					Debug.Log("Save: Save restored");
				}
				else
				{
					Debug.Log("Save: Failed to restore save");
				}
			}
		}

		LoadStatus localLoadStatus = Load(localPath, false);
		LoadStatus cloudLoadStatus = LoadStatus.Failed;

		// The local file is now a copy of the cloud file, so its result stands for the cloud read
		// and no second read is made.
		if (restoredFromCloud)
		{
			// Use the same result.
			cloudLoadStatus = localLoadStatus;
		}
		else if (cloudFileExists && cloudFileDownloaded)
		{
			cloudLoadStatus = Load(cloudPath, true);
		}

		// If we didn't load a file from the cloud, we should allow a sync, otherwise only allow
		// saving to the cloud if we successfully opened the document.
		m_canSaveToCloud = isCloudAvailable && (!cloudFileExists || cloudLoadStatus != LoadStatus.Failed);

		// Only Failed blocks cloud saving. A cloud file that loads as Corrupted still enables it,
		// one with another save version (Failed) disables it, and with no cloud file saving is
		// enabled whenever the store is available.
		if (m_canSaveToCloud)
		{
			Debug.Log("Save: Cloud saving is enabled");
		}
		else
		{
			Debug.Log("Save: Cloud saving is disabled");
		}
	}

	protected virtual LoadStatus Load(string _path, bool _additive)
	{
		if (File.Exists(_path))
		{
			Debug.Log(string.Format("Save: Attempting to load file {0} (additive={1})", _path, _additive));

			using (FileStream inputStream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using (CryptoStream cryptoStream = new CryptoStream(inputStream, new TripleDESCryptoServiceProvider().CreateDecryptor(Crypto.s_key, Crypto.s_IV), CryptoStreamMode.Read))
				{
					using (ReadSerialiser serialiser = new ReadSerialiser(cryptoStream))
					{
						if (!serialiser.IsValid())
						{
							Debug.Log("Save: Unable to read file");
							return LoadStatus.Failed;
						}

						try
						{
							SaveHeader header = new SaveHeader();
							if (!header.Serialise(serialiser))
							{
								Debug.LogError("Save: Bad header");
								return LoadStatus.Corrupted;
							}

							// A readable header with another version, for example 2 against a
							// SaveVersion of 3, counts as Failed rather than Corrupted.
							if (header.SaveVersion != SaveVersion)
							{
								Debug.LogError("Save: Invalid save version");
								return LoadStatus.Failed;
							}

							LoadStatus status = Load(serialiser, _additive);
							if (status != LoadStatus.Success)
							{
								return status;
							}

							Debug.Log("Save: Finished loading");
						}
						catch (CryptographicException e)
						{
							Debug.LogError(e.ToString());
							// This means its someone elses data, so reset out state.
							return LoadStatus.Corrupted;
						}
						catch (System.Exception e)
						{
							Debug.LogError(e.ToString());
							return LoadStatus.Failed;
						}
					}
				}
			}
		}
		else
		{
			Debug.Log(string.Format("Save: Save does not exist {0}", _path));
			return LoadStatus.Failed;
		}

		return LoadStatus.Success;
	}

	protected enum LoadStatus
	{
		Failed,
		Corrupted,
		Success
	}

	protected abstract int SaveVersion
	{
		get;
	}

	protected abstract string Filename
	{
		get;
	}

	/// <summary>
	/// Reads the body after the header; _additive is true for cloud reads made after the local file
	/// was loaded.
	/// </summary>
	protected abstract LoadStatus Load(ReadSerialiser _serialiser, bool _additive);

	//
	// Save
	//	
	protected virtual void Save()
	{
		string filePath = CloudUtils.LocalFilePath(Filename);

		Debug.Log(string.Format("Save: Attempting to save file {0}", filePath));

		// FileMode.Create truncates any existing local save before the header is written.
		using (FileStream outputStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
		{
			using (CryptoStream cryptoStream = new CryptoStream(outputStream, new TripleDESCryptoServiceProvider().CreateEncryptor(Crypto.s_key, Crypto.s_IV), CryptoStreamMode.Write))
			{
				using (WriteSerialiser serialiser = new WriteSerialiser(cryptoStream))
				{
					if (!serialiser.IsValid())
					{
						Debug.Log("Save: Unable to write file");
						return;
					}

					try
					{
						SaveHeader header = new SaveHeader(SaveVersion);
						if (!header.Serialise(serialiser))
						{
							Debug.LogError("Save: Bad header");
							return;
						}

						if (!Save(serialiser))
						{
							Debug.LogError("Save: Failed to save");
							return;
						}

						if (!serialiser.EndOfSerialise())
						{
							Debug.LogError("Save: Failed to end save");
							return;
						}

						// Writes the final padded cipher block only after the header, the body and
						// EndOfSerialise have all succeeded.
						cryptoStream.FlushFinalBlock();
						Debug.Log("Save: Finished saving");
					}
					catch (System.Exception e)
					{
						Debug.LogError(e.ToString());
						return;
					}
				}
			}
		}

		// Every failure above returns before this point, so the cloud only receives a file whose
		// writing finished.
		if (m_canSaveToCloud &&
			CloudUtils.DocumentStoreAvailable)
		{
			try
			{
				Debug.Log(string.Format("Save: Attempting to copy file to cloud {0}", Filename));
				if (CloudUtils.CopyFileToCloud(Filename))
				{
					Debug.Log("Save: File copied to cloud");
				}
				else
				{
					Debug.Log("Save: Failed to copy file to cloud");
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError(e.ToString());
			}
		}
	}

	/// <summary>
	/// The same Serialise call reads or writes through ISerialiser: a four-character tag, the
	/// version, then a sentinel. Any false result means a bad header.
	/// </summary>
	protected struct SaveHeader
	{
		public SaveHeader(int _saveVersion)
		{
			m_saveVersion = _saveVersion;
		}

		private static readonly byte[] s_fourCC = CoreUtils.MakeFourCC("RCSV");

		public bool Serialise(ISerialiser _serialiser)
		{
			if (!_serialiser.FourCC(s_fourCC))
				return false;

			_serialiser.Serialise(ref m_saveVersion);

			return _serialiser.Sentinal();
		}

		public int SaveVersion
		{
			get
			{
				return m_saveVersion;
			}
		}

		private int m_saveVersion;
    };

	protected abstract bool Save(WriteSerialiser _serialiser);

	//
	// Helpers
	//
	public virtual void CloudSync()
	{
		// Retries the cloud read after Load or a store update disabled cloud saving. It does
		// nothing if the store is unavailable, the subclass is not ready, or saving is already
		// enabled.
		if (!CloudUtils.DocumentStoreAvailable)
		{
			return;
		}

		if (!ReadyForCloudSync)
		{
			return;
		}

		if (m_canSaveToCloud)
		{
			// Don't need to do anything, just source a normal save
			return;
		}

		CloudUtils.DeleteUnmanagedCloudFile(Filename);

		string cloudPath = CloudUtils.CloudFilePath(Filename);

		bool cloudFileExists = false;
		bool cloudFileDownloaded = false;
		LoadStatus cloudLoadStatus = LoadStatus.Failed;

		if (File.Exists(cloudPath))
		{
			cloudFileExists = CloudUtils.IsFileInCloud(Filename);
			cloudFileDownloaded = CloudUtils.IsFileDownloaded(Filename);

			if (cloudFileExists && cloudFileDownloaded)
			{
				cloudLoadStatus = Load(cloudPath, true);
			}
		}

		// The store's availability was checked on entry, so the flag depends only on the cloud
		// read, by the same rule as in Load.
		m_canSaveToCloud = !cloudFileExists || cloudLoadStatus != LoadStatus.Failed;

		if (m_canSaveToCloud)
		{
			Debug.Log("Save: Cloud saving is enabled");
			// Called whenever cloud saving becomes enabled here, including when no cloud file
			// existed and nothing was read.
			OnSaveDataUpdated();
		}
		else
		{
			Debug.Log("Save: Cloud saving is disabled");
		}
	}

	protected abstract void OnSaveDataUpdated();

	protected abstract bool ReadyForCloudSync
	{
		get;
	}
}
