using DALTETEC.UI.spill;

/// <summary>
/// The maker's localised text: a SpilBitmapFontText, so its {key} tokens are replaced too.
/// </summary>
public class DaltavikBitmapFontText : SpilBitmapFontText {
}
