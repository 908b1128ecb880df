using System;

namespace Rendering.Mathe
{
	/// <summary>
	/// Math- Klasse
	/// </summary>
	public static class MathUtils
    {
        public const double kRadianToDegrees = (180.0 / Math.PI);
		public const double kDegreesToRadian = (Math.PI / 180.0);

		public const double k2PI = (Math.PI * 2.0);
		public const double kPI = (Math.PI);
		public const double k3FourthsPI = (Math.PI * 0.75);
		public const double kHalfPI = (Math.PI * 0.5);
		public const double kQuarterPI = (Math.PI * 0.25);
		public const double kEighthPI = (Math.PI * 0.125);

		public static double cosDegrees(double angleDegrees)
		{
			if (angleDegrees < 0.0)
			{    //negative angle
				angleDegrees = -angleDegrees;
				// The int cast truncates, so this wraps by whole turns only. A result of exactly 0
				// after negation becomes 360, which falls into the last branch and gives cos 0 =
				// 1. Values beyond the int range overflow the cast.
				int repeat = ((int) angleDegrees) / 360;
				angleDegrees -= repeat * 360.0;      //make sure the angle is within a full rotation
				angleDegrees = 360.0 - angleDegrees; //negate the angle (negative rotation)
			}
			else
			{           //positive angle
				int repeat = ((int) angleDegrees) / 360;
				angleDegrees -= repeat * 360.0;      //make sure the angle is within a full rotation
			}
			// Each quadrant is folded into 0 to 90 degrees. Angles that are exact multiples of 90
			// then give exact 0 or ±1 results, for example cos 90 = 0 rather than about 6e-17.
			if (angleDegrees < 90.0)
			{          //0..89 +x+z
				return Math.Cos(angleDegrees * kDegreesToRadian);
			}
			else if (angleDegrees < 180.0)
			{     //90..179 -x+z
				return -Math.Cos((180.0 - angleDegrees) * kDegreesToRadian);
			}
			else if (angleDegrees < 270.0)
			{     //180..269 -x-z
				return -Math.Cos((angleDegrees - 180.0) * kDegreesToRadian);
			}
			else
			{                 //+x-z
				return Math.Cos((360.0 - angleDegrees) * kDegreesToRadian);
			}
		}

		public static double sinDegrees(double angleDegrees)
		{
			if (angleDegrees < 0.0)
			{    //negative angle
				angleDegrees = -angleDegrees;
				int repeat = ((int) angleDegrees) / 360;
				angleDegrees -= repeat * 360.0;      //make sure the angle is within a full rotation
				angleDegrees = 360.0 - angleDegrees; //negate the angle (negative rotation)
			}
			else
			{           //positive angle
				int repeat = ((int) angleDegrees) / 360;
				angleDegrees -= repeat * 360.0;      //make sure the angle is within a full rotation
			}
			if (angleDegrees < 90.0)
			{          //0..89 +x+z
				return Math.Sin(angleDegrees * kDegreesToRadian);
			}
			else if (angleDegrees < 270.0)
			{     //90..269 which 90..179 and 180..269
				return Math.Sin((180.0 - angleDegrees) * kDegreesToRadian);
			}
			else
			{                 //-x-z
				// Subtracting 360 gives an argument in the range -90 to 0, which has the same
				// sine.
				return Math.Sin((angleDegrees - 360.0) * kDegreesToRadian);
			}
		}

		/// <summary>
		/// This is the cubic Hermite basis, with amount clamped to 0..1 so the end points are
		/// returned exactly.
		/// </summary>
		public static double hermiteValue(double value1, double tangent1, double value2, double tangent2, double amount)
		{ //Returns the result of a Hermite spline interpolation
		  //Keep in mind that tangent1 and tangent2 are absolute values (IE: from the x,y,z plane)
			if (amount <= 0f)
			{ //if amount is 0 or smaller then the interpolation is value1
				return value1;
			}
			if (amount >= 1f)
			{ //if amount is 1 or greater then the interpolation is value2
				return value2;
			}
			double amountSquared = amount * amount; ;
			double amountCubed = amountSquared * amount;
			return (2f * value1 - 2f * value2 + tangent2 + tangent1) * amountCubed +
				(3f * value2 - 3f * value1 - 2f * tangent1 - tangent2) * amountSquared +
				tangent1 * amount + value1;
		}

