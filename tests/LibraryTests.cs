/*
 * Tests three library helpers: that FastAction calls its actions in order while they are added
 * twice or removed during a call, that a dictionary keyed by UriComparer matches URIs however
 * their fragment differs, and that HTTPCacheFileLock hands back one object per URI until that URI
 * is removed.
 */
using System.Reflection;
using BestHTTP.Caching;
using TMPro;

/// <summary>
/// The library pieces that src holds: TMPro.FastAction and the BestHTTP cache helpers.
/// </summary>
public class LibraryTests
{
    [Fact]
    public void FastActionCallsInOrderWithoutDuplicatesAndGoesOnAfterSelfOrOtherRemoval()
    {
        var action = new FastAction();
        var calls = new List<string>();
        // Declared null first so the lambda can capture its own variable and remove itself.
        Action once = null;
        once = () => { calls.Add("once"); action.Remove(once); };
        Action dropped = () => calls.Add("dropped");
        // Removes dropped before its turn in the same call, so dropped never runs.
        Action first = () => { calls.Add("first"); action.Remove(dropped); };
        Action last = () => calls.Add("last");
        action.Add(once);
        action.Add(first);
        // The second add is ignored: first runs once per call.
        action.Add(first);
        action.Add(dropped);
        action.Add(last);

        action.Call();
        action.Call();

        // First call: once, first, last; second call: only first and last are left.
        Assert.Equal(new[] { "once", "first", "last", "first", "last" }, calls);
    }

    [Fact]
    public void UriComparerFindsDictionaryKeyWhateverTheFragment()
    {
        var cache = new Dictionary<Uri, string>(new UriComparer());
        cache[new Uri("http://127.0.0.1/cache/unit.png#top")] = "unit";

        Assert.True(cache.TryGetValue(new Uri("http://127.0.0.1/cache/unit.png#bottom"), out string found));
        Assert.Equal("unit", found);
        Assert.True(cache.ContainsKey(new Uri("http://127.0.0.1/cache/unit.png")));
        Assert.False(cache.ContainsKey(new Uri("http://127.0.0.1/cache/other.png")));
    }

    [Fact]
    public void HTTPCacheFileLockGivesOneObjectPerUriUntilRemove()
    {
        // The class is internal to the game's assembly: reached through reflection.
        Type fileLock = typeof(UriComparer).Assembly.GetType("BestHTTP.Caching.HTTPCacheFileLock", true);
        // Both methods are static and non-public, so they need these flags.
        MethodInfo acquireMethod = fileLock.GetMethod("Acquire", BindingFlags.Static | BindingFlags.NonPublic);
        MethodInfo removeMethod = fileLock.GetMethod("Remove", BindingFlags.Static | BindingFlags.NonPublic);
        Func<string, object> acquire = url => acquireMethod.Invoke(null, new object[] { new Uri(url) });

        object first = acquire("http://127.0.0.1/cache/lock-test.png");
        Assert.Same(first, acquire("http://127.0.0.1/cache/lock-test.png"));
        Assert.NotSame(first, acquire("http://127.0.0.1/cache/lock-other.png"));

        removeMethod.Invoke(null, new object[] { new Uri("http://127.0.0.1/cache/lock-test.png") });
        // After Remove, the same URI gives a new object.
        Assert.NotSame(first, acquire("http://127.0.0.1/cache/lock-test.png"));
    }
}
