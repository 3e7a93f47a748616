/// <summary>
/// A training request; carries its task (null when built from raw ids) through the async call.
/// </summary>
public class ActivityCommand : ChallengeCommand
{
	public TrainingTask task;

	public ActivityCommand(TrainingTask task, HttpVerb method)
		: base(method)
	{
		this.task = task;
	}
}
