/*
 * Drives one game session. init registers the object as the single PiperMain game and builds the
 * world, a singleplayer network manager and the scene syncer. Start finds the scene's UI and
 * player objects, sets them up and queues the startup action chosen by the game state. Save, load,
 * replay, hosting, singleplayer and connect requests only set flags, and each FixedUpdate carries
 * them out first. The step then runs callbacks, the network update, menus, the world-to-scene
 * sync, player and HUD, audio, input and autosave, in that order. Changing mode disposes the
 * current network manager before a new one replaces it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using static UnityEngine.EventSystems.EventTrigger;

public class PiperGame : MonoBehaviour
{
    public NetworkManager networkManager = null;
    /// <summary>
    /// During replay playback the id is overridden with the spectator id; otherwise it comes from
    /// settings.
    /// </summary>
    public NetUid playerId => overridePlayerId != null ? (NetUid)overridePlayerId : PiperMain.p.settings.playerId;
    /// <summary>
    /// The name falls back from the Steam name to the settings name to "Player N", where N is the
    /// slot index plus one: slot 2 gives "Player 3", and with no world it gives "Player 1".
    /// </summary>
    public string playerName
    {
        get
        {
            if (!string.IsNullOrEmpty(PiperMain.p.steamPlayerName))
                return PiperMain.p.steamPlayerName;
            if(!string.IsNullOrEmpty(PiperMain.p.settings.playerName))
                return PiperMain.p.settings.playerName;
            return "Player " + ((world != null ? world.data.players.indexOf(playerId) : 0) + 1);
        }
    }

    public World world;
    public SystemSync syncer;
    public InputActionManager inputActionManager = null;
    public bool mainMenuMode = false;

    [HideInInspector]
    public GameObject freeListObject;
    [HideInInspector]
    public GameObject liveListObject;

    [HideInInspector]
    public FirstPersonController playerObject;
    [HideInInspector]
    public InteractionModeSelector interactionModeSelector;
    [HideInInspector]
    public GameHud hud;
    [NonSerialized]
    public DebugMenu debugMenu;
    [NonSerialized]
    public MainMenu mainMenu;
    [NonSerialized]
    public EscapeMenu escapeMenu;
    [HideInInspector]
    public MusicManager musicManager;
    [HideInInspector]
    public SoundEffectManager soundEffectManager;
    public ReplayRecorder replayRecorder;
    /// <summary>
    /// Recording is refused when running as a client.
    /// </summary>
    public void startRecordingReplay() 
    {
        SUtil.ReleaseAssert(!(networkManager is Client), "");

        this.replayRecorder = new ReplayRecorder(PiperMain.p.game.world);
    }
    /// <summary>
    /// Call only while recording, because replayRecorder is dereferenced without a null check.
    /// </summary>
    public void stopRecordingReplay() 
    {
        replayRecorder.Dispose();
        replayRecorder = null;
    }
    public bool isRecordingReplay() => replayRecorder != null;

    public CutsceneBuilder cutsceneBuilder = null;

    private bool autoSaveOnThisScene = true;
    private NetUid? overridePlayerId = null;

    /// <summary>
    /// Only one callback is held, so a second SaveGameDeferred before the save runs replaces the
    /// first callback.
    /// </summary>
    private System.Action saveCompletedCallback = null;

    /// <summary>
    /// init can run only while no game is registered. doDestroy clears that registration, which
    /// lets a new session call init again.
    /// </summary>
    public void init()
    {
        UnityEngine.Debug.Log("PiperGame::init");

        SUtil.ReleaseAssert(
            PiperMain.p.game == null,
            "");
        PiperMain.p.game = this;

        mainMenuMode = PiperMain.p.gameState == GameState.MainMenu;

        // Replay playback watches as the spectator, which playerId then reports.
        if(PiperMain.p.gameState == GameState.PlayReplay)
        {
            overridePlayerId = Constants.spectatorGuid;
        }

        UnityEngine.Debug.Log($"player name: {playerName}, player id: {playerId.ToString()}");

        // liveListObject is the parent under which OtherPlayerSyncer spawns remote avatars.
        freeListObject = new GameObject();
        freeListObject.name = "FreeList";

        // NOTE:
        // LiveList should be removed from the heirachy
        // at least at a single player scenario but
        // I don't have time for that now...
        liveListObject = new GameObject();
        liveListObject.name = "LiveList";

        musicManager = new MusicManager();
        soundEffectManager = new SoundEffectManager();

        // Create world first, it is required to setup NetworkManager
        world = new World();
        inputActionManager = new InputActionManager();
        networkManager = new SingleplayerNetworkManager();

        // Syncer is needed for simulation / constructs
        // These have cyclical references, maybe there's a better way to restructure
        // the relations ship between these two to avoid it
        // problem is: we need to spawn the props with the world structure but also
        // we'd need access to the props structure when generating the simulation...
        syncer = new SystemSync(world);
        // The syncer needs the world, so it is built after it.
        syncer.movePropsFromSceneToSystem(world);

        // In main menu mode the stopwatch stays at zero, so the autosave interval is never
        // reached.
        if (!mainMenuMode)
            autosaveStopwatch.Start();

        // Autosave is tied to scene name, so only the play and loading scenes autosave.
        autoSaveOnThisScene = 
            SceneManager.GetActiveScene().name == "PlayScene" ||
            SceneManager.GetActiveScene().name == "LoadingScene";

        if (SteamManagerStatic.initialized && !mainMenuMode)
        {
            Steamworks.SteamFriends.SetRichPresence("steam_display", "#Status");
            Steamworks.SteamFriends.SetRichPresence("status", "Waking up");
            _lastRichPresenceStatus = "Waking up";
        }
    }

    /// <summary>
    /// Each required scene object is release-asserted to exist before it is set up. Startup actions
    /// are only queued here and run in the next FixedUpdate.
    /// </summary>
    void Start()
    {
        playerObject = UnityEngine.Object.FindFirstObjectByType<FirstPersonController>();
        SUtil.ReleaseAssert(playerObject != null, "");

        playerObject.Setup();

        interactionModeSelector = UnityEngine.Object.FindFirstObjectByType<InteractionModeSelector>();
        SUtil.ReleaseAssert(interactionModeSelector != null, "");

        if (!mainMenuMode)
            interactionModeSelector.setupUi();

        hud = UnityEngine.Object.FindFirstObjectByType<GameHud>();
        SUtil.ReleaseAssert(hud != null, "");
        hud.Setup(mainMenuMode);
        var locationChangeTracker = UnityEngine.Object.FindFirstObjectByType<LocationChangeTracker>();
        SUtil.ReleaseAssert(locationChangeTracker != null, "");
        locationChangeTracker.Setup();

        debugMenu = UnityEngine.Object.FindFirstObjectByType<DebugMenu>();
        SUtil.ReleaseAssert(debugMenu != null, "");
        debugMenu.Setup();

        mainMenu = UnityEngine.Object.FindFirstObjectByType<MainMenu>();
        SUtil.ReleaseAssert(mainMenu != null, "");
        mainMenu.Setup();

        escapeMenu = UnityEngine.Object.FindFirstObjectByType<EscapeMenu>();
        SUtil.ReleaseAssert(escapeMenu != null, "");
        escapeMenu.Setup();

        if (mainMenuMode)
            mainMenu.SetMenuState(true);

        // A join needs a non-empty server address; otherwise no startup action is queued.
        if (PiperMain.p.gameState == GameState.Join && PiperMain.p.serverAddress != "")
        {
            ConnectToAddressDeferred(PiperMain.p.serverAddress);
        }
        else if (PiperMain.p.gameState == GameState.LocalLoad)
        {
            LoadGameDeferred();
        }
        else if(PiperMain.p.gameState == GameState.PlayReplay)
        {
            loadReplayQueued = true;
        }

        // A camera index above -1 starts a camera path, hides the HUD and sets the replay update
        // rate. The cast holds because init installed a singleplayer manager and any queued
        // connect has not run yet.
        var switcher = UnityEngine.Object.FindFirstObjectByType<CameraSwitcherPiperspace>();
        int cam = PiperMain.p.cameraToUse;

        if (switcher != null)
        {
            switcher.Init();
            if (cam > -1)
            {
                float cameraStartTime = Time.realtimeSinceStartup;
                switcher.SetCamera(cam, () => {
                    string cutscene = cutsceneBuilder == null ? "n/a" : (cutsceneBuilder.isRunning ? "STILL BUILDING" : "finished");
                    UnityEngine.Debug.Log($"Camera path complete after {Time.realtimeSinceStartup - cameraStartTime:F1}s - recording would end here (recording {(PiperMain.p.recordCamera ? "on" : "off")}, cutscene {cutscene})");
                });
                hud.toggleHud();
                SingleplayerNetworkManager man = (SingleplayerNetworkManager)PiperMain.p.game.networkManager;
                man.updateRate = PiperMain.p.replayRate;
            }
        }
    }

    private string _lastRichPresenceStatus;
    private int _richPresenceUpdateCountdown;

    /// <summary>
    /// Presence reports menus, a ready substrate, or the time until the next one. Steam is only
    /// called when that text changes.
    /// </summary>
    private void UpdateRichPresenceStatus()
    {
        string currentStatus;
        if (mainMenuMode)
        {
            currentStatus = "In menus";
        }
        else if (PropLogic.getAvailableSubstrates(world) > 0)
        {
            currentStatus = "Substrate ready";
        }
        else
        {
            var secondsUntilNextSubstrate = PropLogic.GetSecondsUntilNextSubstrate(world);
            currentStatus = Utils.FormatSubstrateRichPresenceStatus(secondsUntilNextSubstrate);
        }

        if (currentStatus == _lastRichPresenceStatus) return;

        _lastRichPresenceStatus = currentStatus;
        Steamworks.SteamFriends.SetRichPresence("steam_display", "#Status");
        Steamworks.SteamFriends.SetRichPresence("status", currentStatus);
    }

    private bool destroyed = false;
    /// <summary>
    /// The destroyed flag makes repeat calls, such as an explicit call followed by OnDestroy,
    /// return at once. The first call disposes networking and the recorder, clears Steam presence
    /// and unregisters the game.
    /// </summary>
    public void doDestroy()
    {
        if (destroyed)
            return;

        SUtil.ReleaseAssert(!destroyed, "");

        networkManager?.Dispose();
        replayRecorder?.Dispose();
        replayRecorder = null;

        if (SteamManagerStatic.initialized)
        {
            Steamworks.SteamFriends.SetRichPresence("steam_display", null);
            Steamworks.SteamFriends.SetRichPresence("status", null);
        }

        PiperMain.p.game = null;
        destroyed = true;
    }

    void OnDestroy()
    {
        doDestroy();
    }

    /// <summary>
    /// Input is gathered here each rendered frame, while InputFixed.update runs once per fixed step
    /// near the end of FixedUpdate.
    /// </summary>
    void Update()
    {
        InputFixed.accumulateUpdate();
    }

    /// <summary>
    /// These requests wait for FixedUpdate and run there in a fixed order, so a save and a load
    /// queued in the same step save first.
    /// </summary>
    private bool saveGameQueued = false;
    private bool loadGameQueued = false;
    private bool loadReplayQueued = false;
    private bool hostGameQueued = false;
    private bool goSingleplayerQueued = false;
    private string connectGameAddressQueued = null;

    System.Diagnostics.Stopwatch autosaveStopwatch = new System.Diagnostics.Stopwatch();
    long lastAutosaveTimeMs = 0;
    int autosaveSlot = 0;

    /// <summary>
    /// The world-to-scene sync runs after the network update, so spawned objects reflect the state
    /// from this step.
    /// </summary>
    void FixedUpdate()
    {
        if (saveGameQueued)
        {
            SaveGame();
            saveGameQueued = false;
            saveCompletedCallback?.Invoke();
            saveCompletedCallback = null;
        }

        if (loadGameQueued)
        {
            LoadGame();
            loadGameQueued = false;
        }

        if (loadReplayQueued)
        {
            LoadReplay();
            loadReplayQueued = false;
        }

        if(hostGameQueued)
        {
            StartHosting();
            hostGameQueued = false;
        }

        if(goSingleplayerQueued)
        {
            GoSingleplayer();
            goSingleplayerQueued = false;
        }

        if (!string.IsNullOrEmpty(connectGameAddressQueued))
        {
            ConnectToAddress(connectGameAddressQueued);
            connectGameAddressQueued = null;
        }

        // Collect Steam callbacks
        if (SteamManagerStatic.initialized)
            Steamworks.SteamAPI.RunCallbacks();

        // Collect GNS callbacks
        NetworkingBackend.gns.runCallbacks();

        cutsceneBuilder?.doUpdate(world, inputActionManager);

        networkManager.update(world, inputActionManager);

        if (SteamManagerStatic.initialized)
        {
            // The countdown starts at 0, so the first step updates presence at once and then every
            // 300 fixed steps after that.
            if (--_richPresenceUpdateCountdown <= 0)
            {
                _richPresenceUpdateCountdown = 300;
                UpdateRichPresenceStatus();
            }
        }

        if (!mainMenuMode)
            debugMenu.doUpdate();
        if (!mainMenuMode)
            escapeMenu.doUpdate();
        if (mainMenuMode)
            mainMenu.doUpdate();

        syncer.sync();

        if (!mainMenuMode)
            playerObject.updateRaycast();
        if (!mainMenuMode)
            interactionModeSelector.doUpdate();
        if (!mainMenuMode)
            hud.doUpdate();
        
        musicManager.doUpdate();
        soundEffectManager.doUpdate();

        InputFixed.update();


        // Autosave is skipped while a cutscene builder exists. The 180000 ms interval is measured
        // from the last autosave or load.
        if (autoSaveOnThisScene && cutsceneBuilder == null)
        {
            // autosave every 3 mins
            if (autosaveStopwatch.ElapsedMilliseconds - lastAutosaveTimeMs > 3 * 60 * 1000)
            {
                // save to the next save slot.
                string savePath = Path.Join(Constants.saveGameFolder, string.Format("autosave{0}.bin", autosaveSlot));

                UnityEngine.Debug.Log("Autosaving to " + savePath);

                Directory.CreateDirectory(Constants.saveGameFolder);
                File.WriteAllBytes(savePath, world.save());

                lastAutosaveTimeMs = autosaveStopwatch.ElapsedMilliseconds;
                // Autosaves rotate through autosave0.bin to autosave4.bin, so the file after
                // autosave4 is autosave0 again.
                autosaveSlot = (autosaveSlot + 1) % 5;
            }
        }
    }

    /// <summary>
    /// An empty address is ignored, because FixedUpdate only acts on a non-empty string.
    /// </summary>
    public void ConnectToAddressDeferred(string addr)
    {
        connectGameAddressQueued = addr;
    }

    /// <summary>
    /// The address is saved to settings before the old manager is disposed and a Client takes over.
    /// </summary>
    void ConnectToAddress(string addr)
    {
        PiperMain.p.settings.lastServerAddress = addr;
        PiperMain.p.settings.save();

        world.resetSyncerOnNextLoad = true;

        networkManager.Dispose();
        networkManager = new Client(addr);
    }

    public void GoSingleplayerDeferred()
    {
        goSingleplayerQueued = true;
    }

    void GoSingleplayer()
    {
        networkManager.Dispose();
        networkManager = new SingleplayerNetworkManager();
    }

    public void StartHostingDeferred()
    {
        hostGameQueued = true;
    }

    void StartHosting()
    {
        networkManager.Dispose();
        networkManager = new Server();
    }

    public void LoadGameDeferred()
    {
        loadGameQueued = true;
    }

    /// <summary>
    /// The file is the override name if one is set, otherwise whichever file in the save folder was
    /// written last, autosaves included. A missing folder or an empty one leaves the path null, and
    /// the method only logs.
    /// </summary>
    void LoadGame()
    {
        string saveMostRecent = null;

        try
        {
            if (PiperMain.p.saveFileOverride != null)
                saveMostRecent = Path.Join(Constants.saveGameFolder, PiperMain.p.saveFileOverride);
            else
                saveMostRecent = new DirectoryInfo(Constants.saveGameFolder)
                    .GetFiles()
                    .OrderByDescending(info => info.LastWriteTime)
                    .First()
                    .FullName;
        }
        catch (Exception){}

        // The override is cleared whether or not the load succeeds, so it applies to one load
        // only.
        PiperMain.p.saveFileOverride = null;

        if (saveMostRecent != null)
        {
            UnityEngine.Debug.Log("Loading save file " + saveMostRecent);
            byte[] buf = File.ReadAllBytes(saveMostRecent);

            // The reset flag is set before load so this load rebuilds the syncer.
            world.resetSyncerOnNextLoad = true;

            world.load(buf);
            world.data.dirty = true;

            //
            // Update local player object position
            //

            // Find player data for local id or move to first player
            var foundPlayer = false;
            // The local player's saved slot gives the start position. If no slot matches, slot 0
            // is used when it is occupied.
            for (var i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
            {
                var pd = world.data.players.get(i);
                if (pd.id == playerId)
                {
                    playerObject.setPosition(pd.position, pd.rotation);
                    foundPlayer = true;
                    break;
                }
            }

            if (!foundPlayer)
            {
                var playerData = world.data.players.get(0);

                if (playerData.id != NetUid.Empty)
                    playerObject.setPosition(playerData.position, playerData.rotation);
            }

            // Resetting the autosave timer keeps an autosave from firing right after a load.
            lastAutosaveTimeMs = autosaveStopwatch.ElapsedMilliseconds;
            UnityEngine.Debug.Log("Current playtime on save: " + Utils.formatSecondsAsTime(world.data.currentTick / Constants.TICKS_PER_SECOND));
            
            if (PiperMain.p.cutsceneOnLoad)
                cutsceneBuilder = new CutsceneBuilder(PiperMain.p.cutsceneStepSeconds);
        }
        else
        {
            UnityEngine.Debug.Log("Cannot load save file, no saves available");
        }

        // The cutscene request is cleared even when no save was found.
        PiperMain.p.cutsceneOnLoad = false;
    }

    /// <summary>
    /// If no file in the replays folder matches the name, or the lookup throws, the raw name itself
    /// is used as the path.
    /// </summary>
    void LoadReplay()
    {
        string replayFilePath = PiperMain.p.replayToUse;

        try
        {
            replayFilePath = new DirectoryInfo(Constants.replaysFolder).GetFiles()
                .First(f => f.Name == PiperMain.p.replayToUse)
                .FullName;
        }
        catch (Exception) { }

        if (replayFilePath != null)
        {
            UnityEngine.Debug.Log("Loading save from replay file " + replayFilePath);

            var runner = networkManager as SingleplayerNetworkManager;
            runner.startPlayingReplay(replayFilePath);

            world.resetSyncerOnNextLoad = true;
            world.data.dirty = true;

            lastAutosaveTimeMs = autosaveStopwatch.ElapsedMilliseconds;
            UnityEngine.Debug.Log("Current playtime on save: " + Utils.formatSecondsAsTime(world.data.currentTick / Constants.TICKS_PER_SECOND));
        }
        else
        {
            UnityEngine.Debug.Log("Cannot load save file, no saves available");
        }
    }

    public void SaveGameDeferred(System.Action onCompleted = null)
    {
        saveGameQueued = true;
        saveCompletedCallback = onCompleted;
    }

    /// <summary>
    /// The new number is one above the highest save####.bin number, and never below 1. With
    /// save0001 and save0007 present the next file is save0008. An empty folder gives save0001.
    /// Names whose four characters do not parse as a number are skipped.
    /// </summary>
    void SaveGame()
    {
        Directory.CreateDirectory(Constants.saveGameFolder);

        int maxFoundId = 1;

        var existingSaveFiles = Directory.GetFiles(Constants.saveGameFolder, "save????.bin");

        foreach(string file in existingSaveFiles)
        {
            string fileNameNoExt = Path.GetFileNameWithoutExtension(file);

            if(fileNameNoExt.Length != 8)
                continue;

            const string prefix = "save";
            string numberPart = fileNameNoExt.Substring(prefix.Length, 4);

            if(!int.TryParse(numberPart, out int parsedId))
                continue;

            if(parsedId < maxFoundId)
                continue;

            maxFoundId = parsedId + 1;
        }

        string savePath = Path.Join(Constants.saveGameFolder, string.Format("save{0:D4}.bin", maxFoundId));

        UnityEngine.Debug.Log("Saving to " + savePath);
        
        File.WriteAllBytes(savePath, world.save());
    }

    /// <summary>
    /// Clients are counted only when hosting; any other mode returns 0.
    /// </summary>
    public int ConnectedClientCount()
    {
        return (networkManager as Server)?.connectedClientCount ?? 0;
    }

    /// <summary>
    /// Occupied slots are counted, skipping the spectator id.
    /// </summary>
    public int ActivePlayerCount()
    {
        int playerCount = 0;

        for (var i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
        {
            var playerData = world.data.players.get(i);

            if (playerData.id.Equals(NetUid.Empty))
                continue;

            if (playerData.id.Equals(Constants.spectatorGuid))
                continue;

            playerCount += 1;
        }

        return playerCount;
    }

    /// <summary>
    /// The mode is read only from the network manager's runtime type.
    /// </summary>
    public bool IsSinglePlayer() => networkManager is SingleplayerNetworkManager;
    public bool IsHostingMP() => networkManager is Server;
    public bool IsClientInMP() => networkManager is Client;
}
