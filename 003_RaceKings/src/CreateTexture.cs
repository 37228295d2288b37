using UnityEngine;

// Makes textures in code.
public static class CreateTexture
{
	// A texture of one colour.
	public static Texture2D Plain(int width, int height, Color colour)
	{
		Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
		Color[] pixels = new Color[width * height];
		for (int i = 0; i < pixels.Length; i++)
		{
			pixels[i] = colour;
		}
		texture.SetPixels(0, 0, width, height, pixels);
		texture.Apply();
		return texture;
	}

	// A copy of the texture cut down to the smallest rectangle holding all its non-transparent pixels.
	public static Texture2D AutoCrop(Texture2D source)
	{
		Color[] pixels = source.GetPixels();
		int width = source.width;
		int height = source.height;
		int minX = width, minY = height, maxX = -1, maxY = -1;
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				if (pixels[y * width + x].a > 0f)
				{
					minX = Mathf.Min(minX, x);
					maxX = Mathf.Max(maxX, x);
					minY = Mathf.Min(minY, y);
					maxY = Mathf.Max(maxY, y);
				}
			}
		}
		if (maxX < 0)
		{
			return Plain(1, 1, Color.clear);
		}
		int cropWidth = maxX - minX + 1;
		int cropHeight = maxY - minY + 1;
		Color[] cropped = new Color[cropWidth * cropHeight];
		for (int y = 0; y < cropHeight; y++)
		{
			System.Array.Copy(pixels, (minY + y) * width + minX, cropped, y * cropWidth, cropWidth);
		}
		Texture2D texture = new Texture2D(cropWidth, cropHeight, TextureFormat.RGBA32, false);
		texture.SetPixels(0, 0, cropWidth, cropHeight, cropped);
		texture.Apply();
		return texture;
	}
}
