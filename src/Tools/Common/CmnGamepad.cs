/*
 * Tracks one gamepad as two CmnGamepadState snapshots: input handlers write button flags into
 * currentState, setPreviousState copies it into previousState, and stateChanged compares the two.
 * The copy must therefore be taken before new input is applied. Three flags record whether the
 * touch-screen stick and the first two touch buttons are being tracked.
 */
namespace Tools.Common {

public class CmnGamepad {

public CmnGamepadState currentState;
public CmnGamepadState previousState;
public bool trackingTouchJoystick;
public bool trackingTouchButtonA;
public bool trackingTouchButtonB;

public CmnGamepad() {
	//------------------
	currentState  = new CmnGamepadState();
	previousState = new CmnGamepadState();

	trackingTouchJoystick = false;
	trackingTouchButtonA = false;
	trackingTouchButtonB = false;
}

/// <summary>
/// Releases both snapshots and nulls them; every other method uses them, so the object must not be
/// used after dispose.
/// </summary>
public void dispose() {
	//-------------------
	if (currentState != null) {
		currentState.dispose();
		currentState = null;
	}
	if (previousState != null) {
		previousState.dispose();
		previousState = null;
	}
	trackingTouchJoystick = false;
	trackingTouchButtonA = false;
	trackingTouchButtonB = false;
}

public void resetState() {
	//------------------
	currentState.reset();
	previousState.reset();
}

public void setPreviousState() {
	//------------------
	previousState.copyState(currentState);
}

public bool stateChanged() {
	//------------------
	return !previousState.isSameAs(currentState, false, true);
}

/// <summary>
/// Maps each button feature to its flag in currentState; features without a branch, such as
/// leftStick, are ignored.
/// </summary>
public void setPressedState(CmnGamepadState.CmnFeatures theFeature, bool isPressed) {
	//------------------
	if (theFeature == CmnGamepadState.CmnFeatures.xOrA) {
		currentState.xPressed = isPressed;
	}
	else if (theFeature == CmnGamepadState.CmnFeatures.oOrB) {
		currentState.oPressed = isPressed;
	}
	else if (theFeature == CmnGamepadState.CmnFeatures.squareOrX) {
		currentState.squarePressed = isPressed;
	}
	else if (theFeature == CmnGamepadState.CmnFeatures.triangleOrY) {
		currentState.trianglePressed = isPressed;
	}
	else if (theFeature == CmnGamepadState.CmnFeatures.leftShoulder) {
		currentState.lShoulderPressed = isPressed;
	}
	else if (theFeature == CmnGamepadState.CmnFeatures.rightShoulder) {
		currentState.rShoulderPressed = isPressed;
	}
	else if (theFeature == CmnGamepadState.CmnFeatures.startOrPause) {
		currentState.startPressed = isPressed;
	}
	else if (theFeature == CmnGamepadState.CmnFeatures.selectOrBack) {
		currentState.selectPressed = isPressed;
	}
	else if (theFeature == CmnGamepadState.CmnFeatures.leftStickButton) {
		currentState.lStickPressed = isPressed;
	}
	else if (theFeature == CmnGamepadState.CmnFeatures.rightStickButton) {
		currentState.rStickPressed = isPressed;
	}
}

/// <summary>
/// Only leftStick, xOrA and oOrB have touch-tracking flags; any other feature reports false.
/// </summary>
public bool isTrackingTouch(CmnGamepadState.CmnFeatures theFeature) {
	//------------------
	if (theFeature == CmnGamepadState.CmnFeatures.leftStick) {
		return trackingTouchJoystick;
	}
	else if (theFeature == CmnGamepadState.CmnFeatures.xOrA) {
		return trackingTouchButtonA;
	}
	else if (theFeature == CmnGamepadState.CmnFeatures.oOrB) {
		return trackingTouchButtonB;
	}
	return false;
}

/// <summary>
/// Key tracking is kept in currentState, unlike the touch flags held here.
/// </summary>
public bool isTrackingKey(CmnGamepadState.CmnFeatures theFeature) {
	//------------------
	return currentState.isTrackingKey(theFeature);
}

}
}  // namespace Tools.Common
