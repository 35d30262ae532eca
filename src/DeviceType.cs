/*
 * Device categories carried by MediaQueries.DeviceType and reported by the media queries service.
 */
namespace ZalnoMex.Blazor.MVVM;

public enum DeviceType
{
	Desktop,
	Mobile,
	Tablet
}
