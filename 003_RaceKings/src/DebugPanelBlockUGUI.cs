using UnityEngine;


/// <summary>
/// Add this script to disable all clicks on any UGUI button when debug is visible.
/// </summary>
[PersistSubPath("Debug Panel")]
public class DebugPanelBlockUGUI : PersistentSingleton<DebugPanelBlockUGUI>
{
   // we cant use the RayCaster since we need to disable all Raycasters in the scene at once, not just one
	private UnityEngine.EventSystems.EventSystem StoredEventSystem;

	public DebugPanelBlockUGUI():base(){}
	
	private void Start() {
		DebugPanel.VisibilityChanged += OnDebugPanelVisibilityChanged;
	}

	protected override void OnDestroy() {
		// first call the base implementation
		base.OnDestroy();
		
		DebugPanel.VisibilityChanged -= OnDebugPanelVisibilityChanged;
	}
	
	private void OnDebugPanelVisibilityChanged( bool visible ) {
		if( visible ) {
			// Captured only on show, so hiding re-enables the same instance that was disabled.
			StoredEventSystem = UnityEngine.EventSystems.EventSystem.current;
		}
		
		// Null if hidden before ever being shown, or if no EventSystem existed.
		if( StoredEventSystem != null ) {
			StoredEventSystem.enabled = !visible;
		}
	}

}
