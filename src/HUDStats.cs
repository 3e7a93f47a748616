/// <summary>
/// The arena's stats panel of one fighter.
/// </summary>
public class HUDStats : StatsPanel
{
}
