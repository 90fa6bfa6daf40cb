using System.Collections.Generic;

namespace DALTETEC.UI
{
	/// <summary>
	/// A stack of named popups. Every popup in the stack shows; FrontPopup is the last pushed.
	/// Popups are not modal: the buttons under them still work.
	/// </summary>
	public class PopupsHolder
	{
		string name;
		Dictionary<string, Popup> popups = new Dictionary<string, Popup>();
		List<Popup> stack = new List<Popup>();

		internal PopupsHolder(string name) {
			this.name = name;
		}

		public string Name {
			get { return name; }
		}

		/// <summary>Makes an empty popup, hidden until pushed.</summary>
		public Popup CreatePopup(string name) {
			Popup popup = new Popup(name);
			popups[name] = popup;
			return popup;
		}

		public void Push(string name) {
			Push(name, null);
		}

		/// <summary>
		/// Shows the popup on top of the stack (moving it there if it is already in) and applies
		/// the items. A name no popup was created for is ignored.
		/// </summary>
		public void Push(string name, Dictionary<string, Popup.ItemDesc> items) {
			Popup popup;
			if (!popups.TryGetValue(name, out popup)) {
				return;
			}
			stack.Remove(popup);
			stack.Add(popup);
			popup.Show(items);
		}

		/// <summary>Hides the front popup and takes it off the stack.</summary>
		public void Pop() {
			if (stack.Count == 0) {
				return;
			}
			Popup popup = stack[stack.Count - 1];
			stack.RemoveAt(stack.Count - 1);
			popup.Hide();
		}

		/// <summary>Hides the named popup and takes it off the stack, wherever it is.</summary>
		public void Remove(string name) {
			for (int i = stack.Count - 1; i >= 0; i--) {
				if (stack[i].Name == name) {
					Popup popup = stack[i];
					stack.RemoveAt(i);
					popup.Hide();
				}
			}
		}

		public bool IsInStack(string name) {
			foreach (Popup popup in stack) {
				if (popup.Name == name) {
					return true;
				}
			}
			return false;
		}

		/// <summary>The popup on top of the stack, or null when it is empty.</summary>
		public Popup FrontPopup {
			get { return stack.Count > 0 ? stack[stack.Count - 1] : null; }
		}
	}
}
