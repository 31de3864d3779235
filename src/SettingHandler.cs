/*
 * Base for setting sections. Settings calls Decode with a section on load, then sets hasLoaded,
 * and calls Encode when writing; both methods do nothing here.
 */
using SimpleJSON;

public class SettingHandler
{
	public bool hasLoaded = false;

	public virtual void Encode(JSONClass N)
	{
	}

	public virtual void Decode(JSONClass N)
	{
	}
}
