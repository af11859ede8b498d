using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;

/// <summary>
/// File name to numbered cloud key map. Key 0 holds the LUT as JSON mapping name to key; file keys
/// run from 1 to c_maxKeys - 1 and hold Base64 of the cached file.
/// </summary>
public static class GPCloudStore
{
	public static event System.Action<string, bool> documentStoreUpdatedEvent;

	/// <summary>
	/// Declaration order matters: Refresh tests s_state &gt;= Authorised, which excludes both
	/// WaitingForAuthorisation and Disabled.
	/// </summary>
	private enum State
	{
		WaitingForAuthorisation,
		Disabled,
		Authorised,
		WaitingForLUT,
		ProcessingLUT,
		Ready
	}

	// Number of concurrent files for which we keep a local cache and hold in the cloud.
	// These files can be read without any additional cost, if more are evicted
	// a perf hit will result when reading them until they are downloaded again.
	// When writing files they are always immediately committed to cloud AND cached
	// then evicted as the limit is exceeded, we don't keep data ready to write because
	// we cannot write if it has been syncd from another source. We could store it
	// and count on nobody else writing but it seems brittle.
	private const int c_maxKeys = 4;

	private const string c_keyNotFoundError = "2002";

	private static Dictionary<string, int> s_keys = new Dictionary<string, int>();
	private static Dictionary<string, bool> s_files = new Dictionary<string, bool>();
	private static List<string> s_filesToDownload = new List<string>();

	private static bool s_googlePlayGameServicesAvailable = false;
	private static State s_state = State.WaitingForAuthorisation;
	private static int s_currentKey = 0;

	static GPCloudStore()
	{
		s_googlePlayGameServicesAvailable = AndroidUtils.IsGooglePlayServicesAvailable;

		// Also done in Startup so cached writes never hit a missing directory.
		System.IO.Directory.CreateDirectory(documentsDirectory());
	}

	public static void Startup()
	{
		GPGManager.authenticationSucceededEvent	+= OnAuthenticationSucceeded;
		GPGManager.authenticationFailedEvent += OnAuthenticationFailed;
		GPGManager.userSignedOutEvent += OnUserSignedOut;

		GPGManager.loadCloudDataForKeyFailedEvent += OnLoadCloudDataForKeyFailed;
		GPGManager.loadCloudDataForKeySucceededEvent += OnLoadCloudDataForKeySucceeded;
		
		GPGManager.updateCloudDataForKeyFailedEvent += OnUpdateCloudDataForKeyFailed;
		GPGManager.updateCloudDataForKeySucceededEvent += OnUpdateCloudDataForKeySucceeded;
		
		GPGManager.clearCloudDataForKeyFailedEvent += OnClearCloudDataForKeyFailed;
		GPGManager.clearCloudDataForKeySucceededEvent += OnClearCloudDataForKeySucceeded;
		
		GPGManager.deleteCloudDataForKeyFailedEvent += OnDeleteCloudDataForKeyFailed;
		GPGManager.deleteCloudDataForKeySucceededEvent += OnDeleteCloudDataForKeySucceeded;

		System.IO.Directory.CreateDirectory(documentsDirectory());
	}

	public static void Shutdown()
	{
		GPGManager.authenticationSucceededEvent	-= OnAuthenticationSucceeded;
		GPGManager.authenticationFailedEvent -= OnAuthenticationFailed;
		GPGManager.userSignedOutEvent -= OnUserSignedOut;

		GPGManager.loadCloudDataForKeyFailedEvent -= OnLoadCloudDataForKeyFailed;
		GPGManager.loadCloudDataForKeySucceededEvent -= OnLoadCloudDataForKeySucceeded;
		
		GPGManager.updateCloudDataForKeyFailedEvent -= OnUpdateCloudDataForKeyFailed;
		GPGManager.updateCloudDataForKeySucceededEvent -= OnUpdateCloudDataForKeySucceeded;
		
		GPGManager.clearCloudDataForKeyFailedEvent -= OnClearCloudDataForKeyFailed;
		GPGManager.clearCloudDataForKeySucceededEvent -= OnClearCloudDataForKeySucceeded;
		
		GPGManager.deleteCloudDataForKeyFailedEvent -= OnDeleteCloudDataForKeyFailed;
		GPGManager.deleteCloudDataForKeySucceededEvent -= OnDeleteCloudDataForKeySucceeded;
	}

