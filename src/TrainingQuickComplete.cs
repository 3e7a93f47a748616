/// <summary>
/// Posts to /trainings/{sub-activity id}/{character id}/quick for the given task.
/// </summary>
public class TrainingQuickComplete : ActivityCommand
{
  public TrainingQuickComplete(TrainingTask task) : base(task, HttpVerb.Post)
  {
    Path = string.Format("/trainings/{0}/{1}/quick", task.subActivity.id, task.character.id);
  }
}
