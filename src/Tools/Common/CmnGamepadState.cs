/*
 * Holds one snapshot of a gamepad's inputs: d-pad, two sticks, triggers and buttons. The left
 * stick can be driven from an angle and pressure, from X/Y axes or from a digital direction, and
 * each path fills in the other forms. The axis path converts to an angle and pressure and then
 * uses the analog path, while the keypad path builds a direction bit mask and then uses the
 * digital path. Analog values count as pressed only above 0.5, both when a single feature is
 * queried and when two snapshots are compared by threshold.
 */
using System;
using Rendering.Mathe;

namespace Tools.Common
{
	public class CmnGamepadState
	{
		/// <summary>
		/// Count of CmnFeatures values; convertValueToFeature accepts only indices 0 to
		/// kNumFeatures - 1.
		/// </summary>
		public const int kNumFeatures = 15;

		public enum CmnFeatures : int
		{
			dPad = 0,
			leftStick = 1,
			rightStick = 2,
			leftStickButton = 3,
			rightStickButton = 4,
			startOrPause = 5,
			selectOrBack = 6,
			xOrA = 7,
			oOrB = 8,
			squareOrX = 9,
			triangleOrY = 10,
			leftShoulder = 11,
			rightShoulder = 12,
			leftTrigger = 13,
			rightTrigger = 14,
		};

		public double dpadAngle;           // (d-pad as analog stick)
		public double dpadPressure;        // 0.0 to 1.0
		public double lStickAngle;
		public double lStickPressure;      // 0.0 to 1.0
		public double rStickAngle;
		public double rStickPressure;      // 0.0 to 1.0
		public double lStickAxisX;         // -1.0 to 1.0
		public double lStickAxisY;         // -1.0 to 1.0
		public double rStickAxisX;         // -1.0 to 1.0
		public double rStickAxisY;         // -1.0 to 1.0

		public bool lStickPressed;
		public bool rStickPressed;
		public bool startPressed;
		public bool selectPressed;
		public bool xPressed;
		public bool oPressed;
		public bool squarePressed;
		public bool trianglePressed;
		public bool lShoulderPressed;
		public bool rShoulderPressed;

		public double lTriggerPressure;    // 0.0 to 1.0
		public double rTriggerPressure;    // 0.0 to 1.0

		/// <summary>
		/// 8-way direction from MathDir2D.angleTo8WayDirection, or the value passed to
		/// setAnalogLViaDigital.
		/// </summary>
		public int digitalDirection;       // (d-pad as digital stick)
		/// <summary>
		/// 4-way reduction of digitalDirection; after a keypad press it holds the key that was just
		/// pressed.
		/// </summary>
		public int primitiveDirection;

		/// <summary>
		/// Bit mask of the keypad direction keys currently held (1, 2, 4, 8), kept by
		/// setAnalogLViaKeyPad so that releasing one key restores the others.
		/// </summary>
		private int keyPadDirection;



		public CmnGamepadState()
		{
			dpadAngle = 0.0;
			dpadPressure = 0.0;
			lStickAngle = 0.0;
			lStickPressure = 0.0;
			rStickAngle = 0.0;
			rStickPressure = 0.0;
			lStickAxisX = 0.0;
			lStickAxisY = 0.0;
			rStickAxisX = 0.0;
			rStickAxisY = 0.0;

			lStickPressed = false;
			rStickPressed = false;
			startPressed = false;
			selectPressed = false;
			xPressed = false;
			oPressed = false;
			squarePressed = false;
			trianglePressed = false;
			lShoulderPressed = false;
			rShoulderPressed = false;

			lTriggerPressure = 0.0;
			rTriggerPressure = 0.0;

			digitalDirection = 0;
			primitiveDirection = 0;

			keyPadDirection = 0;
		}

		public static int convertFeatureToValue(CmnFeatures theFeature)
		{
			return (int)theFeature;
		}

