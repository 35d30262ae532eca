namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// A link that can be refreshed and must be unregistered by disposing.
/// </summary>
public interface ICancellableNavLink: IDisposable
{
	void Refresh();
}
