using System;
using System.IO;
using Xunit;

public class SettingsTests : IDisposable
{
    readonly string oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string home = PlayerProcess.newHome();
    string file => Path.Combine(home, "Documents", "PipeGame", "settings.json");

    public SettingsTests() => Environment.SetEnvironmentVariable("HOME", home);
    public void Dispose() => Environment.SetEnvironmentVariable("HOME", oldHome);

    [Fact]
    public void savedSettingsLoadBack()
    {
        var saved = new Settings { playerName = "Ada", lastServerAddress = "127.0.0.1", disableSteam = true, musicVolume = 0.25f, fieldOfView = 75, targetFramerate = 30 };
        saved.save();

        var loaded = new Settings();
        loaded.load();

        Assert.Equal(saved.playerId, loaded.playerId);
        Assert.Equal("Ada", loaded.playerName);
        Assert.Equal("127.0.0.1", loaded.lastServerAddress);
        Assert.True(loaded.disableSteam);
        Assert.Equal(0.25f, loaded.musicVolume);
        Assert.Equal(75f, loaded.fieldOfView);
        Assert.Equal(30, loaded.targetFramerate);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{ \"musicVolume\": \"loud\", \"fieldOfView\": 90, ")]
    [InlineData("{ \"musicVolume\": \"loud\", \"fieldOfView\": 90 }")]
    public void aMissingOrBrokenFileGivesTheDefaults(string text)
    {
        if (text != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        var settings = new Settings();
        settings.load();

        Assert.Equal(1.0f, settings.musicVolume);
        Assert.Equal(text != null && text.EndsWith("}") ? 90f : 60f, settings.fieldOfView);
        Assert.Equal("localhost", settings.lastServerAddress);
        Assert.True(File.Exists(file));
    }
}
