/*
 * Declares a SegmentedRope subclass that adds no members of its own.
 */
using UnityEngine;

public class SegmentedRopeTowing : SegmentedRope
{
}
