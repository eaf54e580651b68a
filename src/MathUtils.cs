using System;

public class MathUtils {

	/// <summary>
	/// Maps a value linearly from min..max onto newMin..newMax; with clamp the result stays in the
	/// new range.
	/// </summary>
	public static float map(float __value, float __min, float __max, float __newMin, float __newMax, bool __clamp = false) {
		float result = __newMin + (__value - __min) / (__max - __min) * (__newMax - __newMin);

		if (__clamp) {
			result = Math.Clamp(result, Math.Min(__newMin, __newMax), Math.Max(__newMin, __newMax));
		}

		return result;
	}

}
