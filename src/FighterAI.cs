/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;
using BoxingRules;

public class FighterAI : MonoBehaviour
{
}