		public static double hermiteZeroTangents(double value1, double value2, double amount)
		{ //simplified hermiteValue calculation (tangent 1 = tangent 2 = 0)
			if (amount <= 0f)
			{ //if amount is 0 or smaller then the interpolation is value1
				return value1;
			}
			if (amount >= 1f)
			{ //if amount is 1 or greater then the interpolation is value2
				return value2;
			}
			double amountSquared = amount * amount; ;
			double amountCubed = amountSquared * amount;
			// With both tangents zero this matches hermiteValue. For value1 = 0 and value2 = 1 it
			// equals smoothStep.
			return (2f * value1 - 2f * value2) * amountCubed + (3f * value2 - 3f * value1) * amountSquared + value1;
		}

		public static double smoothStep(double amount)
		{ //simple interpolation
			if (amount <= 0f)
			{
				return 0f;
			}
			if (amount >= 1f)
			{
				return 1f;
			}
			// The result is 3t² - 2t³, with zero slope at both ends. For t = 0.25 it gives
			// 0.15625.
			return amount * amount * (3f - 2f * amount);
		}

		public static double smootherStep(double amount)
		{ //amount*amount*amount*(amount*(amount*6f - 15f) + 10f)
			if (amount <= 0f)
			{
				return 0f;
			}
			if (amount >= 1f)
			{
				return 1f;
			}
			// The result is 6t⁵ - 15t⁴ + 10t³, with zero first and second derivatives at both
			// ends. For t = 0.5 it gives 0.5.
			return amount * amount * amount * (amount * (amount * 6f - 15f) + 10f);
		}

		public static double length(double x, double y)
		{ //Get the length of a vector
			return Math.Sqrt(x * x + y * y);
		}

		public static double length(double x, double y, double z)
		{ //Get the length of a vector
			return Math.Sqrt(x * x + y * y + z * z);
		}

		public static double lengthSquared(double x, double y)
		{ //Get the squared length of a vector
			return x * x + y * y;
		}

		public static double lengthSquared(double x, double y, double z)
		{ //Get the squared length of a vector
			return x * x + y * y + z * z;
		}

