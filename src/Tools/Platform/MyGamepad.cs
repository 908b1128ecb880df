/*
 * Wraps one OpenTK controller slot and turns its input into a CmnGamepadState. A slot is probed
 * first through the GamePad API. When that reports a connection, the object reads named buttons,
 * sticks and analog triggers directly. Otherwise it falls back to the raw Joystick API and finds
 * hats, axis pairs and button numbers through a remappable per-feature table. The constructor,
 * assign and refresh all end in determineCapabilities, so isXbox and the feature flags match the
 * current slot before getState is polled; the getState overload then adds a radial dead zone and
 * an optional magnitude cap to both sticks.
 */
namespace Tools.Platform
{
	public class MyGamepad
	{
		/// <summary>
		/// Set false only when neither the GamePad nor the Joystick API reports a device at
		/// deviceIndex.
		/// </summary>
		public bool isConnected;
		/// <summary>
		/// True when the GamePad API reports the slot connected; it picks which branch getState
		/// reads from.
		/// </summary>
		public bool isXbox;
		public const int kMaxButtons = 32;
		public const int kMaxSticks = 5;
		public const int kMaxDpads = 4;

		/// <summary>
		/// Equal to 180/π; turns the radians from Math.Atan2 into degrees for the stick angles.
		/// </summary>
		private const double kMathRadianToDegrees = 57.29577951308232;

