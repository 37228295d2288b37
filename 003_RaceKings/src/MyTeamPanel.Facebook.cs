using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MyTeamPanel
{
    /// <summary>
    /// Swaps the placeholder avatars of the given member entries for their Facebook profile pictures, from the avatar cache or downloaded
    /// </summary>
    private IEnumerator GetFacebookProfileImagesCoroutine(List<TeamMemberListEntry> entries)
    {
        const int facebookImageSize = 64;
        FileCache cache = SocialManager.Get.AvatarFileCache;

        foreach (TeamMemberListEntry entry in entries)
        {
            if (entry == null || entry.Member == null || string.IsNullOrEmpty(entry.Member.FacebookId))
            {
                continue;
            }

            string facebookId = entry.Member.FacebookId;
            Texture2D texture = cache.LoadPngFromCache(facebookId, false);
            if (texture == null)
            {
                WWW www = HutchSocial.Get.FetchFacebookProfilePic(facebookId, facebookImageSize, facebookImageSize);
                if (www == null)
                {
                    continue;
                }

                yield return www;

                // The panel or the entry may have gone while downloading
                if (this == null || entry == null)
                {
                    yield break;
                }

                if (!www.isDone || www.error != null || (texture = www.texture) == null)
                {
                    Debug.LogWarning(Topic.Facebook, "Facebook profile image download failed for: {0} with {1}", facebookId, www.error ?? string.Empty);
                    continue;
                }

                byte[] asPng = cache.SavePngToCache(texture, facebookId);
                Destroy(texture);
                texture = FileCache.TextureFromPngBytes(asPng, facebookId, false);
            }

            entry.Avatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
