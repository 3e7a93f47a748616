/// <summary>
/// Posts to /trainings/{sub-activity id}/{character id}/consume, with the ids taken from a training
/// task or, with no task, passed directly.
/// </summary>
public class TrainingConsume : ActivityCommand
{
  public TrainingConsume(TrainingTask task) : base(task, HttpVerb.Post)
  {
    Path = string.Format("/trainings/{0}/{1}/consume", task.subActivity.id, task.character.id);
  }

  public TrainingConsume(string characterId, string sub) : base(null, HttpVerb.Post)
  {
    Path = string.Format("/trainings/{0}/{1}/consume", sub, characterId);
  }

}