		/// <summary>
		/// A negative gamepadIndex asks for the first connected slot rather than a fixed one.
		/// </summary>
		public MyGamepad(int gamepadIndex)
		{
			deviceIndex = gamepadIndex;
			isConnected = false;
			isXbox = false;

			for (int i = 0;i < kMaxButtons;i++)
			{
				buttonPressed[i] = false;
			}

			// Slots 0 to 3 are scanned, first through the GamePad API and then through the
			// Joystick API, and the first connected one wins.
			if (deviceIndex < 0)
			{
				// configuring a random index - so find the first one that works.
				for (int i = 0;i < 4;i++)
					if (OpenTK.Input.GamePad.GetCapabilities(i).IsConnected)
					{
						deviceIndex = i;
						break;
					}
				if (deviceIndex < 0)
				{
					for (int i = 0;i < 4;i++)
						if (OpenTK.Input.Joystick.GetCapabilities(i).IsConnected)
						{
							deviceIndex = i;
							break;
						}
				}
				// With nothing connected the slot falls back to 0, so deviceIndex is never
				// negative after construction; determineCapabilities then leaves isConnected
				// false.
				if (deviceIndex < 0)
					deviceIndex = 0;
			}

			// Default mapping used only by the joystick path of getState: the dPad value is a hat
			// number, a stick value is an axis-pair slot (left 0 gives axes 0 and 1, right 1 gives
			// axes 2 and 3), and every other value is a raw button number.
			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.dPad)] = 0;

			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.leftStick)] = 0;
			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.rightStick)] = 1;

			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.leftStickButton)] = 10;
			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.rightStickButton)] = 11;

			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.startOrPause)] = 9;
			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.selectOrBack)] = 8;

			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.xOrA)] = 1;
			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.oOrB)] = 2;
			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.squareOrX)] = 0;
			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.triangleOrY)] = 3;

			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.leftShoulder)] = 4;
			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.rightShoulder)] = 5;
			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.leftTrigger)] = 6;
			featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.rightTrigger)] = 7;

			determineCapabilities();
		}
		/// <summary>
		/// Recomputes isConnected, isXbox and availableFeatures for the current deviceIndex without
		/// touching the featureIndex mapping.
		/// </summary>
		private void determineCapabilities()
		{
			isConnected = true;
			isXbox = false;
			// The GamePad API is checked first, so a device it recognises is always read as a
			// named-button pad even if the Joystick API also sees it.
			OpenTK.Input.GamePadCapabilities gpc = OpenTK.Input.GamePad.GetCapabilities(deviceIndex);
			if (gpc.IsConnected)
				isXbox = true;
			else
			{
				// Joystick features are judged by reported counts against fixed thresholds; for
				// example AxisCount 4 marks both sticks available, while AxisCount 2 marks only
				// the left one.
				OpenTK.Input.JoystickCapabilities jc = OpenTK.Input.Joystick.GetCapabilities(deviceIndex);
				if (jc.IsConnected)
				{
					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.dPad)]
						= (jc.HatCount > 0);

					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.leftStick)]
						= (jc.AxisCount > 1);
					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.rightStick)]
						= (jc.AxisCount > 3);

					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.leftStickButton)]
						= (jc.ButtonCount > 10);
					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.rightStickButton)]
						= (jc.ButtonCount > 11);

					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.startOrPause)]
						= (jc.ButtonCount > 8);
					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.selectOrBack)]
						= (jc.ButtonCount > 9);

					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.xOrA)]
						= (jc.ButtonCount > 0);
					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.oOrB)]
						= (jc.ButtonCount > 1);
					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.squareOrX)]
						= (jc.ButtonCount > 2);
					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.triangleOrY)]
						= (jc.ButtonCount > 3);

					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.leftShoulder)]
						= (jc.ButtonCount > 4);
					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.rightShoulder)]
						= (jc.ButtonCount > 5);
					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.leftTrigger)]
						= (jc.ButtonCount > 6);
					availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.rightTrigger)]
						= (jc.ButtonCount > 7);

					// Returning here keeps the joystick-derived flags from being overwritten by
					// the GamePad flags below.
					return;
				}
				// Neither API found a device, so the flags below are filled from the unconnected
				// GamePad capabilities.
				isConnected = false;
			}

			// The dPad counts as available only when all four directions are reported.
			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.dPad)]
				= (gpc.HasDPadLeftButton && gpc.HasDPadRightButton && gpc.HasDPadDownButton && gpc.HasDPadUpButton);

			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.leftStick)]
				= (gpc.HasLeftXThumbStick && gpc.HasLeftYThumbStick);
			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.rightStick)]
				= (gpc.HasRightXThumbStick && gpc.HasRightYThumbStick);

			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.leftStickButton)]
				= gpc.HasLeftStickButton;
			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.rightStickButton)]
				= gpc.HasRightStickButton;

			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.startOrPause)]
				= gpc.HasStartButton;
			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.selectOrBack)]
				= gpc.HasStartButton;

			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.xOrA)]
				= gpc.HasAButton;
			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.oOrB)]
				= gpc.HasBButton;
			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.squareOrX)]
				= gpc.HasAButton;
			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.triangleOrY)]
				= gpc.HasAButton;

			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.leftShoulder)]
				= gpc.HasLeftShoulderButton;
			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.rightShoulder)]
				= gpc.HasRightShoulderButton;
			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.leftTrigger)]
				= gpc.HasLeftTrigger;
			availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.rightTrigger)]
				= gpc.HasRightTrigger;
		}

		//  Global Functions
		public static int getMaxGamepads()
		{
			// Four matches the slots 0 to 3 scanned by the constructor, assign and
			// getConnectedGamepad.
			return(4);
		}

		/// <summary>
		/// Returns a slot number or -1; unlike the constructor and assign it does not fall back to
		/// slot 0 when nothing is found.
		/// </summary>
		public static int getConnectedGamepad(int gamepadIndex)
		{
			// A non-negative index is only checked, not searched from, so the result is either
			// that index or -1.
			if (gamepadIndex >= 0)
			{
				//  Specific Gamepad can be Checked.
				if (OpenTK.Input.GamePad.GetCapabilities(gamepadIndex).IsConnected)
					return(gamepadIndex);
				if (OpenTK.Input.Joystick.GetCapabilities(gamepadIndex).IsConnected)
					return(gamepadIndex);

				return(-1);
			}
			// With a negative index every GamePad slot is tried before any Joystick slot, the same
			// order the constructor uses.
			for (int i=0;i<4;i++)
				if (OpenTK.Input.GamePad.GetCapabilities(i).IsConnected)
					return(i);
			for (int i=0;i<4;i++)
				if (OpenTK.Input.Joystick.GetCapabilities(i).IsConnected)
					return(i);

			return(-1);
		}

		/// <summary>
		/// Re-reads capabilities for the same slot, for example after a device was plugged in or
		/// removed.
		/// </summary>
		public void refresh()
		{
			determineCapabilities();
		}

		/// <summary>
		/// Same slot selection as the constructor, but the featureIndex mapping is kept as it was,
		/// so remapped buttons carry over to the new slot.
		/// </summary>
		public void assign(int gamepadIndex)
		{
			this.deviceIndex = gamepadIndex;
			if (this.deviceIndex < 0)
			{
				for (int i=0;i<4;i++)
				{
					// The returned state is discarded; only the call is made before the capability
					// check on the same slot.
					OpenTK.Input.GamePad.GetState(i);
					if (OpenTK.Input.GamePad.GetCapabilities(i).IsConnected)
					{
						deviceIndex = i;
						break;
					}
				}
				if (this.deviceIndex < 0)
				{
					for (int i=0;i<4;i++)
					{
						OpenTK.Input.Joystick.GetState(i);
						if (OpenTK.Input.Joystick.GetCapabilities(i).IsConnected)
						{
							deviceIndex = i;
							break;
						}
					}
				}
				if (this.deviceIndex < 0)
					this.deviceIndex = 0;
			}
			this.determineCapabilities();
		}

		/// <summary>
		/// Reflects the last determineCapabilities run, not a live query.
		/// </summary>
		public bool getCapability(Tools.Common.CmnGamepadState.CmnFeatures theFeature)
		{
			return(availableFeatures[Tools.Common.CmnGamepadState.convertFeatureToValue(theFeature)]);
		}

		/// <summary>
		/// Clears only the raw joystick button cache; the GamePad branch of getState never reads
		/// it.
		/// </summary>
		public void resetState()
		{
			for (int i=0;i<kMaxButtons;i++)
				buttonPressed[i] = false;
		}

		/// <summary>
		/// Overwrites every field of gpState it sets on each call, so the caller may reuse one
		/// state object across polls.
		/// </summary>
		public void getState(Tools.Common.CmnGamepadState gpState)
		{
			if (!isXbox)
			{
				OpenTK.Input.JoystickState theState = OpenTK.Input.Joystick.GetState(deviceIndex);

				OpenTK.Input.JoystickHatState jhs;
				OpenTK.Input.JoystickHat jh;
				// The hat is chosen by offsetting from Hat0 by the dPad's mapped number, so dPad
				// index 2 reads Hat2.
				jh = (OpenTK.Input.JoystickHat)((int)OpenTK.Input.JoystickHat.Hat0 + featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.dPad]);
				jhs = theState.GetHat(jh);

				// No direction, or left and right together with up and down together, leaves the
				// dPad at angle 0 and pressure 0.
				gpState.dpadAngle = 0;
				gpState.dpadPressure = 0;

				// Angles are in degrees with 0 to the right and positive counter-clockwise: left
				// alone gives 180, left with up gives 135, left with down gives -135. When left
				// and right are both held, the horizontal part is ignored and only up or down is
				// tested below.
				if (jhs.IsLeft && !jhs.IsRight)
				{
					gpState.dpadPressure = 1.0;
					if (jhs.IsDown && !jhs.IsUp)
						gpState.dpadAngle = -135;
					else if (!jhs.IsDown && jhs.IsUp)
						gpState.dpadAngle = +135;
					else
						gpState.dpadAngle = 180;
				}
				else if (!jhs.IsLeft && jhs.IsRight)
				{
					gpState.dpadPressure = 1.0;
					if (jhs.IsDown && !jhs.IsUp)
						gpState.dpadAngle = -45;
					else if (!jhs.IsDown && jhs.IsUp)
						gpState.dpadAngle = 45;
					else
						gpState.dpadAngle = 0;
				}
				else if (jhs.IsDown && !jhs.IsUp)
				{
					gpState.dpadPressure = 1.0;
					gpState.dpadAngle = -90;
				}
				else if (!jhs.IsDown && jhs.IsUp)
				{
					gpState.dpadPressure = 1.0;
					gpState.dpadAngle = 90;
				}

				// The stick's slot selects an axis pair: X is axis slot*2 and Y is slot*2+1.
				gpState.lStickAxisX = theState.GetAxis((OpenTK.Input.JoystickAxis)(((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.leftStick]) * 2));
				gpState.lStickAxisY = theState.GetAxis((OpenTK.Input.JoystickAxis)(((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.leftStick]) * 2 + 1));
				{
					double cx = gpState.lStickAxisX;
					double cy = gpState.lStickAxisY;
					// Atan2 gives a direction in (-180, 180] degrees and the magnitude is the
					// vector length; for example (0.6, 0.8) gives pressure 1.0 and about 53.13
					// degrees.
					gpState.lStickAngle = System.Math.Atan2(cy, cx) * kMathRadianToDegrees;
					gpState.lStickPressure = System.Math.Sqrt(cx * cx + cy * cy);
				}

				gpState.rStickAxisX = theState.GetAxis((OpenTK.Input.JoystickAxis)(((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.rightStick]) * 2));
				gpState.rStickAxisY = theState.GetAxis((OpenTK.Input.JoystickAxis)(((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.rightStick]) * 2 + 1));
				{
					double cx = gpState.rStickAxisX;
					double cy = gpState.rStickAxisY;
					gpState.rStickAngle = System.Math.Atan2(cy, cx) * kMathRadianToDegrees;
					gpState.rStickPressure = System.Math.Sqrt(cx * cx + cy * cy);
				}

				// Load State of Buttons.
				for (int i=0;i<kMaxButtons;i++)
					buttonPressed[i] = theState.IsButtonDown((OpenTK.Input.JoystickButton)i);

				// Each logical button is read through its mapped number, so setFeatureIndex
				// changes which raw button feeds each field.
				gpState.lStickPressed  = buttonPressed[((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.leftStickButton])];
				gpState.rStickPressed  = buttonPressed[((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.rightStickButton])];
				gpState.startPressed   = buttonPressed[((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.startOrPause])];
				gpState.selectPressed  = buttonPressed[((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.selectOrBack])];

				gpState.xPressed = buttonPressed[((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.xOrA])];
				gpState.oPressed = buttonPressed[((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.oOrB])];
				gpState.squarePressed = buttonPressed[((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.squareOrX])];
				gpState.trianglePressed = buttonPressed[((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.triangleOrY])];

				gpState.lShoulderPressed = buttonPressed[((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.leftShoulder])];
				gpState.rShoulderPressed = buttonPressed[((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.rightShoulder])];
				// Joystick triggers are plain buttons, so their pressure is only ever 0.0 or 1.0.
				gpState.lTriggerPressure = buttonPressed[((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.leftTrigger])] ? 1.0 : 0.0;
				gpState.rTriggerPressure = buttonPressed[((int)featureIndex[(int)Tools.Common.CmnGamepadState.CmnFeatures.rightTrigger])] ? 1.0 : 0.0;
			}
			else
			{
				//  Single Gamepad is Probably an Xbox360 Gamepad.
				OpenTK.Input.GamePadState gps = OpenTK.Input.GamePad.GetState(deviceIndex);

				// Same angle convention and zero default as the joystick branch, read from the
				// GamePad dPad instead of a hat.
				gpState.dpadAngle = 0;
				gpState.dpadPressure = 0;

				if (gps.DPad.IsLeft && !gps.DPad.IsRight)
				{
					gpState.dpadPressure = 1.0;
					if (gps.DPad.IsDown && !gps.DPad.IsUp)
						gpState.dpadAngle = -135;
					else if (!gps.DPad.IsDown && gps.DPad.IsUp)
						gpState.dpadAngle = +135;
					else
						gpState.dpadAngle = 180;
				}
				else if (!gps.DPad.IsLeft && gps.DPad.IsRight)
				{
					gpState.dpadPressure = 1.0;
					if (gps.DPad.IsDown && !gps.DPad.IsUp)
						gpState.dpadAngle = -45;
					else if (!gps.DPad.IsDown && gps.DPad.IsUp)
						gpState.dpadAngle = 45;
					else
						gpState.dpadAngle = 0;
				}
				else if (gps.DPad.IsDown && !gps.DPad.IsUp)
				{
					gpState.dpadPressure = 1.0;
					gpState.dpadAngle = -90;
				}
				else if (!gps.DPad.IsDown && gps.DPad.IsUp)
				{
					gpState.dpadPressure = 1.0;
					gpState.dpadAngle = 90;
				}

				// GamePad sticks come straight from the API; featureIndex plays no part in this
				// branch.
				gpState.lStickAxisX = gps.ThumbSticks.Left.X;
				gpState.lStickAxisY = gps.ThumbSticks.Left.Y;
				{
					double cx = gpState.lStickAxisX;
					double cy = gpState.lStickAxisY;
					gpState.lStickAngle = System.Math.Atan2(cy, cx) * kMathRadianToDegrees;
					gpState.lStickPressure = System.Math.Sqrt(cx * cx + cy * cy);
				}

				gpState.rStickAxisX = gps.ThumbSticks.Right.X;
				gpState.rStickAxisY = gps.ThumbSticks.Right.Y;
				{
					double cx = gpState.rStickAxisX;
					double cy = gpState.rStickAxisY;
					gpState.rStickAngle = System.Math.Atan2(cy, cx) * kMathRadianToDegrees;
					gpState.rStickPressure = System.Math.Sqrt(cx * cx + cy * cy);
				}

				// Load State of Buttons.
				gpState.lStickPressed = (gps.Buttons.LeftStick == OpenTK.Input.ButtonState.Pressed);
				gpState.rStickPressed = (gps.Buttons.RightStick == OpenTK.Input.ButtonState.Pressed);
				gpState.startPressed = (gps.Buttons.Start == OpenTK.Input.ButtonState.Pressed);
				gpState.selectPressed = (gps.Buttons.Back == OpenTK.Input.ButtonState.Pressed);

				gpState.xPressed = (gps.Buttons.A == OpenTK.Input.ButtonState.Pressed);
				gpState.oPressed = (gps.Buttons.B == OpenTK.Input.ButtonState.Pressed);
				gpState.squarePressed = (gps.Buttons.X == OpenTK.Input.ButtonState.Pressed);
				gpState.trianglePressed = (gps.Buttons.Y == OpenTK.Input.ButtonState.Pressed);

				gpState.lShoulderPressed = (gps.Buttons.LeftShoulder == OpenTK.Input.ButtonState.Pressed);
				gpState.rShoulderPressed = (gps.Buttons.RightShoulder == OpenTK.Input.ButtonState.Pressed);
				// GamePad triggers keep their analog values, unlike the 0/1 values of the joystick
				// branch.
				gpState.lTriggerPressure = gps.Triggers.Left;
				gpState.rTriggerPressure = gps.Triggers.Right;
			}
		}

		/// <summary>
		/// Runs the plain getState first and then adjusts only stick axes and pressures; angles and
		/// all other fields keep their raw values.
		/// </summary>
		public void getState(Tools.Common.CmnGamepadState gpState, double analogDeadZone, bool analogMaxCap)
		{
			this.getState(gpState);

			// A zero dead zone skips the rescale entirely, and the cap below can still apply.
			if (analogDeadZone != 0.0)
			{
				if (gpState.lStickPressure > analogDeadZone)
				{
					double scale = gpState.lStickPressure;
					// The part of the magnitude past the dead zone is stretched back to the 0..1
					// range and both axes are scaled by the same factor, keeping the direction.
					// For example, with a dead zone of 0.2 and a pressure of 0.6, the new pressure
					// is 0.5 and the axes are multiplied by 0.5/0.6 ≈ 0.833.
					gpState.lStickPressure = (gpState.lStickPressure - analogDeadZone)/(1.0 - analogDeadZone);
					scale = gpState.lStickPressure / scale;
					gpState.lStickAxisX *= scale;
					gpState.lStickAxisY *= scale;
				}
				else
				{
					// At or inside the dead zone the stick reads as centred, but lStickAngle keeps
					// the raw angle computed by getState.
					gpState.lStickPressure = 0;
					gpState.lStickAxisX = 0;
					gpState.lStickAxisY = 0;
				}
				if (gpState.rStickPressure > analogDeadZone)
				{
					double scale = gpState.rStickPressure;
					gpState.rStickPressure = (gpState.rStickPressure - analogDeadZone)/(1.0 - analogDeadZone);
					scale = gpState.rStickPressure / scale;
					gpState.rStickAxisX *= scale;
					gpState.rStickAxisY *= scale;
				}
				else
				{
					gpState.rStickPressure = 0;
					gpState.rStickAxisX = gpState.rStickAxisY = 0;
				}
			}
			// Applied after the dead zone, so it also limits any value above 1.0 that the
			// dead-zone rescale produced.
			if (analogMaxCap)
			{
				if (gpState.lStickPressure > 1.0)
				{
					// Over-long vectors are scaled back to length 1 along the same direction; for
					// example (1, 1) has pressure ≈1.414 and becomes about (0.707, 0.707).
					double scale = 1.0 / gpState.lStickPressure;
					gpState.lStickPressure = 1.0;
					gpState.lStickAxisX *= scale;
					gpState.lStickAxisY *= scale;
				}
				if (gpState.rStickPressure > 1.0)
				{
					double scale = 1.0 / gpState.rStickPressure;
					gpState.rStickPressure = 1.0;
					gpState.rStickAxisX *= scale;
					gpState.rStickAxisY *= scale;
				}
			}
		}

		//  Mapping Functions.
		public int getFeatureIndex(Tools.Common.CmnGamepadState.CmnFeatures feature)
		{
			// Returns the current mapping number: a hat for dPad, an axis-pair slot for a stick, a
			// raw button number otherwise.
			return(featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(feature)]);
		}

		/// <summary>
		/// Negative or unchanged indices are ignored, as are indices past the limit for the
		/// feature's kind. A collision with another feature of the same kind is resolved by handing
		/// that feature the old index, so two features of one kind never end up sharing a number
		/// through this method.
		/// </summary>
		public void setFeatureIndex(Tools.Common.CmnGamepadState.CmnFeatures feature, int index)
		{
			if (index < 0)
				return;
			int ifeature = Tools.Common.CmnGamepadState.convertFeatureToValue(feature);
			int wasIndex = featureIndex[ifeature];
			if (index == wasIndex)
				return;

			// Sticks swap only with each other; for example, setting the left stick to 1 while the
			// right stick holds 1 moves the right stick to the left stick's old slot.
			if (feature == Tools.Common.CmnGamepadState.CmnFeatures.leftStick)
			{
				if (index >= kMaxSticks)
					return;
				if (index == featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.rightStick)])
				{
					featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.rightStick)] = wasIndex;
				}
				featureIndex[ifeature] = index;
			}
			else if (feature == Tools.Common.CmnGamepadState.CmnFeatures.rightStick)
			{
				if (index >= kMaxSticks)
					return;
				if (index == featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.leftStick)])
				{
					featureIndex[Tools.Common.CmnGamepadState.convertFeatureToValue(Tools.Common.CmnGamepadState.CmnFeatures.leftStick)] = wasIndex;
				}
				featureIndex[ifeature] = index;
			}
			else if (feature == Tools.Common.CmnGamepadState.CmnFeatures.dPad)
			{
				// There is only one dPad feature, so nothing can collide and no swap is needed.
				if (index >= kMaxDpads)
					return;
				featureIndex[ifeature] = index;
			}
			else
			{
				if (index >= kMaxButtons)
					return;
				// Only button features take part in the swap, and the loop stops at the first
				// match. For example, with xOrA on 1 and oOrB on 2, setting xOrA to 2 moves oOrB
				// to 1. The feature being set cannot match itself because its old index differs
				// from the new one.
				for (int i=0;i<Tools.Common.CmnGamepadState.kNumFeatures;i++)
				{
					Tools.Common.CmnGamepadState.CmnFeatures cfi = Tools.Common.CmnGamepadState.convertValueToFeature(i);
					if (cfi == Tools.Common.CmnGamepadState.CmnFeatures.leftStick)
						continue;
					if (cfi == Tools.Common.CmnGamepadState.CmnFeatures.rightStick)
						continue;
					if (cfi == Tools.Common.CmnGamepadState.CmnFeatures.dPad)
						continue;
					if (index == featureIndex[i])
					{
						featureIndex[i] = wasIndex;
						break;
					}
				}
				featureIndex[ifeature] = index;
			}
		}

		public static bool configurable = true;

		/// <summary>
		/// Slot number shared by the GamePad and Joystick API calls; after the constructor or
		/// assign it lies in 0 to 3 unless a non-negative index was passed in directly.
		/// </summary>
		private int deviceIndex;
		/// <summary>
		/// Indexed by convertFeatureToValue and filled only by determineCapabilities.
		/// </summary>
		private bool[] availableFeatures = new bool[Tools.Common.CmnGamepadState.kNumFeatures];
		/// <summary>
		/// Indexed by feature value; its numbers are read only by the joystick branch of getState.
		/// </summary>
		private int[] featureIndex = new int[Tools.Common.CmnGamepadState.kNumFeatures];
		/// <summary>
		/// Raw joystick button states from the last joystick-branch poll, indexed by button number.
		/// </summary>
		private bool[] buttonPressed = new bool[kMaxButtons];
	}
}
