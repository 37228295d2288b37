/// <summary>
/// Loads the navbar prefab as a hidden child and lets ScreenManager stack changes drive its state
/// until this object is destroyed.
/// </summary>
[PersistSubPath("Navbar Manager")]
public class NavbarManager : PersistentSingleton<NavbarManager> {

    public static Navbar Navbar { get; private set; }

    void Awake() {
        Navbar = LoadChildPrefab<Navbar>("Navbar/Navbar");
        Navbar.gameObject.SetActive(false);

        ScreenManager.OnStackChanged += Navbar.SetNavbarState;
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        ScreenManager.OnStackChanged -= Navbar.SetNavbarState;
    }
}