		/// <summary>
		/// Out-of-range input does not throw; for example, -1 or 15 maps to startOrPause.
		/// </summary>
		public static CmnFeatures convertValueToFeature(int featureIndex)
		{
			if (featureIndex < 0 || featureIndex >= kNumFeatures) {
				return CmnFeatures.startOrPause;
			}

			return (CmnFeatures)featureIndex;
		}

		public void dispose()
		{
			reset();
		}

		/// <summary>
		/// Clears analog and button fields only; digitalDirection, primitiveDirection and
		/// keyPadDirection keep their values, and resetAnalogL is the call that clears them.
		/// </summary>
		public void reset()
		{
			dpadAngle = 0.0;
			dpadPressure = 0.0;
			lStickAngle = 0.0;
			lStickPressure = 0.0;
			rStickAngle = 0.0;
			rStickPressure = 0.0;
			lStickAxisX = 0.0;
			lStickAxisY = 0.0;
			rStickAxisX = 0.0;
			rStickAxisY = 0.0;
			lStickPressed = false;
			rStickPressed = false;
			startPressed = false;
			selectPressed = false;
			xPressed = false;
			oPressed = false;
			squarePressed = false;
			trianglePressed = false;
			lShoulderPressed = false;
			rShoulderPressed = false;
			lTriggerPressure = 0.0;
			rTriggerPressure = 0.0;
		}

		/// <summary>
		/// Also copies the private keypad mask, so the copy tracks keys held in source.
		/// </summary>
		public void copyState(CmnGamepadState source)
		{
			dpadAngle = source.dpadAngle;
			dpadPressure = source.dpadPressure;
			lStickAngle = source.lStickAngle;
			lStickPressure = source.lStickPressure;
			rStickAngle = source.rStickAngle;
			rStickPressure = source.rStickPressure;
			lStickAxisX = source.lStickAxisX;
			lStickAxisY = source.lStickAxisY;
			rStickAxisX = source.rStickAxisX;
			rStickAxisY = source.rStickAxisY;

			lStickPressed = source.lStickPressed;
			rStickPressed = source.rStickPressed;
			startPressed = source.startPressed;
			selectPressed = source.selectPressed;
			xPressed = source.xPressed;
			oPressed = source.oPressed;
			squarePressed = source.squarePressed;
			trianglePressed = source.trianglePressed;
			lShoulderPressed = source.lShoulderPressed;
			rShoulderPressed = source.rShoulderPressed;

			lTriggerPressure = source.lTriggerPressure;
			rTriggerPressure = source.rTriggerPressure;

			digitalDirection = source.digitalDirection;
			primitiveDirection = source.primitiveDirection;
			keyPadDirection = source.keyPadDirection;
		}

		/// <summary>
		/// Buttons must match exactly, and axes and directions are not compared. With
		/// booleanAnalog, pressures only need to fall on the same side of 0.5, so 0.6 and 0.9 match
		/// while 0.5 and 0.51 do not. Without it they must be exactly equal.
		/// </summary>
		public bool isSameAs(CmnGamepadState source, bool checkAngles, bool booleanAnalog)
		{
			if (startPressed != source.startPressed
				|| selectPressed != source.selectPressed
				|| xPressed != source.xPressed
				|| oPressed != source.oPressed
				|| squarePressed != source.squarePressed
				|| trianglePressed != source.trianglePressed
				|| lShoulderPressed != source.lShoulderPressed
				|| rShoulderPressed != source.rShoulderPressed
				|| lStickPressed != source.lStickPressed
				|| rStickPressed != source.rStickPressed) {

				return false;
			}

			if (checkAngles) {
				dpadAngle = source.dpadAngle;
				lStickAngle = source.lStickAngle;
				rStickAngle = source.rStickAngle;
			}

			if (booleanAnalog) {
				if ((lStickPressure > 0.5) != (source.lStickPressure > 0.5)
					|| (rStickPressure > 0.5) != (source.rStickPressure > 0.5)
					|| (lTriggerPressure > 0.5) != (source.lTriggerPressure > 0.5)
					|| (rTriggerPressure > 0.5) != (source.rTriggerPressure > 0.5)
					|| (dpadPressure > 0.5) != (source.dpadPressure > 0.5)) {

						return false;
				}
			} else if (lStickPressure != source.lStickPressure
				|| rStickPressure != source.rStickPressure
				|| lTriggerPressure != source.lTriggerPressure
				|| rTriggerPressure != source.rTriggerPressure
				|| dpadPressure != source.dpadPressure) {

				return false;
			};

			return true;
		}

