using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs its commands one after another as a single job and stops at the first failure, taking
/// its Status and ErrNo. The commands' own events fire only when the whole batch is over, in the
/// order they were added, before this command's OnComplete.
/// </summary>
public class AsyncCompositeCommand : AsyncCommand
{
	private List<AsyncCommand> _commands = new List<AsyncCommand>();
	private int _current;

	public void AddCommand(AsyncCommand command)
	{
		_commands.Add(command);
	}

	public override void Initialize(ChallengeClient client)
	{
		base.Initialize(client);
		_current = 0;
		if (_commands.Count > 0)
		{
			_commands[0].Initialize(client);
		}
	}

	public override bool Execute()
	{
		if (_current >= _commands.Count)
		{
			return false;
		}
		AsyncCommand command = _commands[_current];
		if (command.Execute())
		{
			return true;
		}
		if (command.ServerTime > _serverTime)
		{
			_serverTime = command.ServerTime;
		}
		if (!command.IsSuccess)
		{
			Status = command.Status;
			ErrNo = command.ErrNo;
			return false;
		}
		_current++;
		if (_current < _commands.Count)
		{
			_commands[_current].Initialize(_client);
			return true;
		}
		return false;
	}

	public override void dispatchSuccessEvent()
	{
		foreach (AsyncCommand command in _commands)
		{
			Dispatch(command, true);
		}
		base.dispatchSuccessEvent();
	}

	public override void dispatchErrorEvent()
	{
		if (_current < _commands.Count)
		{
			Dispatch(_commands[_current], false);
		}
		base.dispatchErrorEvent();
	}

	public override void Done()
	{
		for (int i = 0; i <= _current && i < _commands.Count; i++)
		{
			_commands[i].Done();
		}
		base.Done();
	}

	public override void Reset()
	{
		base.Reset();
		foreach (AsyncCommand command in _commands)
		{
			command.Reset();
		}
	}

	/// <summary>
	/// A throwing handler is logged so that the rest of the batch still gets its events.
	/// </summary>
	private static void Dispatch(AsyncCommand command, bool success)
	{
		try
		{
			if (success)
			{
				command.dispatchSuccessEvent();
			}
			else
			{
				command.dispatchErrorEvent();
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}
}
