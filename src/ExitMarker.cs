/*
 * Animates the exit marker in place. Three named children spin about their local z at different
 * rates and pulse in scale by up to 10% at different frequencies.
 */
using UnityEngine;

public class ExitMarker : Actor {

	private float rotateDegreesPerSecond = 20;


	private void Update () {
		base.Update();
		
		float s1 = 1f + Mathf.Sin(Time.time * 1.8f) * 0.1f;
		float s2 = 1f + Mathf.Sin(Time.time * 1.1f) * 0.1f;
		float s3 = 1f + Mathf.Sin(Time.time * 1.4f) * 0.1f;
		
		Transform child;
		
		child = transform.Find("Base");		
		child.Rotate(new Vector3(0, 0, Time.deltaTime * rotateDegreesPerSecond * 0.4f));
		child.localScale = new Vector3(s1, s1, s1);
		
		child = transform.Find("Star1");
		child.Rotate(new Vector3(0, 0, Time.deltaTime * rotateDegreesPerSecond));
		child.localScale = new Vector3(s2, s2, s2);
		
		child = transform.Find("Star2");
		child.Rotate(new Vector3(0, 0, Time.deltaTime * rotateDegreesPerSecond * -0.9f));
		child.localScale = new Vector3(s3, s3, s3);
		
		// Replaces the facing that base.Update() applied, so the marker itself never turns.
		transform.rotation = Quaternion.identity;
	}
}
