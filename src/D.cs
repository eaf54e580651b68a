using UnityEngine;

/// <summary>
/// The debug log.
/// </summary>
public class D {

	public static void Log(object __message) {
		Debug.Log(__message);
	}

}
