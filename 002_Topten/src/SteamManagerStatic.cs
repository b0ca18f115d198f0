/*
 * Starts and stops the Steam API once per process and owns the lifetime of the Steam networking
 * backend. tryInitialize returns early when already initialized, creates the backend only after
 * SteamAPI.Init succeeds, and routes Steam warnings to the Unity log. tryShutdown undoes both, and
 * only while initialized is set.
 */
using AOT;
using Steamworks;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class SteamManagerStatic
{
	static SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

	public static void tryInitialize()
	{
		Debug.Log("SteamManagerStatic.tryInitialize()");

		if (SteamManagerStatic.initialized)
		{
			Debug.Log("Steam already initialized");
			return;
		}

		// The packsize and DLL checks only log; initialisation is still attempted either way.
		if (!Packsize.Test())
		{
			Debug.Log("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
		}

		if (!DllCheck.Test())
		{
			Debug.Log("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
		}

		SteamManagerStatic.initialized = SteamAPI.Init();
		if (!SteamManagerStatic.initialized)
		{
			Debug.Log("[Steamworks.NET] SteamAPI_Init() failed.");
			return;
		}

		// The delegate is kept in a static field so it stays reachable for as long as native code
		// may call it.
		m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
		SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);

		NetworkingBackend.steam = new SteamNetworkingBackend();
		NetworkingBackend.steam.setup();
	}

	public static bool initialized { get; private set; }

	public static void tryShutdown()
	{
		Debug.Log("SteamManagerStatic.tryShutdown()");

		if (SteamManagerStatic.initialized == false)
			return;
		// The backend is cleaned up while the Steam API is still running, before Shutdown.
		NetworkingBackend.steam.cleanup();
		NetworkingBackend.steam = null;

		SteamAPI.Shutdown();
		SteamManagerStatic.initialized = false;
	}

	/// <summary>
	/// The attribute lets AOT-compiled builds pass this static method to native code as a callback.
	/// </summary>
	[MonoPInvokeCallback(typeof(SteamAPIWarningMessageHook_t))]
	static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
	{
		Debug.LogWarning(pchDebugText);
	}
}
