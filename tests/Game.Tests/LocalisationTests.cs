/*
 * Checks TextFetcher parsing; the assembly attribute below runs every test one at a time, since
 * they share static engine and service state.
 */
using System.Collections.Generic;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LocalisationTests
{
    [Fact]
    public void FetchesTextWithFileVariableAndLookupVariable()
    {
        // "#" starts a comment line, "{game} The Game" defines a file variable, and "|" in a text
        // becomes a line break.
        var file = "# menu texts\n{game} The Game\nwelcome: Welcome to {game}, [name]!|Press start\n";
        var fetcher = new TextFetcher(Encoding.UTF8.GetBytes(file), "menu_en");

        Assert.Equal("Welcome to The Game, Hero!\nPress start",
            fetcher.Fetch("welcome", new Dictionary<string, object> { { "name", "Hero" } }));
        // Without a lookup dictionary, [name] is left as written.
        Assert.Equal("Welcome to The Game, [name]!\nPress start", fetcher.Fetch("welcome"));
    }
}
