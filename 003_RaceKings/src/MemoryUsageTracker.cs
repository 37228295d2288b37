using System;
using UnityEngine;
using Object = UnityEngine.Object;

// Counts the loaded engine objects of one kind and estimates the memory they take.
public class MemoryUsageTracker
{
	public MemoryUsageTracker(MemoryUsageType usageType, Type objectType)
	{
		UsageType = usageType;
		ObjectType = objectType;
	}

	public MemoryUsageType UsageType { get; private set; }
	public Type ObjectType { get; private set; }
	public int Count { get; private set; }
	public long Bytes { get; private set; }

	public static string SizeString(long bytes)
	{
		return ByteUtils.SizeString(bytes);
	}

	public void Refresh()
	{
		Object[] objects = Resources.FindObjectsOfTypeAll(ObjectType);
		long bytes = 0;
		foreach (Object obj in objects)
		{
			bytes += EstimateSize(obj);
		}
		Count = objects.Length;
		Bytes = bytes;
	}

	private static long EstimateSize(Object obj)
	{
		Texture texture = obj as Texture;
		if (texture != null)
		{
			return (long)texture.width * texture.height * 4;
		}
		Mesh mesh = obj as Mesh;
		if (mesh != null)
		{
			return (long)mesh.vertices.Length * 48 + (long)mesh.triangles.Length * 4;
		}
		return 0;
	}
}
