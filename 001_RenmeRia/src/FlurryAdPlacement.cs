/*
 * Names the three screen positions where an ad can be placed.
 */
using UnityEngine;

public enum FlurryAdPlacement
{
	BannerBottom,
	BannerTop,
	FullScreen
}
