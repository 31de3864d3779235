/*
 * Internal interface offering two parameterless boolean queries to the types that implement it.
 */
using UnityEngine;
using SimpleJSON;

internal interface IisMountpoint
{
	bool IsFloating();
	bool UseMountPoint();
}
