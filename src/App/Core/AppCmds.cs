/*
 * Declares the shared command and value identifiers for the app. AppUpdate.processCommand switches
 * on CmdTypes, acts on the update-related entries, and returns false for any other entry. The
 * state constants describe a command's availability. ValuesFloat and ValuesInt list the float and
 * integer values that can be read or set. Each enum starts with none at zero and ends with
 * numEntries.
 */
namespace App.Core
{
using App.UI;
using Rendering.Mathe;
using Rendering.Model;

using Tools.Common;
using Tools.Metadata;
using Tools.Platform;

static class AppCmds
{
	// COMMANDS CONSTANTS
	// ------------------

	public const int kStateNormal = 0;									// normal mode
	/// <summary>
	/// The flag values are distinct powers of two, so they can be combined with bitwise OR: active
	/// and disabled together gives 1 | 2 = 3. kStateNormal (0) means no flag is set.
	/// </summary>
	public const int kStateFlagActive = 1;								// enabled or active
	public const int kStateFlagDisabled = 2;							// not allowed
	public const int kStateFlagUnsupported = 4;							// not available

	// COMMAND ENUMERATION
	// -------------------
	public enum CmdTypes
	{
		/// <summary>
		/// none is zero, so a default or unset command matches no action.
		/// </summary>
		none = 0,
		checkForUpdate,
		downloadUpdate,
		applyUpdate,
		pauseUpdate,
		remindMeLater,
		queryDismiss,
		queryConfirm,
		messageDismiss,
		messageConfirm,
		createAnimation,
		setAnimationSpeed,
		togglePrint,
		toggleHelp,
		toggleAbout,
		toggleFPS,
		toggleAudio,
		toggleMute,
		togglePause,
		toggleFullscreen,
		toggleSlideshow,
		toggleLandscape,
		toggleMipmaps,
		toggleLossless,
		toggleCompression,
		toggleAllFrames,
		toggleAntialias,
		toggleApplyAngle,
		toggleTransparency,
		toggle360Viewing,
		toggle360UI,
		toggleSphereBounds,
		toggleMetadataViewing,
		toggleMetadataUI,
		toggleLock,
		metadataEXIF,
		metadataMaker,
		metadataXMP,
		metadataIPTC,
		clockSpeedNormal,
		clockSpeedZero,
		clockSpeedSlower,
		clockSpeedFaster,
		abort,
		dismiss,
		saveAs,
		saveMultiFrame,
		export,
		print,
		delete,
		moveToTrash,
		cut,
		copy,
		paste,
		clear,
		invokeLink,
		associate,
		appSuspend,
		appResume,
		quitApp,
		stepBack,
		stepForward,
		stepUp,
		/// <summary>
		/// numEntries comes after the last command, so its value is the number of entries before
		/// it, none included.
		/// </summary>
		numEntries
	}

	// VALUE ENUMERATIONS
	// ------------------
	public enum ValuesFloat
	{
		none = 0,
		masterVolume,
		masterVolume100,
		zoomScale,
		zoomPercent,
		zoomSlider,
		scaleSlider,
		angleRatio,
		angleDegrees,
		heightAngle,
		sphereBounds,
		sphereBounds100,
		fieldOfView,
		stitchingOverlap,
		size360,
		size360Slider,
		width360,
		width360Slider,
		height360,
		height360Slider,
		delay,
		delaySlider,
		quality,
		dpi,
		marginL,
		marginR,
		marginB,
		marginT,
		numFrames,
		currentFrame,
		mediaDuration,
		mediaPosition,
		numEntries
	}
	/// <summary>
	/// Int-typed values are grouped by the commented sections below. Like the other enums, it
	/// starts at none and ends with numEntries as a count.
	/// </summary>
	public enum ValuesInt
	{
		none = 0,
		numInstances,

		// metadata arrays
		language,
		country,
		options,
		settings,

		// file options
		saveOption,
		printOption,

		// viewing options
		orientation,
		pictureSize,
		units,
		margins,
		promo,
		background,
		animation,
		compression,

		// playlist properties
		playlistIndex,
		playlistParent,
		playlistChild,

		// viewing properties
		slideshow,
		slideshowInterval,
		scaleModeDefault,
		scaleMode,
		rotation,

		// 360-viewing properties
		type360,
		more360,
		view360,
		options360,
		viewDir360,
		moveMode360,

		// metadata properties
		optionsMetadata,

		// audio properties
		masterMute,

		// presentation properties
		fullScreen,

		numEntries
	}

}
}
