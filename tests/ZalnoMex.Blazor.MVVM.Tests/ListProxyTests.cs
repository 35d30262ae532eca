/*
 * Checks that ListProxy raises one CollectionChanged per change, with its items and indexes.
 * Traced: a and b take c at 2, x at 1 and y at 0, giving y, a, x, b, c. z then replaces y at 0, x
 * is removed from 2, and a and b are removed from 1, leaving z and c. Clear raises Reset with no
 * items and both indexes at -1.
 */
using System.Collections.Specialized;
using Xunit;

namespace ZalnoMex.Blazor.MVVM.Tests;

/// <summary>Job 20: a list that notifies its changes.</summary>
public class ListProxyTests
{
    [Fact]
    public void ListProxyNotifiesEachChangeAndRefusesNulls()
    {
        var list = new ListProxy<string>(new[] { "a", "b" });
        var events = new List<string>();
        list.CollectionChanged += (_, e) => events.Add($"{e.Action} {string.Join(",", (e.NewItems ?? e.OldItems ?? Array.Empty<string>()).Cast<object>())} {e.NewStartingIndex} {e.OldStartingIndex}");

        list.Add("c");
        list.Insert(1, "x");
        list.InsertRange(0, new[] { "y" });
        list[0] = "z";
        list.Remove("x");
        list.RemoveRange(1, 2);
        list.Clear();

        Assert.Equal(new[]
        {
            "Add c 2 -1",
            "Add x 1 -1",
            "Add y 0 -1",
            "Replace z 0 0",
            "Remove x -1 2",
            "Remove a,b -1 1",
            "Reset  -1 -1",
        }, events);
        // Each null is refused without changing the list or raising an event, even when it comes
        // second in a range.
        Assert.Throws<InvalidOperationException>(() => list.Add(null));
        Assert.Throws<InvalidOperationException>(() => list.AddRange(new[] { "a", null }));
        Assert.Throws<InvalidOperationException>(() => list.Insert(0, null));
        Assert.Empty(list);
        list.Add("birch");
        Assert.Throws<InvalidOperationException>(() => list[0] = null);
        Assert.Equal(new[] { "birch" }, list);
        Assert.Equal("Add birch 0 -1", events.Last());
    }
}
