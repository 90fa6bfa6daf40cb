/*
 * Draws a full-screen black overlay and fades its alpha to 1 (out) or 0 (in) over real time. The
 * Start methods record the start alpha and the target, and Update blends between them until
 * endTime passes, then sets endTime back to -1 so it stays idle.
 */
using UnityEngine;
using DALTETEC.Math;
using DALTETEC.UI;

public class Fader : MonoBehaviour {
	protected OverlaysBatch fadeBatch;
	protected Overlay fade;
	protected float startTime;
	protected float startValue;
	protected float endValue;
	protected float endTime = -1f;
	
	void Start() {
		fadeBatch = UIManager.Instance.RegisterBatch("fade", 1, new Texture2D(2,2,TextureFormat.RGB24,false));
		fade = new Overlay( fadeBatch, DALTETECMatrix4x4.identity, new Rect(0,0,Screen.width,Screen.height), new Rect(0,0,2,2), Color.black );
	}
	
	void Update() {
		// Real time keeps fades unaffected by Time.timeScale.
		if (endTime > 0f) {
			if(endTime > startTime) {
				float now = Time.realtimeSinceStartup;
				float factor = Mathf.Clamp01((now - startTime)/(endTime - startTime));
				float invFactor = 1f - factor;
				fade.Color = new Color(0f,0f,0f,startValue*invFactor + endValue*factor);
				if (now > endTime) {
					fade.Color = new Color(0f,0f,0f,endValue);
					endTime = -1f;
				}
			}else {
				fade.Color = new Color(0f,0f,0f,endValue);
				endTime = -1f;
			}
		}
	}
	
	void StartFadeOut(float duration) {
		if(fade == null)
			return;
		startTime = Time.realtimeSinceStartup;
		startValue = fade.Color.a;
		endValue = 1f;
		// The duration is scaled by the distance left to go. Fading out from alpha 0.4 over a
		// duration of 2 takes 1.2 seconds.
		endTime = startTime + duration * (endValue - startValue);
	}

	void StartFadeIn(float duration) {
		if(fade == null)
			return;
		startTime = Time.realtimeSinceStartup;
		startValue = fade.Color.a;
		endValue = 0f;
		endTime = startTime + duration * (startValue - endValue);
	}
}
