/*
 * Starts the game as a separate process through PlayerProcess.run, each time with a new home
 * directory, optional standard input and an operation name, then checks its output, error text and
 * exit code.
 */
using System.IO;
using Xunit;

public class StartTests
{
    [Fact]
    public void runTestsPassesTheGamesSelfTests()
    {
        var run = PlayerProcess.run(PlayerProcess.newHome(), "", "run_tests");

        Assert.Contains("all tests passed successfully!", run.output);
        Assert.Contains("EXIT SUCCESS", run.output);
        Assert.Equal(0, run.exitCode);
    }

    [Fact]
    public void inspectPaddingPrintsTheLayouts()
    {
        var run = PlayerProcess.run(PlayerProcess.newHome(), "", "inspect_padding");

        foreach (var type in new[] { "Prop", "PlatformExtraData", "Node", "ConnectionPoint" })
            Assert.Matches(@"struct " + type + @" // \d+\n\{\n  \w+ slabHeader|struct " + type + @" // \d+\n\{\n  \w+ \w+;", run.output);
        Assert.Contains("EXIT SUCCESS", run.output);
        Assert.Equal(0, run.exitCode);
    }

    [Fact]
    public void anUnknownOperationFailsWithBadArgs()
    {
        var run = PlayerProcess.run(PlayerProcess.newHome(), "", "bogus");

        Assert.Contains("bad args", run.errors);
        Assert.NotEqual(0, run.exitCode);
    }

    [Fact]
    public void theMainMenuShowsItsButtonsAndQuits()
    {
        var home = PlayerProcess.newHome();
        Directory.CreateDirectory(Path.Combine(home, "Documents", "PipeGame", "Saves"));
        // Puts one 16-byte save file in the Saves folder before the game starts.
        File.WriteAllBytes(Path.Combine(home, "Documents", "PipeGame", "Saves", "save0001.bin"), new byte[16]);

        var run = PlayerProcess.run(home, "show\nquit\n");

        Assert.Contains("PiperMain::init", run.output);
        Assert.Contains("PiperGame::init", run.output);
        // Buttons are only searched for in the output that follows the echoed show command.
        var shown = run.output.Substring(run.output.IndexOf("> show"));
        foreach (var button in new[] { "New Game", "Continue", "Load Game", "Join Game", "Demo Scene", "Settings", "Credits", "Quit" })
            Assert.Matches("Button( #\\w+)? \"" + button + "\"", shown);
        Assert.Equal("", run.errors);
        Assert.Equal(0, run.exitCode);
    }
}
