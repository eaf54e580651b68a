// A plain stand-in for the sfxr sound synthesizer library: it keeps the settings and says on the console that a sound played, in place of audio.
using System;
using System.Globalization;

public class SfxrSynth {

	public SfxrParams parameters = new SfxrParams();

	public void PlayMutated(float __mutation, int __mutationCount) {
		Console.WriteLine("sound played: " + string.Join(",", Array.ConvertAll(parameters.values, v => v.ToString(CultureInfo.InvariantCulture))));
	}
}

public class SfxrParams {

	public float[] values = new float[0];

	// Comma-separated settings; an empty field is 0.
	public void SetSettingsString(string __settings) {
		values = Array.ConvertAll(__settings.Split(','), f => f == "" ? 0 : float.Parse(f, CultureInfo.InvariantCulture));
	}
}
