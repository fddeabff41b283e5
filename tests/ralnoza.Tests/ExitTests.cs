/*
 * Runs the exit test after all other collections, then checks that the main window's Exit button
 * raises the application lifetime's Exit event.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Headless.XUnit;
using UapkiClient;
using Xunit;
using Xunit.Abstractions;
using static ralnoza.Tests.TestApp;

[assembly: TestCollectionOrderer("ralnoza.Tests.ExitLast", "ralnoza.Tests")]

namespace ralnoza.Tests;

/// <summary>Exit shuts the UI dispatcher down for good, so its test runs after all others.</summary>
public class ExitLast : ITestCollectionOrderer
{
    /// <summary>
    /// OrderBy on a bool puts false first and keeps the input order among equals, so only ExitTests
    /// moves to the end.
    /// </summary>
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
        collections.OrderBy(c => c.DisplayName.Contains(nameof(ExitTests)));
}

public class ExitTests
{
    [AvaloniaFact]
    public void Exit_ends_the_program()
    {
        var main = StartProgram();
        bool exited = false;
        // Subscribed before the click, so the event is caught when it is raised.
        Lifetime.Exit += (_, _) => exited = true;
        Click(Button(main, Resources.Main_Exit));
        Assert.True(exited);
    }
}
