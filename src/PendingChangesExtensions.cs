using System.Collections.Specialized;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Resets the pending changes of a view model once they are pushed; the keys stay registered for
/// the next save.
/// </summary>
internal static class PendingChangesExtensions
{
    public static void ClearPropertiesPendingChanges(this Dictionary<string, bool> pendingChanges)
    {
        foreach (var propertyName in pendingChanges.Keys.ToArray())
            pendingChanges[propertyName] = false;
    }

    public static void ClearCollectionsPendingChanges(this Dictionary<string, Dictionary<int, NotifyCollectionChangedAction>> pendingChanges, NotifyCollectionChangedAction unsetAction)
    {
        foreach (var collectionChanges in pendingChanges.Values)
            foreach (var index in collectionChanges.Keys.ToArray())
                collectionChanges[index] = unsetAction;
    }
}
