using System.Collections.Generic;

namespace ProfileStoreUtils
{
	// A profile kept in the server's profile store; its name's folders ("a/b/name") are in Path ("a/b/").
	public class ProfileData
	{
		public string Name = string.Empty;
		public string Path = string.Empty;
		public string Description = string.Empty;
	}

	// A folder of the profile store's tree, as ProfileStore shows it.
	public class ProfileFolder
	{
		public string Name = string.Empty;
		public ProfileFolder Parent;
		public List<ProfileFolder> Children = new List<ProfileFolder>();
		public List<ProfileData> Profiles = new List<ProfileData>();
		public bool Open;
	}

	// One stored profile's data as the server sends it back.
	public class MasterEntry
	{
		public string ProfileID = string.Empty;
		public string ProfileName = string.Empty;
		public string ProfileDescription = string.Empty;
		public string GSPlayerData = string.Empty;
		public string OurPlayerData = string.Empty;
		public string DealershipData = string.Empty;
		public string EventPrizesData = string.Empty;
	}
}