	public static void Refresh()
	{
		Log("GPCloudStore: Refresh");

		int key = 0;	// Magick LUT key

		// Cleared before reloading so keys from a previous LUT or account are not kept.
		ClearCache();

		// Only refresh lut if we're in a position to
		if (s_state >= State.Authorised)
		{
			s_state = State.WaitingForLUT;

			PlayGameServices.loadCloudDataForKey(key, true);
		}
	}

	public static bool isiCloudAvailable()
	{
		return s_googlePlayGameServicesAvailable;
	}

	public static bool documentStoreAvailable()
	{
		return isiCloudAvailable() &&
			   IsReady;
	}

	public static string documentsDirectory()
	{
		return Path.Combine(Application.persistentDataPath, "CloudFiles/");
	}

	public static bool isFileInCloud(string file)
	{
		Log("GPCloudStore: isFileInCloud: " + file);

		if (s_keys.ContainsKey(file))
		{
			return true;
		}

		return false;
	}

	public static bool isFileDownloaded(string file)
	{
		Log("GPCloudStore: isFileDownloaded: " + file);

		// A false entry means evicted; a missing entry means never fetched.
		if (s_files.ContainsKey(file))
		{
			Log("GPCloudStore: File already present: " + file);

			// have we downloaded this file before?
			return s_files[file];
		}

		// Otherwise go fetch it, if the cloud holds it
		if (isFileInCloud(file))
			DownloadFile(file);

		// We aren't ready yet, but we will be soon if the cloud holds it.
		return false;
	}

	public static bool addFile(string file)
	{
		Log("GPCloudStore: addFile: " + file);

		// Allocate a key and use that (will remove another file in cloud if required)
		if (AllocateCloudKey(file) > 0)
		{
			// We don't need to actually copy the file into cloud yet, do this when we commit it
			s_files[file] = true;
			return true;
		}

		LogLUT(file);
		return false;
	}

	public static void evictFile(string file, bool  _deleteCloudData = true)
	{
		Log("GPCloudStore: evictFile: " + file);

		// Remove the local cached version
		File.Delete(GetCloudPathForFile(file));
		s_files[file] = false;

		if (_deleteCloudData)
		{
			int key = s_keys[file];
			if (IsValidFileKey(key))
			{
				PlayGameServices.deleteCloudDataForKey(key, true);
			}
			else
			{
				LogLUT(file);
			}

			s_keys.Remove(file);
			UpdateLUT();
		}
	}

	public static bool CopyFileToCloud(string _srcFile, string file)
	{
		Log("GPCloudStore: CopyFileToCloud: " + _srcFile + " " + file);

		try
		{
			// Allocate a cache file for the document
			File.Copy(_srcFile, GetCloudPathForFile(file), true);
		}
		catch (System.Exception e)
		{
			Debug.LogError(e.ToString());
			return false;
		}

		int key = GetCloudKey(file);
		if (IsValidFileKey(key))
		{
			// The cached copy is read back so the uploaded data matches the cached file.
			byte[] data = File.ReadAllBytes(GetCloudPathForFile(file));
			string str = GetString(data);

			PlayGameServices.setStateData(str, key);
			s_files[file] = true;
			return true;
		}
		else
		{
			LogLUT(file);
			return false;
		}
	}

