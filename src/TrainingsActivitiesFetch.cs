/// <summary>
/// Issues a GET to /trainings/status with no arguments of its own.
/// </summary>
public class TrainingsActivitiesFetch : ChallengeCommand
{
  public TrainingsActivitiesFetch() : base(HttpVerb.Get, "/trainings/status")
  {
  }
}
