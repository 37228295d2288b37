// Stand-in for Prime31's EtceteraAndroid plugin (no Android here): saves no image and shows no toast.
namespace Prime31
{
	public static class EtceteraAndroid
	{
		public static bool saveImageToGallery(string pathToPhoto, string title)
		{
			return false;
		}

		public static void showToast(string text, bool useShortDuration)
		{
		}
	}
}