		/// <summary>
		/// Analog features are pressed only strictly above 0.5, so a pressure of exactly 0.5 reads
		/// as released.
		/// </summary>
		public bool isPressed(CmnFeatures theFeature)
		{
			switch (theFeature) {
			case CmnFeatures.dPad:
				return (dpadPressure > 0.5);
			case CmnFeatures.leftStick:
				return (lStickPressure > 0.5);
			case CmnFeatures.rightStick:
				return (rStickPressure > 0.5);
			case CmnFeatures.leftStickButton:
				return (lStickPressed);
			case CmnFeatures.rightStickButton:
				return (rStickPressed);
			case CmnFeatures.startOrPause:
				return (startPressed);
			case CmnFeatures.selectOrBack:
				return (selectPressed);
			case CmnFeatures.xOrA:
				return (xPressed);
			case CmnFeatures.oOrB:
				return (oPressed);
			case CmnFeatures.squareOrX:
				return (squarePressed);
			case CmnFeatures.triangleOrY:
				return (trianglePressed);
			case CmnFeatures.leftShoulder:
				return (lShoulderPressed);
			case CmnFeatures.rightShoulder:
				return (rShoulderPressed);
			case CmnFeatures.leftTrigger:
				return (lTriggerPressure > 0.5);
			case CmnFeatures.rightTrigger:
				return (rTriggerPressure > 0.5);
			default:
				return false;
			}
		}

		/// <summary>
		/// True only for leftStick, and only while at least one keypad direction key is held.
		/// </summary>
		public bool isTrackingKey(CmnFeatures theFeature)
		{
			return (theFeature == CmnFeatures.leftStick && keyPadDirection != 0);
		}

		public void resetAnalogL()
		{
			lStickAngle = 0.0;
			lStickPressure = 0.0;
			lStickAxisX = 0.0;
			lStickAxisY = 0.0;
			digitalDirection = 0;
			primitiveDirection = 0;
			keyPadDirection = 0;
		}

		/// <summary>
		/// Pressure above 1.0 is clamped but negative pressure is not. The angle is wrapped into
		/// -180..180, so 450 becomes 90. Axes are cos/sin times pressure: 90 degrees at 0.5 gives X
		/// about 0 and Y 0.5. At zero pressure the stored angle is left unchanged. Digital
		/// directions are set only when pressure exceeds digitalMinimum and otherwise become 0.
		/// </summary>
		public void setAnalogLViaAnalog(double angle, double pressure, double digitalMinimum)
		{
			if (pressure > 1.0) {
				pressure = 1.0;
			}
			if (pressure != 0.0) {
				lStickAngle = angle;
				while (lStickAngle > 180.0) {
					lStickAngle -= 360.0;
				}
				while (lStickAngle < -180.0) {
					lStickAngle += 360.0;
				}
				double angleRad = lStickAngle * (Math.PI / 180.0);
				lStickAxisX = Math.Cos(angleRad) * pressure;
				lStickAxisY = Math.Sin(angleRad) * pressure;
			} else {
				lStickAxisX = 0.0;
				lStickAxisY = 0.0;
			}
			lStickPressure = pressure;
			if (pressure > digitalMinimum) {
				// Uses lStickAngle, which at zero pressure still holds the previous angle, so a
				// negative digitalMinimum yields the old direction.
				digitalDirection = MathDir2D.angleTo8WayDirection(lStickAngle);
				primitiveDirection = MathDir2D.angleTo4WayDirection(lStickAngle);
			} else {
				digitalDirection = 0;
				primitiveDirection = 0;
			}
		}

