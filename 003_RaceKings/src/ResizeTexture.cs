using UnityEngine;

// Resizes a texture in place.
public static class ResizeTexture
{
	// Each new pixel is the bilinear blend of the four source pixels around where it falls.
	public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
	{
		Color[] source = texture.GetPixels();
		int width = texture.width;
		int height = texture.height;
		Color[] resized = new Color[newWidth * newHeight];
		float xRatio = newWidth > 1 ? (float)(width - 1) / (newWidth - 1) : 0f;
		float yRatio = newHeight > 1 ? (float)(height - 1) / (newHeight - 1) : 0f;
		for (int y = 0; y < newHeight; y++)
		{
			float sourceY = y * yRatio;
			int y0 = (int)sourceY;
			int y1 = Mathf.Min(y0 + 1, height - 1);
			float yLerp = sourceY - y0;
			for (int x = 0; x < newWidth; x++)
			{
				float sourceX = x * xRatio;
				int x0 = (int)sourceX;
				int x1 = Mathf.Min(x0 + 1, width - 1);
				float xLerp = sourceX - x0;
				Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], xLerp);
				Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], xLerp);
				resized[y * newWidth + x] = Color.Lerp(bottom, top, yLerp);
			}
		}
		texture.Resize(newWidth, newHeight);
		texture.SetPixels(0, 0, newWidth, newHeight, resized);
		texture.Apply();
	}
}
