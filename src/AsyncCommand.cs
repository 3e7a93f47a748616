using System;
using BC_Json;

/// <summary>
/// A request run by ChallengeClient: Send only queues it; the client calls Initialize, then Execute
/// once a frame until it returns false, then dispatches OnComplete or OnFailure, then Done.
/// </summary>
public class AsyncCommand
{
	protected object _result;
	protected ChallengeClient _client;
	/// <summary>Seconds before a request is aborted.</summary>
	protected float _timeout = 30f;
	protected DateTime _serverTime = DateTime.MinValue;

	/// <summary>Background commands start at once, beside the foreground queue and without the spinner.</summary>
	public bool background;
	/// <summary>A failed silent command goes to OnFailure instead of raising a server error.</summary>
	public bool silent;

	public event Action<AsyncCommand> OnComplete;
	public event Action<AsyncCommand> OnFailure;

	public int Status { get; protected set; }
	public int ErrNo { get; protected set; }
	public bool IsCompleted { get; private set; }

	/// <summary>
	/// Status 0, or a 304/204 answer that carried no new data.
	/// </summary>
	public bool IsSuccess
	{
		get { return Status == 0 || Status == 304 || Status == 204; }
	}

	/// <summary>DateTime.MinValue when the answer carried no server time.</summary>
	public DateTime ServerTime
	{
		get { return _serverTime; }
	}

	public object Result
	{
		get { return _result; }
	}

	public JsonObject GetJsonObject()
	{
		return _result as JsonObject;
	}

	public JsonList GetJsonList()
	{
		return _result as JsonList;
	}

	public T GetResult<T>()
	{
		return _result is T ? (T)_result : default(T);
	}

	public void Send()
	{
		ChallengeClient.PostCommand(this);
	}

	public virtual void Initialize(ChallengeClient client)
	{
		_client = client;
		Status = 0;
		ErrNo = 0;
		_serverTime = DateTime.MinValue;
		IsCompleted = false;
	}

	/// <summary>
	/// True while the command is still running.
	/// </summary>
	public virtual bool Execute()
	{
		return false;
	}

	public virtual void Done()
	{
		IsCompleted = true;
	}

	public virtual void Reset()
	{
		IsCompleted = false;
	}

	public virtual void dispatchSuccessEvent()
	{
		if (OnComplete != null)
		{
			OnComplete(this);
		}
	}

	public virtual void dispatchErrorEvent()
	{
		if (OnFailure != null)
		{
			OnFailure(this);
		}
	}
}