	public static void DeleteAllCloudData()
	{
		if (!IsReady)
		{
			Debug.LogError("GPCloudStore: Not ready to delete all cloud data");
			return;
		}

		// A copy of the keys is iterated because evictFile removes entries from s_keys, and
		// changing a Dictionary while enumerating it throws.
		foreach (string file in new List<string>(s_keys.Keys))
		{
			evictFile(file);
		}

		ClearCache();
	}

	//
	// Conversion
	//
	private static byte[] GetBytes(string _str)
	{
		byte[] bytes = null;
		try
		{
			char[] charArray = _str.ToCharArray();
			bytes = System.Convert.FromBase64CharArray(charArray, 0, charArray.Length);
		}
		catch (System.ArgumentNullException)
		{
			Debug.LogError("Base 64 character array is null.");
		}
		catch (System.FormatException)
		{
			Debug.LogError("Base 64 Char Array length is not 4 or is not an even multiple of 4.");
		}

		return bytes;
	}

	private static string GetString(byte[] _bytes)
	{
		// Base64 length is 4/3 of the input rounded up to a multiple of 4, e.g. 10 bytes gives 13,
		// then 16 chars.
		long strIdx = (long)(4f / 3f * _bytes.Length);
		
		// Rounding...
		if ((strIdx % 4) != 0)
		{
			strIdx += 4 - (strIdx % 4);
		}

		char[] strArray = new char[strIdx];

		System.Convert.ToBase64CharArray(_bytes, 0, _bytes.Length, strArray, 0);
		
		return new string(strArray);
	}

	//
	//
	private static string GetCloudPathForFile (string file)
	{
		return Path.Combine (documentsDirectory (), file);
	}

	private static void ClearCache()
	{
		s_files.Clear ();
		s_keys.Clear ();
		s_filesToDownload.Clear ();
	}

	private static void DownloadFile(string file)
	{
		Log("GPCloudStore: DownloadFile: " + file);

		int key = GetCloudKey(file);
		if (IsValidFileKey(key))
		{
			PlayGameServices.loadCloudDataForKey(key, true);
		}
		else
		{
			LogLUT(file);
		}
	}

	private static int AllocateCloudKey(string file)
	{
		Log("GPCloudStore: AllocateCloudKey: " + file);

		int key = -1;
		// Starts at 1 because key 0 is the LUT and takes the lowest free key, e.g. with 1 and 3
		// used it picks 2; -1 means all keys are taken.
		for (int i = 1; i < c_maxKeys; ++i)
		{
			if (!s_keys.ContainsValue(i))
			{
				key = i;
				break;
			}
		}

		if (key > 0)
		{
			// Track it
			s_keys.Add(file, key);
			UpdateLUT();
		}
		else
		{
			LogLUT(file);
		}

		return key;
	}

	private static int GetCloudKey(string file)
	{
		Log("GPCloudStore: GetCloudKey: " + file);

		int key = -1;
		if (!s_keys.ContainsKey(file))
		{
			// Go through extend process which may evict something else
			key = AllocateCloudKey(file);
		}
		else
		{
			key = s_keys[file];
		}

		return key;
	}

	//
	// LUT
	//
	private static void BuildLUT(string _json)
	{
		Hashtable hashTable = MiniJsonExtensions.hashtableFromJson(_json);
		s_keys.Clear();
		foreach (DictionaryEntry item in hashTable)
		{
			string nextFile = item.Key as string;

			// The JSON parser yields numbers as double, so the value is cast through double to
			// int.
			int nextKey = (int)((double)item.Value);
			// Entries with an out-of-range key or a name with any directory part are skipped, so
			// every cached path stays directly inside documentsDirectory.
			if (IsValidFileKey(nextKey) && IsValidFileName(nextFile))
			{
				s_keys.Add(nextFile, nextKey);
				s_filesToDownload.Add(nextFile);
				// Every listed file raises the event with false, which makes a CloudSave for that
				// file disable cloud saving.
				if (documentStoreUpdatedEvent != null)
					documentStoreUpdatedEvent(nextFile, false);
			}
			else
			{
				LogLUT(nextFile);
			}
		}

		// Let the process file queue kick off the required downloads
		s_state = State.ProcessingLUT;
		// -1 so the first ProcessDownloadQueue call starts a download instead of treating it as a
		// completion.
		s_currentKey = -1;
		ProcessDownloadQueue(true);
	}

