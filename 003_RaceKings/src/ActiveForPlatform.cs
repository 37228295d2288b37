/*
 * Keeps this GameObject active on Awake only when the running platform is listed in
 * ValidPlatforms.
 */
using System.Linq;
using UnityEngine;

public class ActiveForPlatform : MonoBehaviour
{
  [SerializeField]
  private RuntimePlatform[] ValidPlatforms;

  private void Awake()
  {
    this.gameObject.SetActive(ValidPlatforms.Contains(Application.platform));
  }
}
