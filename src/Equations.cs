/// <summary>
/// Easing curves on t from 0 to 1.
/// </summary>
public class Equations {

	public static float quadIn(float __t) {
		return __t * __t;
	}

	public static float quadInOut(float __t) {
		if (__t < 0.5f) {
			return 2 * __t * __t;
		}
		return 1 - 2 * (1 - __t) * (1 - __t);
	}

	/// <summary>
	/// Pulls back below 0 before rising; a bigger overshoot pulls back further.
	/// </summary>
	public static float backIn(float __t, float __overshoot) {
		return __t * __t * ((__overshoot + 1) * __t - __overshoot);
	}

	/// <summary>
	/// Passes 1 before settling; a bigger overshoot passes it further.
	/// </summary>
	public static float backOut(float __t, float __overshoot) {
		__t = __t - 1;
		return __t * __t * ((__overshoot + 1) * __t + __overshoot) + 1;
	}

}