	private static string LUTToJSON()
	{
		return MiniJsonExtensions.toJson(new Hashtable(s_keys));
	}

	private static void UpdateLUT()
	{
		// An empty LUT deletes key 0 instead of writing an empty object.
		if (s_keys.Count > 0)
		{
			string json = LUTToJSON();
			Log("LUT: " + json);

			PlayGameServices.setStateData(json, 0);
		}
		else
		{
			PlayGameServices.deleteCloudDataForKey(0, true);
		}
	}

	private static bool ProcessDownloadQueue(bool _succeeded, int _key = -1, string _error = "")
	{
		if (s_state != State.ProcessingLUT)
		{
			return false;
		}

		if (s_state == State.Disabled)
		{
			// Give up, we've hit a wall, no point doing anything else.
			return true;
		}

		// A positive key means this callback ends the in-flight download; success needs no extra
		// work.
		if (s_currentKey > 0)
		{
			// ASSUMPTION: we've finished processing a key
			if (_succeeded)
			{
				// continue after the if
			}
			else if (string.Compare(_error, c_keyNotFoundError, true) == 0)
			{
				// cloud data key not found, there's no cloud data to download.
				// We should remove the reserved Keys[File] pair in these circumstances.
				// Otherwise you can end up with dead key/file pairs forever and they are only
				// ever discarded if we either run out of available keys or if we hit one of their
				// names.
				string fileName = NameFromCloudKey(s_currentKey);
				s_keys.Remove(fileName);
				UpdateLUT();

				Log("GPCloudStore: Removing key: " + s_currentKey + ":" + fileName);
			}
			else
			{
				// Terminal error, something is unrecoverable, stop.
				s_state = State.Disabled;
				return true;
			}
		}

		// Kick off the next file
		if (s_filesToDownload.Count > 0)
		{
			// Taken from the end, so files download one at a time in reverse of their LUT order;
			// each next one starts from the previous completion callback.
			string nextFile = s_filesToDownload[s_filesToDownload.Count - 1];
			s_currentKey = s_keys[nextFile];

			s_filesToDownload.Remove(nextFile);

			DownloadFile(nextFile);
		}
		else
		{
			s_currentKey = -1;
			// Ready is reached only once the queue is empty, so documentStoreAvailable stays false
			// while downloads run.
			s_state = State.Ready;
		}

		return true;
	}

	private static void UpdateCloudFile(int _key, string _data)
	{
		Log("GPCloudStore: UpdateCloudFile: " + _key + " " + _data.Length);

		// Parse back into a file.
		string fileName = NameFromCloudKey(_key);

		byte[] data = GetBytes(_data);
		File.WriteAllBytes(GetCloudPathForFile(fileName), data);

		// File is available
		s_files[fileName] = true;
		if (documentStoreUpdatedEvent != null)
			documentStoreUpdatedEvent(fileName, true);
	}

	private static string NameFromCloudKey(int _cloudKey)
	{
		string fileName = string.Empty;
		foreach (KeyValuePair<string, int> pair in s_keys)
		{
			if (pair.Value == _cloudKey)
			{
				fileName = pair.Key;
				break;
			}
		}

		return fileName;
	}

	private static bool IsReady
	{
		get
		{
			return s_state == State.Ready;
		}
	}

	private static bool IsValidFileKey(int _key)
	{
		return _key > 0 &&
			   _key < c_maxKeys;
	}

	private static bool IsValidFileName(string _file)
	{
		return !string.IsNullOrEmpty(_file) &&
			   _file.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 &&
			   _file != "." && _file != ".." &&
			   Path.GetFileName(_file) == _file;
	}

