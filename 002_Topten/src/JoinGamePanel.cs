/*
 * Offers two ways to join a multiplayer game: through Steam friends who are running the same app,
 * or by typing an address. The constructor builds a header with a Steam enable toggle and status
 * label, a restart notice, a scrollable friend list, and a direct-connect row prefilled with the
 * saved last address. Show and the toggle both refresh the status and the friend list. Both join
 * paths pass a target string to PiperMain.p.goToJoinGame.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Steamworks;

public class JoinGamePanel : MenuViewPanel {
    private readonly VisualElement _friendList;
    private readonly TextField _ipField;
    private readonly Label _errorLabel;
    private readonly Label _steamStatus;
    private readonly Label _restartNotice;

    public JoinGamePanel() {
        AddToClassList("menu-view-panel--join-game");

        // Header row: title + steam controls
        var header = new VisualElement();
        header.AddToClassList("join-header");
        Add(header);

        var title = new Label("Join Game");
        title.AddToClassList("load-game-title");
        header.Add(title);

        // Steam controls
        var steamControls = new VisualElement();
        steamControls.AddToClassList("join-steam-controls");
        header.Add(steamControls);

        var toggleLabel = new Label("Enable Steam");
        toggleLabel.AddToClassList("join-steam-toggle-label");
        steamControls.Add(toggleLabel);

        // The toggle shows the inverse of the stored disableSteam flag and saves every change at
        // once. Re-enabling does not change SteamManagerStatic.initialized, so the status only
        // reads "connected" if Steam was already initialized, which is why the restart notice is
        // shown.
        var steamEnabled = new Toggle { value = !PiperMain.p.settings.disableSteam };
        steamEnabled.AddToClassList("join-steam-toggle");
        steamEnabled.RegisterValueChangedCallback(evt => {
            PiperMain.p.settings.disableSteam = !evt.newValue;
            PiperMain.p.settings.save();
            _restartNotice.EnableInClassList("join-restart-notice--visible", true);
            RefreshSteamStatus();
            RefreshFriendsList();
        });
        steamControls.Add(steamEnabled);

        _steamStatus = new Label();
        _steamStatus.AddToClassList("join-steam-status");
        steamControls.Add(_steamStatus);

        // Restart notice (hidden until toggle used)
        _restartNotice = new Label("Restart required for Steam changes to take effect.");
        _restartNotice.AddToClassList("join-restart-notice");
        Add(_restartNotice);

        // Friends section
        var friendsHeader = new Label("Friends playing Piperspace");
        friendsHeader.AddToClassList("join-section-title");
        Add(friendsHeader);

        var scrollView = new ScrollView(ScrollViewMode.Vertical);
        scrollView.AddToClassList("load-game-list");
        scrollView.AddToClassList("join-friend-list");
        Add(scrollView);

        // Friend rows and messages go into the scroll view's content container, so Clear in
        // RefreshFriendsList empties only the list.
        _friendList = scrollView.contentContainer;

        // Bottom section: divider + direct connect
        var connectSection = new VisualElement();
        connectSection.AddToClassList("join-connect-section");
        Add(connectSection);

        var divider = new VisualElement();
        divider.AddToClassList("menu-divider-tight");
        connectSection.Add(divider);

        var directTitle = new Label("Direct Connect");
        directTitle.AddToClassList("join-section-title");
        connectSection.Add(directTitle);

        var directRow = new VisualElement();
        directRow.AddToClassList("menu-join-row");
        connectSection.Add(directRow);

        // Prefilled from the saved last server address, with null turned into an empty string.
        _ipField = new TextField { value = PiperMain.p.settings.lastServerAddress ?? "" };
        directRow.Add(_ipField);

        var joinBtn = new Button(OnDirectJoin) { text = "Join" };
        directRow.Add(joinBtn);

        _errorLabel = new Label();
        _errorLabel.AddToClassList("join-error-label");
        connectSection.Add(_errorLabel);
    }

    public override void Show() {
        base.Show();
        RefreshSteamStatus();
        RefreshFriendsList();
    }

    /// <summary>
    /// All three state classes are removed first so that only one remains afterwards. The setting
    /// is checked before initialization, so a disabled setting wins even when Steam is running.
    /// </summary>
    void RefreshSteamStatus() {
        _steamStatus.RemoveFromClassList("join-steam-status--connected");
        _steamStatus.RemoveFromClassList("join-steam-status--unavailable");
        _steamStatus.RemoveFromClassList("join-steam-status--disabled");

        if (PiperMain.p.settings.disableSteam) {
            _steamStatus.text = "Steam disabled";
            _steamStatus.AddToClassList("join-steam-status--disabled");
        } else if (SteamManagerStatic.initialized) {
            _steamStatus.text = "Steam connected";
            _steamStatus.AddToClassList("join-steam-status--connected");
        } else {
            _steamStatus.text = "Steam unavailable";
            _steamStatus.AddToClassList("join-steam-status--unavailable");
        }
    }

    void RefreshFriendsList() {
        // LoadSteamAvatar creates a new texture for each avatar on every refresh, so the old
        // textures are destroyed before their elements are cleared.
        foreach (var avatar in _friendList.Query<VisualElement>(null, "join-friend-avatar").ToList())
            if (avatar.style.backgroundImage.value.texture != null)
                Object.Destroy(avatar.style.backgroundImage.value.texture);
        _friendList.Clear();

        if (!SteamManagerStatic.initialized) {
            AddMessage("Steam not available.");
            return;
        }

        // Only immediate friends whose current game has this app's ID are listed, and their
        // "connect" rich-presence value decides whether they can be joined.
        var appID = SteamUtils.GetAppID();
        int count = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
        bool any = false;

        for (int i = 0; i < count; i++) {
            var friendId = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
            if (!SteamFriends.GetFriendGamePlayed(friendId, out var gameInfo)) continue;
            if (gameInfo.m_gameID.AppID() != appID) continue;

            var name = SteamFriends.GetFriendPersonaName(friendId);
            var connectStr = SteamFriends.GetFriendRichPresence(friendId, "connect");
            AddFriendItem(friendId, name, connectStr);
            any = true;
        }

        // Covers both having no friends and having none running this app, by showing a single
        // message row.
        if (!any)
            AddMessage("No friends currently playing.");
    }

    void AddMessage(string text) {
        var label = new Label(text);
        label.AddToClassList("load-game-empty");
        _friendList.Add(label);
    }

    void AddFriendItem(CSteamID friendId, string name, string connectStr) {
        var row = new VisualElement();
        row.AddToClassList("load-game-item");

        var avatar = MakeAvatar(friendId);
        row.Add(avatar);

        var label = new Label(name);
        label.AddToClassList("load-game-item-name");
        row.Add(label);

        // An empty or missing connect string shows "Not hosting" instead of a Join button.
        if (!string.IsNullOrEmpty(connectStr)) {
            var btn = new Button(() => OnJoinFriend(connectStr)) { text = "Join" };
            btn.AddToClassList("join-friend-btn");
            row.Add(btn);
        } else {
            var status = new Label("Not hosting");
            status.AddToClassList("join-friend-status");
            row.Add(status);
        }

        _friendList.Add(row);
    }

    static VisualElement MakeAvatar(CSteamID friendId) {
        var avatar = new VisualElement();
        avatar.AddToClassList("join-friend-avatar");

        var tex = LoadSteamAvatar(friendId);
        if (tex != null)
            avatar.style.backgroundImage = new StyleBackground(tex);

        return avatar;
    }

    /// <summary>
    /// Returns null when there is no avatar handle (zero or less), the size lookup fails, or the
    /// RGBA copy fails; MakeAvatar then leaves the background unset. The buffer holds 4 bytes per
    /// pixel, so a 32×32 avatar has a pitch of 128 and needs 4096 bytes.
    /// </summary>
    static Texture2D LoadSteamAvatar(CSteamID friendId) {
        int handle = SteamFriends.GetSmallFriendAvatar(friendId);
        if (handle <= 0) return null;

        if (!SteamUtils.GetImageSize(handle, out uint w, out uint h)) return null;

        int decodedPitch = (int)w * 4;
        var raw = new byte[decodedPitch * (int)h];
        if (!SteamUtils.GetImageRGBA(handle, raw, raw.Length)) return null;

        // GetImageRGBA is top-down. Unity's Texture2D.LoadRawTextureData expects bottom-up,
        // so we flip rows on copy.
        var flipped = new byte[raw.Length];
        // Source row r is copied to row h−1−r; with h = 32, row 0 lands at row 31 and row 31 lands
        // at row 0.
        for (int row = 0; row < (int)h; row++)
            System.Array.Copy(raw, row * decodedPitch, flipped, ((int)h - 1 - row) * decodedPitch, decodedPitch);

        // Created without mipmaps; Apply uploads the flipped pixels so the texture can be drawn.
        var tex = new Texture2D((int)w, (int)h, TextureFormat.RGBA32, false);
        tex.LoadRawTextureData(flipped);
        tex.Apply();
        return tex;
    }

    static void OnJoinFriend(string connectStr) {
        // Strips a leading "+connect " prefix, so "+connect X" becomes "X", and passes any other
        // string through unchanged.
        string target = connectStr.StartsWith("+connect ") ? connectStr.Substring("+connect ".Length) : connectStr;
        PiperMain.p.goToJoinGame(target);
    }

    /// <summary>
    /// Trims the typed address; an empty result shows an error and stops there, otherwise the old
    /// error is cleared before joining.
    /// </summary>
    void OnDirectJoin() {
        var address = _ipField.value?.Trim() ?? "";
        if (string.IsNullOrEmpty(address)) {
            _errorLabel.text = "Please enter an address.";
            return;
        }
        _errorLabel.text = "";
        PiperMain.p.goToJoinGame(address);
    }
}
