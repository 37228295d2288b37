/*
 * Creates a car's augmented HUD controller and lazily makes one AugmentedHud per key from a
 * serialised key-to-prefab list. Create loads the controller prefab, parents it to the car's
 * rigidbody and links controller and car both ways. ShowAugmentedHud reuses the cached instance
 * for a key, or instantiates, initialises and caches a new one, then forwards the show request.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AugmentedHudController : MonoBehaviour
{
  private List<AugmentedHud> LoadedHuds = new List<AugmentedHud>();
  public CarController ParentCarController;
  [SerializeField]
  private List<AugmentedHudController.AugmentedHudPrefabWithKey> AugmentedHudPrefabData;

  public static void Create(CarController parentController)
  {
    Object original = Resources.Load("AugmentedHudController");
    GameObject gameObject = Object.Instantiate(original) as GameObject;
    ((Object) gameObject).name = "AugmentedHudController";
    // SetParent with false keeps the prefab's local values, and localPosition is then zeroed so
    // the controller sits at the rigidbody's origin.
    gameObject.transform.SetParent(parentController.Physics.RigidBody.transform, false);
    gameObject.transform.localPosition = Vector3.zero;
    AugmentedHudController component = gameObject.GetComponent<AugmentedHudController>();
    component.ParentCarController = parentController;
    parentController.AugmentedHudController = component;
  }

  public void ShowAugmentedHud(string hudKey, AugmentedHud.eType hudType, BaseAugmentedHudData data)
  {
    AugmentedHud augmentedHud = this.LoadedHuds.Find((System.Predicate<AugmentedHud>) (x => x.Key == hudKey));
    if ((Object) augmentedHud == (Object) null)
    {
      // List.Find returns the default struct when nothing matches, so a missing key shows up as a
      // null Prefab; with duplicate keys the first entry wins.
      AugmentedHudController.AugmentedHudPrefabWithKey hudPrefabWithKey = this.AugmentedHudPrefabData.Find((System.Predicate<AugmentedHudController.AugmentedHudPrefabWithKey>) (x => x.Key == hudKey));
      if ((Object) hudPrefabWithKey.Prefab == (Object) null)
      {
        Debug.LogWarning(Topic.UI, "WAT: The AugmentedHudController under the GameObject \"{0}\" doesn't have an AugmentedHud with a key of \"{1}\" in its Augmented Hud Prefab Data!", (object) ((Object) this.transform.root.gameObject).name, (object) hudKey);
        return;
      }
      GameObject prefab = Object.Instantiate<GameObject>(hudPrefabWithKey.Prefab);
      prefab.transform.SetParent(this.transform, false);
      augmentedHud = prefab.GetComponent<AugmentedHud>();
      if ((Object) augmentedHud == (Object) null)
      {
        Debug.LogWarning(Topic.UI, "WAT: The AugmentedHud prefab \"{0}\" doesn't have an AugmentedHud script attached to it!", (object) ((Object) prefab).name.Replace(" (Clone)", string.Empty));
        // The instance without the script is destroyed and not cached, so every later call with
        // this key instantiates it and warns again.
        Object.Destroy((Object) prefab);
        return;
      }
      augmentedHud.Initialise(this, hudKey);
      this.LoadedHuds.Add(augmentedHud);
    }
    augmentedHud.Show(hudType, data);
  }

  [System.Serializable]
  private struct AugmentedHudPrefabWithKey
  {
    public string Key;
    public GameObject Prefab;
  }
}
