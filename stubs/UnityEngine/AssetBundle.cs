// Stand-in for Unity's UnityEngine.AssetBundle and AssetBundleRequest (no Unity here): there are no bundles, so nothing loads and every request is done with no asset.
namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private AssetBundle() { }

        public static AssetBundle LoadFromFile(string path) { return null; }

        public T LoadAsset<T>(string name) where T : Object { return null; }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return new AssetBundleRequest(); }
        public AssetBundleRequest LoadAllAssetsAsync<T>() { return new AssetBundleRequest(); }
        public string[] GetAllAssetNames() { return new string[0]; }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest() { Complete(); }

        public Object asset { get { return null; } }
        public Object[] allAssets { get { return null; } }
    }
}
