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
		foreach (PropertyInfo property in all_properties) 
		{
			if (!property.CanWrite || ! property.CanRead || property.Name == "name")
				continue;
			property.SetValue(copy, property.GetValue(original,null),null);
		}
		return copy as T;
	}

}
