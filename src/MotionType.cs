/*
 * Serializable set of two motion modes, walk cycle or grounded.
 */
using System;

[System.Serializable]
public enum MotionType
{
    WalkCycle,
    Grounded
}
