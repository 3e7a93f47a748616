/*
 * A state machine with string keys. Start, SetState, Push, Pop and OnEvent only queue commands,
 * and the commands are applied in order inside Update while the machine is active. Transitions
 * come from a TransitionTable keyed by the current state and an event. Push and Pop keep a stack
 * of earlier state IDs, so a pushed state can be left to resume the one below it. The context
 * object passed in is shared with states through Context<T>.
 */
using System.Collections.Generic;

public class FSMSystem
{
	private string currentStateID;
	private FSMState currentState;
	private TransitionTable transitionTable;
	private Dictionary<string, FSMState> states;

	/// <summary>
	/// Pending state changes, drained in full on each active Update.
	/// </summary>
	private CircularQueue<FSMCommand> commands;
	/// <summary>
	/// IDs of the states suspended by Push. It can hold null when Push ran while no state was set.
	/// </summary>
	private Stack<string> stateStack;
	private object _context;
	private bool _active;

	public FSMSystem(object context = null)
	{
		states = new Dictionary<string, FSMState>();
		transitionTable = new TransitionTable();
		commands = new CircularQueue<FSMCommand>(32);
		stateStack = new Stack<string>(8);
		currentState = null;
		currentStateID = null;
		_context = context;
		_active = false;
	}

	public bool isActive
	{
		get { return _active; }
	}

	public string CurrentStateID
	{
		get { return currentStateID; }
	}

	public FSMState CurrentState
	{
		get { return currentState; }
	}

	public T Context<T>() where T : class
	{
		return _context as T;
	}

	/// <summary>
	/// Adding a name that already exists replaces its state. The back-reference lets the state
	/// reach the machine and its context.
	/// </summary>
	public void AddState(string stateName, FSMState state)
	{
		states[stateName] = state;
		state.FSM = this;
	}

	public void AddTransition(string state, string eventId, TransitionTable.GuardDelegate guard, string dest)
	{
		TransitionTable.Transition transition = new TransitionTable.Transition();
		transition.destId = dest;
		transition.eventId = eventId;
		transition.guard = guard;

		transitionTable.AddTransition(state, transition);
	}

	/// <summary>
	/// The initial state is only entered on the first Update after this call, because SetState
	/// queues it.
	/// </summary>
	public void Start(string state)
	{
		if (state != null)
		{
			SetState(state);
		}
		_active = true;
	}

	public void Pause()
	{
		_active = false;
	}

	public void Resume()
	{
		_active = true;
	}

	/// <summary>
	/// Unknown state names are ignored without notice.
	/// </summary>
	public void SetState(string state)
	{
		if (states.ContainsKey(state))
		{
			FSMCommand command = new FSMCommand();
			command.state = currentStateID;
			command.dest = state;
			command.command = _DoChangeState;
			commands.Enqueue(command);
		}
	}

	public void Push(string state)
	{
		if (states.ContainsKey(state))
		{
			FSMCommand command = new FSMCommand();
			command.state = currentStateID;
			command.dest = state;
			command.command = _DoPushState;
			commands.Enqueue(command);
		}
	}

	/// <summary>
	/// The stack is checked now and again when the command runs, because several queued Pops can
	/// empty it first.
	/// </summary>
	public void Pop()
	{
		if (stateStack.Count > 0)
		{
			FSMCommand command = new FSMCommand();
			command.state = currentStateID;
			command.dest = null;
			command.command = _DoPopState;
			commands.Enqueue(command);	
		}
	}

	/// <summary>
	/// The command records the state the event was raised in. For example, in state A, calling
	/// SetState("B") and then OnEvent("x") queues two commands that both record A. After the first
	/// one switches to B, _DoTransition drops the second.
	/// </summary>
	public void OnEvent(string trans)
	{
		if (currentStateID == null) { return; }

		string outState = transitionTable.GetOutputState(currentStateID, trans);
		if (outState == null) { return; }

		if (states.ContainsKey(outState))
		{
			FSMCommand command = new FSMCommand();
			command.state = currentStateID; 
			command.dest = outState;
			command.command = _DoTransition;
			commands.Enqueue(command);
		}
	}

	/// <summary>
	/// A paused machine keeps its queue. Commands that callbacks enqueue while the queue drains run
	/// in the same loop, before OnUpdate.
	/// </summary>
	public void Update()
	{
		if (_active)
		{
			// treat queued messages
			FSMCommand fsmMsg;
			while (commands.TryDequeue(out fsmMsg))
			{
				fsmMsg.command(fsmMsg);
			}

			if (currentState != null)
			{
				currentState.OnUpdate();
			}
		}
	}

	private delegate void Command(FSMCommand command);
	private class FSMCommand
	{
		public Command command;
		public string state;
		public string dest;
	}

	private void _DoTransition(FSMCommand command)
	{
		if (currentStateID == command.state)
		{
			_DoChangeState(command);
		}
	}

	/// <summary>
	/// The suspended state gets OnPush instead of OnExit, and its ID is kept on the stack for Pop.
	/// </summary>
	private void _DoPushState(FSMCommand command)
	{
		if (CurrentStateID != null)
		{
			currentState.OnPush();
		}

		stateStack.Push(currentStateID);
		currentStateID = command.dest; 
		currentState = states[command.dest];
		currentState.OnEnter();
	}

	/// <summary>
	/// The resumed state gets OnPop instead of OnEnter. If the stored ID is null, the machine is
	/// left with no current state.
	/// </summary>
	private void _DoPopState(FSMCommand command)
	{
		if (stateStack.Count == 0) { return; }
		currentState.OnExit();
		currentStateID = stateStack.Pop(); 
		if (currentStateID != null)
		{
			currentState = states[currentStateID];
			currentState.OnPop();
		}
		else
		{
			currentState = null;	
		}
	}

	/// <summary>
	/// The stack is left as it is, so states pushed earlier can still be popped back to after a
	/// plain change.
	/// </summary>
	private void _DoChangeState(FSMCommand command)
	{
		if (currentState != null)
		{
			currentState.OnExit();
		}
		currentStateID = command.dest; 
		currentState = states[command.dest];
		currentState.OnEnter();
	}
}
