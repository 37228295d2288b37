// Stand-in for the KTPlay SDK's KTAutoLogout component (no KTPlay service here): does nothing.
public class KTAutoLogout : UnityEngine.MonoBehaviour
{
}
