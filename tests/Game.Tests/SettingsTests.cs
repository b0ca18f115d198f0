/*
 * Checks that Settings.load falls back to defaults when the settings file is absent or unreadable,
 * and that a file exists afterwards. Each test instance points HOME at a fresh directory from
 * PlayerProcess.newHome and puts the old value back in Dispose, so file is resolved under that
 * directory.
 */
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
        // Only the complete JSON keeps fieldOfView at 90 while its string musicVolume is dropped;
        // the missing and truncated cases give 60.
        Assert.Equal(text != null && text.EndsWith("}") ? 90f : 60f, settings.fieldOfView);
        Assert.Equal("localhost", settings.lastServerAddress);
        Assert.True(File.Exists(file));
        if (text != null && !text.EndsWith("}"))
            Assert.Equal(text, File.ReadAllText(file));
    }
}
