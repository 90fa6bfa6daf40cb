using UnityEngine;

/// <summary>
/// Holder for one tween: the game puts it on a fresh "tweenGO" object, keeps its callbacks here
/// and hands them to iTween.ValueTo for that object.
/// </summary>
public class iTweenAnimator : MonoBehaviour {
	public System.Action<object> onStart;
	public System.Action<object> onUpdate;
	public System.Action<object> onComplete;
}
