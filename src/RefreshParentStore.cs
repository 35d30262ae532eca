/*
 * Caches, per view-model type, the RefreshParentAttribute data gathered from its public
 * properties. The first RegisterViewModel call for a type scans and stores it, and later calls
 * return the stored result.
 */
using System.Reflection;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// A per-type cache of RefreshParent info, locked on registration.
/// </summary>
internal static class RefreshParentStore
{
    private static readonly Dictionary<Type, RefreshParentInfo> _store = new();
        
    public static bool IsViewModelRegistered(Type type) => _store.ContainsKey(type);
        
    public static RefreshParentInfo RegisterViewModel(Type type)
    {
        lock (_store)
        {
            // The check runs inside the lock, so two first calls for the same type cannot both add
            // it.
            if (IsViewModelRegistered(type))
                return _store[type];

            var refreshParentInfo = CreateRefreshingInfo(type);
            _store.Add(type, refreshParentInfo);

            return refreshParentInfo;
        }
    }

    private static RefreshParentInfo CreateRefreshingInfo(Type type)
    {
        var refreshParentInfo = new RefreshParentInfo();
        var propertyInfos = type.GetProperties();
        foreach (var propertyInfo in propertyInfos)
        {
            var attribute = propertyInfo.GetCustomAttribute<RefreshParentAttribute>();
            if (attribute is null)
            {
                continue;
            }

            refreshParentInfo.Add(propertyInfo,attribute.Depth);
            
        }
        
        // Types with no marked property map to null, and that null is cached as well.
        return refreshParentInfo.Count==0 ? null : refreshParentInfo;
    }
}