	private static void LogLUT(string _data = null)
	{
		string lut = LUTToJSON();
		string data = _data != null ? _data : "N/A";

		// Every key or LUT failure is reported to analytics along with the current LUT.
		Analytics.LogEvent("Cloud", "LUT", lut,
		                   "Data", data);

		Debug.LogWarning(string.Format("GPCloudStore:\nLUT: {0}\nData: {1}", lut, data));
	}

	//
	// GPG notifications
	//
	private static void OnAuthenticationSucceeded(string param)
	{
		Log("GPCloudStore: OnAuthenticationSucceeded: " + param);

		if (s_state == State.WaitingForAuthorisation)
		{
			s_state = State.Authorised;	

			// Trigger a refresh to load the LUT
			Refresh();
		}
    }
	
    private static void OnAuthenticationFailed(string error)
	{
		Log("GPCloudStore: OnAuthenticationFailed: " + error);

		// In the unlikely event that the authentication fails, cut back to waiting, force a refresh before
		// attempting to do stuff with the cloud storage.
		s_state = State.WaitingForAuthorisation;
		ClearCache();
	}
	
    private static void OnUserSignedOut()
	{
		Log("GPCloudStore: OnUserSignedOut");

		// In the unlikely event that the authentication fails, cut back to waiting, force a refresh before
		// attempting to do stuff with the cloud storage.
		s_state = State.WaitingForAuthorisation;
		ClearCache();
	}
	
	//
	// Data callbacks
	//
    private static void OnLoadCloudDataForKeyFailed(string error)
	{
		Log("GPCloudStore: OnLoadCloudDataForKeyFailed: " + error);

		// A key-not-found error while waiting for the LUT means no LUT exists, so the store
		// becomes Ready with empty maps.
		if (s_state == State.WaitingForLUT && string.Compare(error, c_keyNotFoundError, true) == 0)
		{
			Log("This hopefully means there is no LUT in the cloud but the error stuff from P31 is next to useless");
			s_state = State.Ready;
		}
		else
		{
			ProcessDownloadQueue(false, -1, error);
		}
	}
	
    private static void OnLoadCloudDataForKeySucceeded(int key, string data)
	{
		Log("GPCloudStore: OnLoadCloudDataForKeySucceeded:" + data);

		// Key 0 is always the LUT; any other key is file data.
		if (key == 0)
		{
			if (s_state != State.WaitingForLUT)
			{
				Debug.LogError("We've received a LUT update we didn't expect");
			}

			// LUT update
			BuildLUT(data);
		}
		else
		{
			// Update file
			UpdateCloudFile(key, data);
			ProcessDownloadQueue(true, key);
		}
	}
	
    private static void OnUpdateCloudDataForKeyFailed(string error)
	{
		Log("GPCloudStore: OnUpdateCloudDataForKeyFailed: " + error);
	}
	
    private static void OnUpdateCloudDataForKeySucceeded(int key, string data)
	{
		Log("GPCloudStore: OnUpdateCloudDataForKeySucceeded: " + data);
	}
	
    private static void OnClearCloudDataForKeyFailed(string error)
	{
		Log("GPCloudStore: OnClearCloudDataForKeyFailed: " + error);
	}
	
    private static void OnClearCloudDataForKeySucceeded(string param)
	{
		Log("GPCloudStore: OnClearCloudDataForKeySucceeded: " + param);
	}
	
    private static void OnDeleteCloudDataForKeyFailed(string error)
	{
		Log("GPCloudStore: OnDeleteCloudDataForKeyFailed: " + error);
    }
	
    private static void OnDeleteCloudDataForKeySucceeded(string param)
	{
		Log("GPCloudStore: OnDeleteCloudDataForKeySucceeded: " + param);
    }
	
	private static void Log(string _str)
	{
	}
}
