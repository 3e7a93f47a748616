/*
 * Holds match rules such as round length and count, KO timeout and recovery constants, minimum
 * damage, super start values and end-of-round timers, with defaults from the field initializers.
 * FromCSV overwrites them from a sheet that gives one value per row, each taken from column 1.
 */
using UnityEngine;
using BoxingRules;

/// <summary>
/// Lets instances be created as assets from the Unity editor's create menu.
/// </summary>
[CreateAssetMenu()]
public class SimulationParams : ScriptableObject
{
    public float ROUND_TIME = 30;
    public int NUM_ROUNDS = 3;
    public int NUM_ROUNDS_TO_WIN = 2;
    public int KO_TIMEOUT = 10;
    public float MAX_KO_RECOVERY = 9.5f;
    public float MIN_KO_RECOVERY = 3.5f;
    public float KO_RECOVERY_MAX_EXTRA_TIME = 1;
    public float KOREC_K1 = 1;
    public float KOREC_K2 = 5;

    public int TUTORIAL_ATT_BEFORE_CRIT = 5;
    public int MIN_DAMAGE = 1;
    public int SUPER_ATTACK_START;
    public int SUPER_DEFENSE_START;
    public bool RESET_INSTANT_ROUND_START;
    
    // TIMERS
    public float END_ROUND_TIMER = 2;
    public float CELEBRATION_TIMER = 4;
    public float KO_ANNOUNCE_TIME = 1;
    public bool RESET_INSTANT_AFTER_KO = true;
    public bool USE_COUNTER_ATTACK = true;

    public void FromCSV(string data)
    {
        // The extra advance before ROUND_TIME skips one row. After that, each field is read from
        // the next row, so the sheet's row order must match this sequence.
        var imp = new SimpleImporter(data);
        imp.MoveNext();
        imp.MoveNext();
        ROUND_TIME = imp.GetFloat(1);
        imp.MoveNext();
        NUM_ROUNDS = imp.GetInt(1);
        imp.MoveNext();
        NUM_ROUNDS_TO_WIN = imp.GetInt(1);
        imp.MoveNext();
        KO_TIMEOUT = imp.GetInt(1);
        imp.MoveNext();
        MAX_KO_RECOVERY = imp.GetFloat(1);
        imp.MoveNext();
        MIN_KO_RECOVERY = imp.GetFloat(1);
        imp.MoveNext();
        KO_RECOVERY_MAX_EXTRA_TIME = imp.GetFloat(1);
        imp.MoveNext();
        KOREC_K1 = imp.GetFloat(1);
        imp.MoveNext();
        KOREC_K2 = imp.GetFloat(1);
        imp.MoveNext();
        TUTORIAL_ATT_BEFORE_CRIT = imp.GetInt(1);
        imp.MoveNext();
        MIN_DAMAGE = imp.GetInt(1);
        imp.MoveNext();
        SUPER_ATTACK_START = imp.GetInt(1);
        imp.MoveNext();
        SUPER_DEFENSE_START = imp.GetInt(1);
        imp.MoveNext();
        RESET_INSTANT_ROUND_START = imp.GetBool(1);
        imp.MoveNext();
        RESET_INSTANT_AFTER_KO = imp.GetBool(1);
        // Only this last row is optional. When no row remains, USE_COUNTER_ATTACK keeps its
        // default of true.
        if (imp.MoveNext())
		{
            USE_COUNTER_ATTACK = imp.GetBool(1);
		}
    }
}
