using System.Collections.Generic;

namespace DALTETEC.UI
{
	/// <summary>
	/// A state machine of UI pages, driven by UIManager. Setting State records the new state at
	/// once; the old state's exit and the new state's enter run at the start of the next Update,
	/// then its exec runs every Update and its guiExec in every OnGUI pass. A state that was never
	/// added has no handlers.
	/// </summary>
	public class UIController
	{
		/// <summary>A page handler; time is the UI clock's total time.</summary>
		public delegate void StateHandler(UIController self, float time);

		class Handlers {
			public StateHandler enter, exec, guiExec, exit;
		}

		Dictionary<int, Handlers> states = new Dictionary<int, Handlers>();
		int state;
		bool requested;
		int activeState;
		bool entered;

		public UIController() {
		}

		public void AddState(int id, StateHandler enter, StateHandler exec, StateHandler exit) {
			AddState(id, enter, exec, null, exit);
		}

		public void AddState(int id, StateHandler enter, StateHandler exec, StateHandler guiExec, StateHandler exit) {
			Handlers handlers = new Handlers();
			handlers.enter = enter;
			handlers.exec = exec;
			handlers.guiExec = guiExec;
			handlers.exit = exit;
			states[id] = handlers;
		}

		/// <summary>The current state: the last one set, even before its enter has run.</summary>
		public int State {
			get { return state; }
			set {
				state = value;
				requested = true;
			}
		}

		/// <summary>Changes page if one was asked for (exit, then enter), then runs the page's exec.</summary>
		public void Update(float time) {
			// A handler may set State again; that change waits for the next Update.
			if (requested) {
				requested = false;
				if (!entered || state != activeState) {
					if (entered) {
						Call(activeState, Stage.Exit, time);
					}
					activeState = state;
					entered = true;
					Call(activeState, Stage.Enter, time);
				}
			}
			if (entered) {
				Call(activeState, Stage.Exec, time);
			}
		}

		/// <summary>Runs the entered page's guiExec; called from UIManager.OnGUI.</summary>
		public void GUIUpdate(float time) {
			if (entered) {
				Call(activeState, Stage.GuiExec, time);
			}
		}

		enum Stage { Enter, Exec, GuiExec, Exit }

		void Call(int id, Stage stage, float time) {
			Handlers handlers;
			if (!states.TryGetValue(id, out handlers)) {
				return;
			}
			StateHandler handler = null;
			switch (stage) {
			case Stage.Enter: handler = handlers.enter; break;
			case Stage.Exec: handler = handlers.exec; break;
			case Stage.GuiExec: handler = handlers.guiExec; break;
			case Stage.Exit: handler = handlers.exit; break;
			}
			if (handler != null) {
				handler(this, time);
			}
		}
	}
}
