/*
 * Records a snapshot of one Unity object: its name, a caller-supplied byte size and frame numbers,
 * and, for textures, a kind label, a dimension string and a pixel format. State is New when no
 * update frame is given (the default -1) and Current otherwise. CompareTo orders by descending
 * Size, so sorting a list of these puts the largest objects first.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;
using Object = UnityEngine.Object;


// Stores snapshot information about an asset.
public class TrackedObject : IComparable
{
  // Populated with basic info.
  public TrackedObject(Object obj, int size, int frameCreated, int frameUpdated = -1)
  {
    Name = obj.name;
    // Any negative frameUpdated, not just the default -1, marks the object New.
    State = frameUpdated < 0 ? TrackedObjectState.New : TrackedObjectState.Current;
    Size = size;
    FrameCreated = frameCreated;
    FrameUpdated = frameUpdated;

    // Obsolete, so must use System.Object.
    Type type = ((System.Object)obj).GetType();
    // IsAssignableFrom admits any Texture subclass, but AddTextureDetails then matches only four
    // exact types.
    if (typeof(UnityEngine.Texture).IsAssignableFrom(type))
    {
      AddTextureDetails(obj, type);
    }
  }

  public string Name;
  public TrackedObjectState State;
  public int Size;
  public int FrameCreated;
  public int FrameUpdated;

  // Only set for textures.
  public string TextureType;
  public string Dimensions;
  public string Format;

  // Size in bytes as human-readable string.
  public string SizeString
  {
    get { return MemoryUsageTracker.SizeString(Size); }
  }

  // Sorts by Size so that items with ascending order are largest first.
  public int CompareTo(object obj)
  {
    // The cast throws for an argument that is not a TrackedObject. Comparing other against this
    // reverses the order, so sizes 10 and 50 sort as 50, 10.
    TrackedObject other = (TrackedObject) obj;
    return other.Size.CompareTo(Size);
  }

  // Populates Texture-only details.
  private void AddTextureDetails(Object obj, Type type)
  {
    if (type == typeof(UnityEngine.Texture2D))
    {
      TextureType = "2D";
      UnityEngine.Texture2D texture = obj as UnityEngine.Texture2D;
      Dimensions = "{0}x{1}, {2}".Args(texture.width, texture.height, texture.mipmapCount.Item("mip"));
      Format = texture.format.ToString();
      return;
    }
    if (type == typeof(UnityEngine.Texture3D))
    {
      TextureType = "3D";
      UnityEngine.Texture3D texture = obj as UnityEngine.Texture3D;
      Dimensions = "{0}x{1}x{2}".Args(texture.width, texture.height, texture.depth);
      Format = texture.format.ToString();
      return;
    }
    if (type == typeof(UnityEngine.RenderTexture))
    {
      TextureType = "RT";
      UnityEngine.RenderTexture texture = obj as UnityEngine.RenderTexture;
      Dimensions = "{0}x{1}, {2}".Args(texture.width, texture.height, texture.depth.Item("bit"));
      Format = texture.format.ToString();
      return;
    }
    if (type == typeof(UnityEngine.Cubemap))
    {
      TextureType = "Cube";
      UnityEngine.Cubemap texture = obj as UnityEngine.Cubemap;
      Dimensions = "{0}x{1}".Args(texture.width, texture.height);
      Format = texture.format.ToString();
      return;
    }
    // Any other Texture subclass is logged here and leaves TextureType, Dimensions and Format
    // null.
    Debug.LogError("Unsupported texture type {0}", type.Name.Quote());
  }
}