		public static double clamp(double value, double min, double max)
		{ //make sure a value is not less then 'min' or greater then 'max'
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		public static double min(double value1, double value2)
		{ //Get the smaller of two values
			return value1 < value2 ? value1 : value2;
		}

		public static double max(double value1, double value2)
		{ //Get the greater of two values
			return value1 > value2 ? value1 : value2;
		}

		public static bool isSameAngle(double angle1, double angle2)
		{ //make sure both angles are within 0 (inclusive) and 360 (exclusive) then check if both are the same angle
			// The C# % keeps the sign of the dividend, so negative remainders are shifted up into
			// the range 0 to 360. For example, -90 becomes 270. The comparison afterward is exact.
			angle1 %= 360;
			if (angle1 < 0)
			{
				angle1 += 360;
			}
			angle2 %= 360;
			if (angle2 < 0)
			{
				angle2 += 360;
			}
			return angle1 == angle2;
		}

		/// <summary>
		/// Rounds a double to a number of decimal places using arithmatic rounding
		/// (ie 0.5 rounds to 1)
		/// </summary>
		/// <param name="value">The value to round</param>
		/// <param name="maxDecimalPlaces">The maximum decimal places to return</param>
		/// <returns>A new double representing the rounded number</returns>
		public static double roundDouble(double value, int maxDecimalPlaces)
		{
			if (maxDecimalPlaces <= 0)
			{
				// The result is rounded half away from zero by biasing ±0.5 and then truncating
				// through int. Values beyond the int range overflow.
				return (int)(value + (value < 0.0 ? -0.5 : 0.5));
			}
			int decimalDivider = 10;
			// The divider starts at 10 for one place, and each extra place multiplies it by 10.
			// For 2 places it is 100, so 1.235 becomes 123.5 + 0.5, truncates to 124, and gives
			// 1.24.
			while (--maxDecimalPlaces > 0)
			{
				decimalDivider *= 10;
			}
			// The scaled value must fit in an int. Values above about 21474.83647 at 5 places
			// overflow.
			return (int)(value * decimalDivider + (value < 0.0 ? -0.5 : 0.5)) / (double)decimalDivider;
		}

		/// <summary>
		/// Rounds a double to 0 decimal places using arithmatic rounding
		/// (ie 0.5 rounds to 1)
		/// </summary>
		/// <param name="value">The value to round</param>
		/// <returns>A new double representing the rounded number</returns>
		public static double roundDouble0(double value)
        {
            return (int)(value + (value < 0.0 ? -0.5 : 0.5));//! does not work if value > int.MaxValue
        }

		/// <summary>
		/// Rounds a double to 1 decimal place using arithmatic rounding
		/// (ie 0.5 rounds to 1)
		/// </summary>
		/// <param name="value">The value to round</param>
		/// <returns>A new double representing the rounded number</returns>
		public static double roundDouble1(double value)
        {
            return (int)(value * 10.0 + (value < 0.0 ? -0.5 : 0.5)) / 10.0;//! does not work if value > int.MaxValue
        }

		/// <summary>
		/// Rounds a double to 2 decimal places using arithmatic rounding
		/// (ie 0.5 rounds to 1)
		/// </summary>
		/// <param name="value">The value to round</param>
		/// <returns>A new double representing the rounded number</returns>
		public static double roundDouble2(double value)
        {
            return (int)(value * 100.0 + (value < 0.0 ? -0.5 : 0.5)) / 100.0;//! does not work if value > int.MaxValue
        }

		/// <summary>
		/// Rounds a double to 3 decimal places using arithmatic rounding
		/// (ie 0.5 rounds to 1)
		/// </summary>
		/// <param name="value">The value to round</param>
		/// <returns>A new double representing the rounded number</returns>
		public static double roundDouble3(double value)
        {
            return (int)(value * 1000.0 + (value < 0.0 ? -0.5 : 0.5)) / 1000.0;//! does not work if value > int.MaxValue
        }

		/// <summary>
		/// Rounds a double to 4 decimal places using arithmatic rounding
		/// (ie 0.5 rounds to 1)
		/// </summary>
		/// <param name="value">The value to round</param>
		/// <returns>A new double representing the rounded number</returns>
		public static double roundDouble4(double value)
        {
            return (int)(value * 10000.0 + (value < 0.0 ? -0.5 : 0.5)) / 10000.0;//! does not work if value > int.MaxValue
        }

		/// <summary>
		/// Returns true if the given value is a power of two
		/// </summary>
		/// <param name="value">The value to check</param>
		/// <returns>True if the value is a power of two</returns>
		public static bool isPowerOfTwo(int value)
		{
			// This also returns true for 0 and for int.MinValue, which has only the sign bit set.
			return (value & (value - 1)) == 0;
		}

		/// <summary>
		/// Determines the most optimum non-zoomed game-scene area that can fit in a certain area.
		/// The given area may have a certain amount of padding around it for a HUD. Both the
		/// game camera's center and the frustrum's center are given.
		/// 
		/// The most optimum game area calculated that fits into the area is that area that will
		/// contain and maximise the frustrum and center point of the game-camera.
		/// </summary>
		/// <param name="outGameCenter">the center of the game-camera at the output</param>
		/// <param name="gameRadius">input: x = radius half-width; y = radius half-height</param>
		/// <param name="availGameCenter">input: the total center of the area to fit the game frustrum in</param>
		/// <param name="availGameRadius">input: radius-half-width x radius-half-height</param>
		/// <param name="availHudCenter">input: the total center of the area to fit the HUD in</param>
		/// <param name="availHudRadius">input: radius-half-width x radius-half-height</param>
		/// <returns>the scale factor for 'gameRadius' that fits into the given bounds</returns>
		public static double fitIntoBounds(MathVec2 outGameCenter, MathVec2 gameRadius,
			MathVec2 availGameCenter, MathVec2 availGameRadius,
			MathVec2 availHudCenter, MathVec2 availHudRadius,
			double hudSizeL, double hudSizeR, double hudSizeB, double hudSizeT)
		{
			//final stuff for calculation
			outGameCenter.x = availGameCenter.x;
			outGameCenter.y = availGameCenter.y;
			//game frustrum size
			double gameWidth = gameRadius.x * 2.0f;
			double gameHeight = gameRadius.y * 2.0f;
			//max boundaries
			double availGame_X0 = availGameCenter.x - availGameRadius.x;
			double availGame_X1 = availGameCenter.x + availGameRadius.x;
			double availGame_Y0 = availGameCenter.y - availGameRadius.y;
			double availGame_Y1 = availGameCenter.y + availGameRadius.y;
			//hud boundaries
			double availHud_X0 = availHudCenter.x - availHudRadius.x;
			double availHud_X1 = availHudCenter.x + availHudRadius.x;
			double availHud_Y0 = availHudCenter.y - availHudRadius.y;
			double availHud_Y1 = availHudCenter.y + availHudRadius.y;

			//scale that must be used to fit within given boundaries
			double scaleFound = availGameRadius.x / gameRadius.x;
			double scaleTest = availGameRadius.y / gameRadius.y;
			if (scaleTest < scaleFound)
			{
				scaleFound = scaleTest;
			}

			//test HUD size
			scaleTest = availHudRadius.x * 2.0 / (gameWidth + hudSizeL + hudSizeR);
			if (scaleTest < scaleFound)
			{
				scaleFound = scaleTest;
			}
			// The left HUD margin plus the game view must fit between the HUD's left edge and the
			// game area's right edge. The next test does the same for the right margin.
			scaleTest = (availGame_X1 - availHud_X0) / (gameWidth + hudSizeL);
			if (scaleTest < scaleFound)
			{
				scaleFound = scaleTest;
			}
			scaleTest = (availHud_X1 - availGame_X0) / (gameWidth + hudSizeR);
			if (scaleTest < scaleFound)
			{
				scaleFound = scaleTest;
			}

			//same for height
			scaleTest = availHudRadius.y * 2.0 / (gameHeight + hudSizeB + hudSizeT);
			if (scaleTest < scaleFound)
			{
				scaleFound = scaleTest;
			}
			scaleTest = (availGame_Y1 - availHud_Y0) / (gameHeight + hudSizeB);
			if (scaleTest < scaleFound)
			{
				scaleFound = scaleTest;
			}
			scaleTest = (availHud_Y1 - availGame_Y0) / (gameHeight + hudSizeT);
			if (scaleTest < scaleFound)
			{
				scaleFound = scaleTest;
			}

			//test X again (Y test may have new 'scaleFound'
			double tempMove = outGameCenter.x - (gameRadius.x + hudSizeL) * scaleFound;
			if (tempMove < availHud_X0)
			{
				outGameCenter.x -= tempMove - availHud_X0;
			}
			tempMove = outGameCenter.x + (gameRadius.x + hudSizeR) * scaleFound;
			if (tempMove > availHud_X1)
			{
				outGameCenter.x -= tempMove - availHud_X1;
			}

			//test Y again (for good measure)
			tempMove = outGameCenter.y - (gameRadius.y + hudSizeB) * scaleFound;
			if (tempMove < availHud_Y0)
			{
				outGameCenter.y -= tempMove - availHud_Y0;
			}
			tempMove = outGameCenter.y + (gameRadius.y + hudSizeT) * scaleFound;
			if (tempMove > availHud_Y1)
			{
				outGameCenter.y -= tempMove - availHud_Y1;
			}
			return scaleFound;
		}

		/// <summary>
		/// This is sin 45°, about 0.7071, which also equals cos 45°.
		/// </summary>
		public static double kSinCos45 = Math.Sin(kPI / 4.0);

	}
}