		public void setAnalogLViaAnalog(double angle, double pressure)
		{
			setAnalogLViaAnalog(angle, pressure, 0.0);
		}

		public void setAnalogLViaAxis(double axisX, double axisY, double digitalMinimum)
		{
			// Angle in degrees from atan2, pressure as vector length: (0.6, 0.8) gives about 53.13
			// degrees and 1.0. A corner value such as (1, 1) has length about 1.414, which the
			// analog path clamps to 1.0.
			double angle = Math.Atan2(axisY, axisX) * (180.0 / Math.PI);
			double pressure = Math.Sqrt(axisX * axisX + axisY * axisY);
			setAnalogLViaAnalog(angle, pressure, digitalMinimum);
		}

		public void setAnalogLViaAxis(double axisX, double axisY)
		{
			setAnalogLViaAxis(axisX, axisY, 0.0);
		}

		/// <summary>
		/// direction indexes the MathDir2D tables directly, so it must lie within their bounds.
		/// </summary>
		public void setAnalogLViaDigital(int direction)
		{
			digitalDirection = direction;
			// When bits from both the 12 group and the 3 group are set, primitiveDirection keeps
			// only the 12 bits; for example 5 becomes 4.
			if ((digitalDirection & 12) != 0 && (digitalDirection & 3) != 0) {
				primitiveDirection = digitalDirection & 12;
			} else {
				primitiveDirection = digitalDirection;
			}
			// A table angle of 0.0 means no pressure, except for direction 8, whose entry is
			// allowed to be 0.0 while still being pressed.
			if (MathDir2D.kDirAngle[digitalDirection] == 0.0 && digitalDirection != 8) {
				lStickPressure = 0.0;
			} else {
				lStickPressure = (digitalDirection == 0) ? 0.0 : 1.0;
			}
			if (lStickPressure != 0.0) {
				lStickAngle = MathDir2D.kDirAngle[digitalDirection];
			}
			lStickAxisX = MathDir2D.kDirRatioX[digitalDirection];
			lStickAxisY = MathDir2D.kDirRatioY[digitalDirection];
		}

		/// <summary>
		/// direction is a single key bit (1, 2, 4 or 8). Value 3 and any other value leave the mask
		/// unchanged. doRelease clears the bit and a press sets it. If the mask does not change,
		/// nothing is updated.
		/// </summary>
		public void setAnalogLViaKeyPad(int direction, bool doRelease)
		{
			int theDir = keyPadDirection;

			if (doRelease) {
				switch(direction) {
				case 3:
					break;
				case 1:
					theDir &= ~1;
					break;
				case 2:
					theDir &= ~2;
					break;
				case 4:
					theDir &= ~4;
					break;
				case 8:
					theDir &= ~8;
					break;
				}
			} else {
				switch(direction) {
					case 1:
						theDir |= 1;
						break;
					case 2:
						theDir |= 2;
						break;
					case 4:
						theDir |= 4;
						break;
					case 8:
						theDir |= 8;
						break;
					case 3:
						break;
				}
			}

			if (theDir == keyPadDirection) {
				return;
			}

			keyPadDirection = theDir;

			if (theDir != 0) {
				// When both opposite keys of a pair are held, the one already in digitalDirection
				// is dropped, so the newer key wins. Example: holding 4 gives digitalDirection 4,
				// then pressing 8 makes theDir 12, bit 4 is cleared, and the stick reads 8.
				if ((theDir & 0xc) == 0xc) {
					if ((digitalDirection & 4) != 0) {
						theDir &= ~4;
					} else {
						theDir &= ~8;
					}
				}
				if ((theDir & 0x3) == 0x3) {
					if ((digitalDirection & 2) != 0) {
						theDir &= ~2;
					} else {
						theDir &= ~1;
					}
				}
			}
			setAnalogLViaDigital(theDir);

			// Runs after setAnalogLViaDigital, which would otherwise have derived
			// primitiveDirection from the combined mask.
			if (!doRelease) {
				primitiveDirection = direction;
			}
		}

	};
}
