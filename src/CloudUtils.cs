using UnityEngine;
using System.IO;

public static class CloudUtils
{
	public static string LocalFilePath(string _fileName)
	{
		// Gives e.g. persistentDataPath/./save.dat; the "./" keeps the name relative under the
		// base directory.
		string path = string.Format("./{0}", _fileName);
		return Path.Combine(Application.persistentDataPath, path);
	}

	public static bool DocumentStoreAvailable
	{
		get
		{
			// Platform availability is checked first; the rest also requires Settings.CloudSync
			// and a store in the Ready state.
			if (!GPCloudStore.isiCloudAvailable())
			{
				return false;
			}

			return Settings.CloudSync && GPCloudStore.documentStoreAvailable();
		}
	}

	public static string CloudFilePath(string _fileName)
	{
		// Returns null while the store is unavailable, so callers check DocumentStoreAvailable
		// first.
		if (!DocumentStoreAvailable)
		{
			return null;
		}

		string path = string.Format("./{0}", _fileName);
		return Path.Combine(GPCloudStore.documentsDirectory(), path);
	}

	public static void EvictCloudFile(string _fileName)
	{
		if (!DocumentStoreAvailable)
		{
			return;
		}

		string filePath = CloudFilePath(_fileName);
		if (!File.Exists(filePath))
		{
			return;
		}

		if (GPCloudStore.isFileInCloud(_fileName))
		{
			GPCloudStore.evictFile(_fileName, true);
		}
		else
		{
			// Cloud store doesn't think its in the cloud but there is a file, whack it.
			try
			{
				File.Delete(filePath);
				Debug.Log(string.Format("CloudUtils: Deleted unmanaged cloud file {0}", _fileName));
			}
			catch (System.Exception e)
			{
				Debug.LogError(e.ToString());
			}
		}
	}

	public static void DeleteUnmanagedCloudFile(string _fileName)
	{
		if (!DocumentStoreAvailable)
		{
			return;
		}

		string filePath = CloudFilePath(_fileName);
		if (!File.Exists(filePath))
		{
			return;
		}

		// Only files the LUT holds a key for are kept.
		if (GPCloudStore.isFileInCloud(_fileName))
		{
			// Cloud store knows about this file, don't touch it.
		}
		else
		{
			// Cloud store doesn't know about this file, but it exists, it needs to be removed
			try
			{
				File.Delete(filePath);
				Debug.Log(string.Format("CloudUtils: Deleted unmanaged cloud file {0}", _fileName));
			}
			catch (System.Exception e)
			{
				Debug.LogError(e.ToString());
			}
		}
	}

	public static bool CopyFileToCloud(string _fileName)
	{
		if (!DocumentStoreAvailable)
		{
			return false;
		}

		string srcPath = LocalFilePath(_fileName);
		if (!File.Exists(srcPath))
		{
			return false;
		}

		string dstPath = CloudFilePath(_fileName);

		// Do we already have a reserved file?
		if (GPCloudStore.isFileInCloud(_fileName))
		{
			// Is the cloud file downloaded yet?
			if (!GPCloudStore.isFileDownloaded(_fileName))
			{
				Debug.Log(string.Format("CloudUtils: Cannot copy file to cloud, download is in progress {0}", _fileName));
				return false;
			}
			else
			{
				// It's an overwrite.
				return GPCloudStore.CopyFileToCloud(srcPath, _fileName);
			}
		}
		else
		{
			// if we've been disconnected and restored, the cloud file will still be present, lets error on the side of caution
			// and just delete anything that exists in the cloud directory in place now.
			if (File.Exists(dstPath))
			{
				try
				{
					File.Delete(dstPath);
					Debug.Log(string.Format("CloudUtils: Deleted unmanaged cloud file {0}", _fileName));
				}
				catch (System.Exception e)
				{
					Debug.LogError(e.ToString());
					return false;
				}
			}

			// The && stops the copy when no key could be reserved.
			return GPCloudStore.addFile(_fileName) && GPCloudStore.CopyFileToCloud(srcPath, _fileName);
		}
	}

	public static void StartDownload(string _fileName)
	{
		if (!DocumentStoreAvailable)
		{
			return;
		}

		DeleteUnmanagedCloudFile(_fileName);

		// Called only for its side effect of starting a download when the file is keyed but not
		// cached; the result is discarded.
		GPCloudStore.isFileDownloaded(_fileName);
	}

	public static bool IsFileInCloud(string _fileName)
	{
		return GPCloudStore.isFileInCloud(_fileName);
	}

	public static bool IsFileDownloaded(string _fileName)
	{
		return GPCloudStore.isFileDownloaded(_fileName);
	}
}
