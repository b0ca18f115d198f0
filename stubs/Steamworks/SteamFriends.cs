// Stand-in for Steamworks.NET (Steam's client library, not on this machine): users, friends, apps and utils. Without Steam every call does nothing and returns the default.
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public static bool operator ==(AppId_t a, AppId_t b) => a.m_AppId == b.m_AppId;
        public static bool operator !=(AppId_t a, AppId_t b) => a.m_AppId != b.m_AppId;

        public override bool Equals(object obj) => obj is AppId_t other && other.m_AppId == m_AppId;
        public override int GetHashCode() => m_AppId.GetHashCode();
    }

    public struct CGameID
    {
        /// <summary>
        /// Always app id 0 in this stub, unlike Steamworks.NET, whose CGameID holds a 64-bit game
        /// id and takes the app id from its low bits.
        /// </summary>
        public AppId_t AppID()
        {
            return default;
        }
    }

    public struct FriendGameInfo_t
    {
        public CGameID m_gameID;
    }

    public enum EFriendFlags
    {
        k_EFriendFlagImmediate = 0x04
    }

    public static class SteamFriends
    {
        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            return false;
        }

        /// <summary>
        /// Null in this stub, where Steamworks.NET returns the signed-in user's persona name as a
        /// string.
        /// </summary>
        public static string GetPersonaName()
        {
            return null;
        }

        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return 0;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return default;
        }

        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            pFriendGameInfo = default;
            return false;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return null;
        }

        public static string GetFriendRichPresence(CSteamID steamIDFriend, string pchKey)
        {
            return null;
        }

        public static int GetSmallFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return default;
        }
    }

    public static class SteamApps
    {
        public static int GetLaunchCommandLine(out string pszCommandLine, int cubCommandLine)
        {
            pszCommandLine = "";
            return 0;
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return default;
        }

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = 0;
            pnHeight = 0;
            return false;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            return false;
        }
    }
}
