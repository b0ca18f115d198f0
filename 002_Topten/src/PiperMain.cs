/*
 * Owns the process-wide singleton that persists across scene loads and decides which game mode
 * runs. init performs one-time startup: error handling, layout asserts, settings, Steam and
 * networking. It then picks an operation from the command line and either creates the first game
 * or runs a test entry point. Each goTo method sets the mode fields, stores a callback that builds
 * the game from level chunks, and loads a scene. When the new scene's maker calls sceneAwake, that
 * callback runs once, and createGame builds the chunks and a SystemHolder with a PiperGame.
 */
using System;
using System.Linq;
using DG.Tweening;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PiperMain : MonoBehaviour {
	/// <summary>
	/// Static handle to the single instance, assigned in init.
	/// </summary>
	public static PiperMain p;

	public string serverAddress;
	public int cameraToUse;
	public string replayToUse;
	public string saveFileOverride;
	public bool recordCamera;
	public float replayRate;
	public bool cutsceneOnLoad;
	public float cutsceneStepSeconds;

	public GameState gameState;
	public PiperGame game;
	public Settings settings;

	private String[] mainMenuChunk;
	private String[] mainWorldChunks;

	public string? steamPlayerName;
	private Callback<GameRichPresenceJoinRequested_t>? steamJoinRequestedCallbackObject;

	private Action? sceneReloadCallback;

	public void init() {
		ErrorHandler.setup();

		serverAddress = null;
		cameraToUse = -1;
		recordCamera = false;
		cutsceneOnLoad = false;
		cutsceneStepSeconds = 0.5f;

		gameState = GameState.MainMenu;
		game = null;
		settings = null;
		steamPlayerName = null;
		steamJoinRequestedCallbackObject = null;
		sceneReloadCallback = null;
		mainMenuChunk = new String[] { "LevelChunks/MainMenuRoom" };
		mainWorldChunks = new String[] { "LevelChunks/DecontamHab", "LevelChunks/SpawnArea", "LevelChunks/TutorialRooms", };

		Debug.Log("PiperMain::init");
		// init may run only once per process, so a second instance fails here before p is
		// replaced.
		SUtil.ReleaseAssert(p == null, "");
		p = this;
		DontDestroyOnLoad(gameObject);

		doAsserts();
		SystemInit.init();

		settings = new Settings();
		settings.load();

		UnityEngine.Profiling.Profiler.maxUsedMemory = int.MaxValue; // 2 GB, max for 32bit
		ApplyDisplaySettings();

		serverAddress = "";
		cameraToUse = -1;
		recordCamera = false;

		// Starting from LoadingScene opens the main menu; any other starting scene runs a local
		// game with no extra chunks.
		gameState = (SceneManager.GetActiveScene().name == "LoadingScene") ? GameState.MainMenu : GameState.Local;

		if (!settings.disableSteam) SteamManagerStatic.tryInitialize();
		GNSNetworkBackend.init();

		if (SteamManagerStatic.initialized) {
			// The callback object is kept so OnDestroy can dispose it.
			steamJoinRequestedCallbackObject = Callback<GameRichPresenceJoinRequested_t>.Create(steamJoinRequestedCallback);
			var name = SteamFriends.GetPersonaName();
			var sid = SteamUser.GetSteamID();
			steamPlayerName = name;
			Debug.Log("Steam name: " + name + ", SteamID: " + sid);
		}

		var operation = "run_game";
		string[] operationArgs = new String[0];
		// The argument after a "--" token names the operation and the rest become its arguments.
		// Example: [exe, "--", "run_tests", "x"] gives i = 1, operation "run_tests" and TakeLast(4
		// - 1 - 2) = ["x"]. Without "--" the game runs normally.
		var args = Environment.GetCommandLineArgs();
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--") {
				operation = args[i + 1];
				operationArgs = args.TakeLast(args.Length - i - 2).ToArray();
				break;
			}
		}

		if (operation == "run_game") {
			if (gameState == GameState.MainMenu) createGame(mainMenuChunk);
			else createGame(new String[] { });

			if (SteamManagerStatic.initialized) {
				var COMMAND_LINE_SIZE = 8192;
				string cl;
				SteamApps.GetLaunchCommandLine(out cl, COMMAND_LINE_SIZE);
				Debug.Log("Steam command line: " + cl);
				// A "+connect" token in Steam's launch command line is followed by the address to
				// join, which reloads the game into join mode.
				var clArgs = cl.Split(' ');
				for (int i = 0; i < clArgs.Length; i++) {
					if (clArgs[i] == "+connect") {
						goToJoinGame(clArgs[i + 1]);
						break;
					}
				}
			}
		} else if (operation == "run_tests") {
			createGame(new String[] { });
			Tests.testsMain();
			Debug.Log("EXIT SUCCESS");
			// Test and padding modes log success, then end the process directly with exit code 0
			// instead of returning to the engine loop.
			NativeFuncs.TerminateProcess(NativeFuncs.GetCurrentProcess(), 0);
		} else if (operation == "inspect_padding") {
			createGame(new String[] { });
			InspectPaddingMain.inspectPaddingMain();
			Debug.Log("EXIT SUCCESS");
			NativeFuncs.TerminateProcess(NativeFuncs.GetCurrentProcess(), 0);
		} else {
			createGame(new String[] { });
			// An unknown operation still creates a game before throwing.
			throw new Exception("bad args");
		}
	}

	private void Update() {
		ErrorHandler.update();
	}

	public void ApplyDisplaySettings() {
		QualitySettings.vSyncCount = (settings.vsyncEnabled ? 1 : 0); // 0 - don't wait for screen refresh, 1 - wait for screen refresh
		// A value of -1 leaves the frame rate uncapped by script; the target rate applies only
		// when vsync is off and limiting is on.
		Application.targetFrameRate = (settings.vsyncEnabled || !settings.limitFramerate) ? -1 : settings.targetFramerate;

		AudioListener.volume = settings.masterVolume;

		var brightness = settings.ambientBrightness;
		RenderSettings.ambientLight = new Color(brightness, brightness, brightness);
	}

	/// called from PiperMainMaker::Awake
	/// each scene except for LoadingScene should contain a PiperMainMaker
	public void sceneAwake() {
		ApplyDisplaySettings();

		// The callback is cleared after it runs, so a later scene load with no new request does
		// not build the same game again.
		if (sceneReloadCallback != null) {
			sceneReloadCallback();
			sceneReloadCallback = null;
		}
	}

	/// <summary>
	/// Shuts down the game, the Steam callback and Steam, then networking, and tears down the error
	/// handler last.
	/// </summary>
	private void OnDestroy() {
		if (game != null) game.doDestroy();

		if (steamJoinRequestedCallbackObject != null) {
			steamJoinRequestedCallbackObject.Dispose();
		}
		SteamManagerStatic.tryShutdown();

		NetworkingBackend.gns.cleanup();
		NetworkingBackend.gns = null;

		ErrorHandler.teardown();
	}

	private void createGame(String[] levelChunks, bool spawnProps = true) {
		var levelCombinerObject = new GameObject();
		// deactivate so Awake doesn't get called, since then object_db wouldn't be initialized
		levelCombinerObject.SetActive(false);

		foreach (var chunk in levelChunks) {
			var levelChunkPrefab = Resources.Load<GameObject>(chunk);
			var newLevelChunk = Instantiate(levelChunkPrefab, levelCombinerObject.transform);

			// Loaded and joined games pass false, which removes each chunk's "Dynamic Objects"
			// child.
			if (spawnProps == false) {
				var dyn = newLevelChunk.transform.Find("Dynamic Objects");
				if (dyn != null) Destroy(dyn.gameObject);
			}
		}

		// Children move to the combiner's parent, which is the scene root for a new object. The
		// loop runs from the last index down, since each move removes a child and would shift the
		// indices of those still to come.
		for (int i = levelCombinerObject.transform.childCount - 1; i >= 0; i--) {
			levelCombinerObject.transform.GetChild(i).SetParent(levelCombinerObject.transform.parent);
		}

		Destroy(levelCombinerObject);

		var mainObject = new GameObject("SystemHolder");
		var mainObjectManager = mainObject.AddComponent<PiperGame>();
		mainObjectManager.init();
	}

	public void goToMainMenu() {
		gameState = GameState.MainMenu;
		serverAddress = "";
		cameraToUse = -1;
		recordCamera = false;

		// just reload main scene
		sceneReloadCallback = () => {
			createGame(mainMenuChunk);
		};

		SceneManager.LoadScene("LoadingScene");
	}

	public void goToNewGame(String scene = "LoadingScene", String[]? chunks = null) {
		gameState = GameState.Local;
		serverAddress = "";
		cameraToUse = -1;
		recordCamera = false;
		if (chunks == null) chunks = mainWorldChunks;
		sceneReloadCallback = () => {
			createGame(chunks);
		};

		SceneManager.LoadScene(scene);
	}

	/// <summary>
	/// Parameters share names with fields, hence the this. assignments. The replay rate is reset to
	/// 1, and the world is built without props.
	/// </summary>
	public void goToLoadGame(String? saveFile = null, bool cutscene = false, float cutsceneStepSeconds = 0.5f, int cameraToUse = -1, bool recordCamera = false) {
		gameState = GameState.LocalLoad;
		serverAddress = "";
		this.cameraToUse = cameraToUse;
		this.recordCamera = recordCamera;
		replayRate = 1.0f;
		saveFileOverride = saveFile;
		cutsceneOnLoad = cutscene;
		this.cutsceneStepSeconds = cutsceneStepSeconds;

		sceneReloadCallback = () => {
			createGame(mainWorldChunks, false);
		};

		SceneManager.LoadScene("LoadingScene");
	}

	public void goToJoinGame(String serverAddress) {
		gameState = GameState.Join;
		this.serverAddress = serverAddress;
		cameraToUse = -1;
		recordCamera = false;

		sceneReloadCallback = () => {
			createGame(mainWorldChunks, false);
		};

		SceneManager.LoadScene("LoadingScene");
	}

	public void goToReplay(String scene = "LoadingScene", String[]? chunks = null, int cameraToUse = -1, float replayRate = 1.0f, bool recordCamera = false) {
		gameState = GameState.PlayReplay;
		serverAddress = "";
		this.cameraToUse = cameraToUse;
		this.replayRate = replayRate;
		this.recordCamera = recordCamera;
		if (chunks == null) chunks = mainWorldChunks;
		sceneReloadCallback = () => {
			createGame(chunks);
		};

		SceneManager.LoadScene(scene);
	}

	/// <summary>
	/// Join requests arrive as "+connect " followed by the address; anything else fails the assert.
	/// </summary>
	private void steamJoinRequestedCallback(GameRichPresenceJoinRequested_t data) {
		Debug.Log("Connect request: " + data.m_rgchConnect);

		SUtil.ReleaseAssert(data.m_rgchConnect.StartsWith("+connect "), "");

		goToJoinGame(data.m_rgchConnect.Substring("+connect ".Length));
	}

	// static asserts
	private unsafe void doAsserts() {
		// GlobalTick.cs
		SUtil.ReleaseAssert(Math.Abs(60.0f - (1.0f / Time.fixedDeltaTime)) < 0.001f, "");

		// These checks pin the unmanaged sizes of the structs, so any layout change stops startup
		// here.
		SUtil.ReleaseAssertEqual(sizeof(PlayerData), 104);
		SUtil.ReleaseAssertEqual(sizeof(BasicPlayerData), 40);
		SUtil.ReleaseAssertEqual(sizeof(ClientToServerPacket), 1320);
		SUtil.ReleaseAssertEqual(sizeof(InputAction), 80);

		SUtil.ReleaseAssert(true, "");
	}
}
