/*
 * Mirrors a boolean checked state onto a sibling Animator through named triggers, and replays the
 * current state whenever the object is re-enabled.
 */
using UnityEngine;

public class Checkbox : MonoBehaviour
{
	[SerializeField]
	private string OnTrigger = "On";
	[SerializeField]
	private string OffTrigger = "Off";
	[SerializeField]
	private string PzazzTrigger = "Pzazz";

	private Animator Animator;
	
	private bool isChecked;
	
	private void Awake()
	{
		Animator = GetComponent<Animator>();
	}
	
	private void OnEnable()
	{
		Animator.SetTrigger(isChecked ? OnTrigger : OffTrigger);
	}

	public bool Checked
	{
		get 
		{
			return isChecked;
		}
		set 
		{
			// While the object is inactive, only the flag is stored, and OnEnable plays it later.
			if(gameObject.activeInHierarchy)
			{
				if (isChecked)
				{
					if(value)
						Animator.SetTrigger(OnTrigger);
					else
						Animator.SetTrigger(OffTrigger);
				}
				else
				{	
					// Only a change from unchecked to checked fires Pzazz, while setting true
					// again fires On.
					if (value)
						Animator.SetTrigger(PzazzTrigger);
					else
						Animator.SetTrigger(OffTrigger);
				}				
			}		
			
			isChecked = value;
		}
	}
}
