using UnityEngine;
using System.Reflection;

public class ComponentTools
{
	/// <summary>
	/// Reuses an existing component of the same type, or adds one. It then copies public instance
	/// fields and readable, writable public properties, except name.
	/// </summary>
	public static T Copy<T>(T original, 
	                        GameObject destination)
		where T: Component
	{
		System.Type   type  = original.GetType();
		Component 	  copy  = destination.GetComponent(type);
		if (! copy)
			copy = destination.AddComponent(type);
		
		FieldInfo[] fields = type.GetFields();
		foreach (FieldInfo field in fields) 
		{
			if (field.IsStatic) continue;
			field.SetValue(copy, field.GetValue(original) );
		}
		
		PropertyInfo[] all_properties = type.GetProperties();
		foreach (PropertyInfo n in all_properties) 
		{
			if (!n.CanWrite || ! n.CanRead || n.Name == "name")
				continue;
			n.SetValue(copy, n.GetValue(original,null),null);
		}
		return copy as T;
	}

}
