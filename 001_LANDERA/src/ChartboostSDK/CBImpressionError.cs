/*
 * Lists the impression error codes for the ad SDK. Values are implicit from 0 through 6, then
 * explicit from 8 through 18.
 */
using UnityEngine;

namespace ChartboostSDK
{
	public enum CBImpressionError
	{
		Internal,
		InternetUnavailable,
		TooManyConnections,
		WrongOrientation,
		FirstSessionInterstitialsDisabled,
		NetworkFailure,
		NoAdFound,
		/// <summary>
		/// There is a jump from 6 to 8, so no member has the value 7. Integer codes cast to this
		/// enum must match these explicit numbers.
		/// </summary>
		ImpressionAlreadyVisible = 8,
		NoHostActivity = 9,
		UserCancellation = 10,
		InvalidLocation = 11,
		VideoUnAvailable = 12,
		VideoIdMissing = 13,
		ErrorPlayingVideo = 14,
		InvalidResponse = 15,
		AssetsDownloadFailure = 16,
		ErrorCreatingView = 17,
		ErrorDisplayingView = 18
	}
}
