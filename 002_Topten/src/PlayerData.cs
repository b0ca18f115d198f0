/*
 * Holds one player's id, pose and name in fixed-size unmanaged form. The pose properties read and
 * write through basicData, the constructor snapshots a FirstPersonController, and setName and
 * getName move the name between a string and the fixed UTF-8 buffer.
 */
using System;
using System.Text;

/// <summary>
/// BasicPlayerData plus the player's name as NUL-terminated UTF-8 (at most 63 bytes).
/// </summary>
public unsafe struct PlayerData
{
    public BasicPlayerData basicData;
    /// <summary>
    /// One byte beyond the maximum, so a full-length name still ends in a zero byte.
    /// </summary>
    public fixed byte name[Constants.MAX_PLAYER_NAME_LENGTH_UTF8_BYTES + 1];

    public NetUid id
    {
        get => basicData.id;
        set => basicData.id = value;
    }

    public Vec3f position
    {
        get => basicData.position;
        set => basicData.position = value;
    }

    public Vec3f rotation
    {
        get => basicData.rotation;
        set => basicData.rotation = value;
    }

    public PlayerData(NetUid id, string name, FirstPersonController player)
    {
        // Position comes from the player's transform, but rotation comes from its camera's
        // transform.
        basicData = new BasicPlayerData
        {
            id = id,
            position = (Vec3f)player.transform.position,
            rotation = (Vec3f)player.characterCamera.transform.eulerAngles
        };
        setName(name);
    }

    /// <summary>
    /// Longer names are cut at the last whole character that fits.
    /// </summary>
    public void setName(string value)
    {
        var bytes = Encoding.UTF8.GetBytes(value ?? "");
        int length = Math.Min(bytes.Length, Constants.MAX_PLAYER_NAME_LENGTH_UTF8_BYTES);
        while (length > 0 && length < bytes.Length && (bytes[length] & 0xC0) == 0x80) length--;
        // Every byte of the buffer is written, and those past the name are zeroed, so nothing of
        // an earlier, longer name is left behind.
        for (int i = 0; i <= Constants.MAX_PLAYER_NAME_LENGTH_UTF8_BYTES; i++)
            name[i] = i < length ? bytes[i] : (byte)0;
    }

    public string getName()
    {
        // Stops at the first zero byte or at the maximum length, whichever comes first.
        int length = 0;
        while (length < Constants.MAX_PLAYER_NAME_LENGTH_UTF8_BYTES && name[length] != 0) length++;
        fixed (byte* n = name)
            return Encoding.UTF8.GetString(n, length);
    }
}
