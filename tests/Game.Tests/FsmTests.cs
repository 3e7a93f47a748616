/*
 * Tests that FSMSystem applies Start, events, SetState, Push and Pop only on the following Update,
 * and that Singleton creates its instance once. LoggedState appends every callback to a shared
 * list, so each test can assert the exact order of enter, exit, update, push and pop. Machine
 * registers states A, B and C on a fresh machine, and each test adds its own transitions.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
	public class FsmTests
	{
		/// <summary>
		/// Logs each callback as "name.callback", for example "A.enter".
		/// </summary>
		class LoggedState : FSMState
		{
			readonly string _name;
			readonly List<string> _log;

			public LoggedState(string name, List<string> log) { _name = name; _log = log; }

			public override void OnEnter() { _log.Add(_name + ".enter"); }
			public override void OnExit() { _log.Add(_name + ".exit"); }
			public override void OnUpdate() { _log.Add(_name + ".update"); }
			public override void OnPush() { _log.Add(_name + ".push"); }
			public override void OnPop() { _log.Add(_name + ".pop"); }
		}

		class TestService
		{
		}

		static FSMSystem Machine(List<string> log)
		{
			FSMSystem fsm = new FSMSystem();
			foreach (string name in new[] { "A", "B", "C" })
				fsm.AddState(name, new LoggedState(name, log));
			return fsm;
		}

		[Fact]
		public void Fsm_AppliesStartAndEventsOnTheNextUpdate()
		{
			List<string> log = new List<string>();
			FSMSystem fsm = Machine(log);
			// The "go" transition has a null guard and fires. The guard on "back" returns false,
			// so that transition is ignored.
			fsm.AddTransition("A", "go", null, "B");
			fsm.AddTransition("B", "back", () => false, "A");

			fsm.Start("A");
			// Start only queues A, so no state is current until the next Update.
			Assert.Null(fsm.CurrentStateID);
			fsm.Update();
			Assert.Equal("A", fsm.CurrentStateID);

			fsm.OnEvent("go");
			Assert.Equal("A", fsm.CurrentStateID);
			fsm.Update();
			fsm.OnEvent("back");
			// An unknown event and an unknown state id are ignored: B stays current and logs only
			// updates, with no exit.
			fsm.OnEvent("unknown");
			fsm.SetState("nowhere");
			fsm.Update();

			Assert.Equal("B", fsm.CurrentStateID);
			Assert.Equal(new[] { "A.enter", "A.update", "A.exit", "B.enter", "B.update", "B.update" }, log);
		}

		[Fact]
		public void Fsm_DropsATransitionQueuedForAStateAlreadyLeft()
		{
			List<string> log = new List<string>();
			FSMSystem fsm = Machine(log);
			fsm.AddTransition("A", "go", null, "B");
			fsm.Start("A");
			fsm.Update();

			// SetState("C") and the "go" event, which is registered from A, are queued in the same
			// frame. The machine ends in C, with the transition from A dropped.
			fsm.SetState("C");
			fsm.OnEvent("go");
			fsm.Update();

			Assert.Equal("C", fsm.CurrentStateID);
		}

		[Fact]
		public void Fsm_PushAndPopResumeThePreviousState()
		{
			List<string> log = new List<string>();
			FSMSystem fsm = Machine(log);
			fsm.Start("A");
			fsm.Update();
			log.Clear();

			// Push calls A.push rather than A.exit, and B enters on the next Update. Pop calls
			// B.exit and then A.pop. A second Pop, with only A on the stack, changes nothing.
			fsm.Push("B");
			fsm.Update();
			fsm.Pop();
			fsm.Update();
			fsm.Pop();
			fsm.Update();

			Assert.Equal("A", fsm.CurrentStateID);
			Assert.Equal(new[] { "A.push", "B.enter", "B.update", "B.exit", "A.pop", "A.update", "A.update" }, log);

			// Two pops asked for in one frame leave the pushed state once.
			fsm.Push("B");
			fsm.Update();
			log.Clear();
			fsm.Pop();
			fsm.Pop();
			fsm.Update();
			Assert.Equal("A", fsm.CurrentStateID);
			Assert.Equal(new[] { "B.exit", "A.pop", "A.update" }, log);
		}

		[Fact]
		public void Singleton_IsNullUntilCreated_AndCreatedOnlyOnce()
		{
			// TestService is used only in this test, so the static instance is still unset here. A
			// second CreateInstance throws ArgumentException and keeps the first instance.
			Assert.Null(Singleton<TestService>.Instance);

			Singleton<TestService>.CreateInstance();
			TestService first = Singleton<TestService>.Instance;

			Assert.NotNull(first);
			Assert.Throws<ArgumentException>(() => Singleton<TestService>.CreateInstance());
			Assert.Same(first, Singleton<TestService>.Instance);
		}
	}
}
