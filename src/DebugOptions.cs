/*
 * Serializable class with no fields, so it carries no options.
 */
using System;

[Serializable]
public class DebugOptions
{
}
