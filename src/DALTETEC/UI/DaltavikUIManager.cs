using UnityEngine;
using DALTETEC.UI;

/// <summary>
/// The portal's branding: draws its language logo at (logoPosX, logoPosY) pixels while
/// showLangLogo is set, and opens the portal's links. Sits on the persistent object; the host
/// sets the two URLs.
/// </summary>
public class DaltavikUIManager : MonoBehaviour {
	static DaltavikUIManager instance;

	public static DaltavikUIManager Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType(typeof(DaltavikUIManager)) as DaltavikUIManager;
			}
			return instance;
		}
	}

	/// <summary>The sprite drawn as the language logo.</summary>
	const string LogoAtlas = "Offgame_atlas";
	const string LogoSprite = "portal_logo";

	public bool showLangLogo;
	/// <summary>Set on the main page; the portal's language selector is not drawn by this stand-in.</summary>
	public bool showLangSelector;
	public float logoPosX;
	public float logoPosY;
	public string moreGamesUrl;
	public string addToYourSiteUrl;

	Overlay logo;

	public void onMoreGamesRelease() {
		OpenLink(moreGamesUrl);
	}

	public void onAddToYourSiteRelease() {
		OpenLink(addToYourSiteUrl);
	}

	static void OpenLink(string url) {
		if (!string.IsNullOrEmpty(url)) {
			Application.OpenURL(url);
		}
	}

	/// <summary>Follows the flags after the frame's page code, before the UI draws.</summary>
	void LateUpdate() {
		if (logo == null) {
			if (!showLangLogo) {
				return;
			}
			logo = UIHelper.Instance.CreateOverlay(LogoAtlas, LogoSprite, 0f, 0f);
		}
		Rect r = logo.ScreenRect;
		if (r.x != logoPosX || r.y != logoPosY) {
			logo.ScreenRect = new Rect(logoPosX, logoPosY, r.width, r.height);
		}
		logo.Visibility = showLangLogo;
	}

	void OnDestroy() {
		if (logo != null) {
			logo.Destroy();
			logo = null;
		}
	}
}
