namespace DALTETEC.UI.spill
{
	/// <summary>
	/// A button in the portal's style; it registers itself with UIManager as AddButton would.
	/// </summary>
	public class SpilButton : Button
	{
		public SpilButton(UIElement normal, UIElement over, UIElement pressed, UIElement disabled)
			: base(normal, over, pressed, disabled) {
			UIManager.Instance.RegisterButton(this);
		}
	}
}
