/*
 * Creates, lays out and animates a speech-bubble UI element with an optional pointer arrow. Create
 * instantiates the prefab, word-wraps the text against a pixel width, copies its settings onto the
 * instance and calls Initialise, which sets the message pivot and starts a slide-and-fade in. Each
 * frame Update repositions the arrow from ArrowSide and ArrowOffset and, when playing, runs the
 * auto-dismiss countdown. Remove either destroys at once or plays the reverse slide-and-fade
 * first, and both transitions move along the vector ConvertArrowSideToVector derives from
 * ArrowSide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lets Update run in the editor so arrow placement can be previewed while editing; Update keeps
/// the dismiss timer to play mode.
/// </summary>
[ExecuteInEditMode]
public class MessageBubble : MonoBehaviour 
{
	/// <summary>
	/// Length of both the fade-in and fade-out in unscaled seconds, so they still run when
	/// Time.timeScale is zero.
	/// </summary>
	private const float TRANSITION_DURATION = 0.4f;
	/// <summary>
	/// Distance in anchored units the group sits from its resting position at the start of the
	/// fade-in and the end of the fade-out.
	/// </summary>
	private const float TRANSITION_POWER = 30f;

	// Inputs
	public RectTransform Group;
	public CanvasGroup CanvasGroup;
	public Image Box;
	public Image Arrow;
	public eArrowSide ArrowSide;
	public Text Message;
	public float ArrowOffset = 0.5f;
	/// <summary>
	/// Seconds before the bubble removes itself; zero or below disables the timer.
	/// </summary>
	public float AutoDismissTime = -1f;
	private float TimeActive = 0f;

	public enum eArrowSide
		{
			None,
			Top,
			Bottom,
			Left,
			Right,
		};

	/// <summary>
	/// The font size is set first because the wrap below measures candidate lines through
	/// Message.preferredWidth. Position and arrow settings are applied before Initialise so the
	/// fade-in captures screenPosition as its resting point; the parent is attached afterwards with
	/// worldPositionStays false, which keeps that local position.
	/// </summary>
	public static MessageBubble Create( string text, Vector3 screenPosition, Transform parent = null, int fontSize = 30, int maxLineWidth = -1, float lineSpacing = 0.9f, eArrowSide arrowSide = eArrowSide.None, float arrowOffset = 0.5f, float arrowSize = 19, float autoDismiss = -1f )
	{
		GameObject Bubble = GameObject.Instantiate( Resources.Load<GameObject>( "MessageBubbles/MessageBubble" ) );
		MessageBubble Instance = Bubble.GetComponent<MessageBubble>();

		Instance.Message.fontSize = fontSize;

		// Greedy wrap: a word ends at a space or the last character, then the current line plus
		// the word is measured. If it fits, the word is appended; if not, it starts a new line,
		// unless the current line is still empty, in which case the over-long word goes there
		// alone and an empty line follows. With a limit of 100 and "aa bb" measuring 120, "aa"
		// fills the first line and "bb" starts the second.
		if( maxLineWidth > 0 )
		{
			char[] characters = text.ToCharArray();
			List<string> words = new List<string>();
			words.Add( string.Empty );
			string currentWord = string.Empty;
			bool lastWordFitted = true;
			for( int i = 0; i < characters.Length; i++ )
			{
				if( characters[ i ] == ' ' || i == characters.Length - 1 )
				{
					if( i == characters.Length - 1 )
					{
						currentWord = currentWord + characters[ i ];
					}

					Instance.Message.text = words[ words.Count - 1 ] + " " + currentWord;
					if( (int)Instance.Message.preferredWidth > maxLineWidth )
					{
						if( !lastWordFitted || words[ words.Count - 1 ] != string.Empty )
						{
							words.Add( currentWord );
							currentWord = string.Empty;
							lastWordFitted = true;
						}
						else
						{
							words[ words.Count - 1 ] = words[ words.Count - 1 ] + currentWord;
							words.Add( string.Empty );
							currentWord = string.Empty;
							lastWordFitted = true;
						}
					}
					else
					{
						words[ words.Count - 1 ] = words[ words.Count - 1 ] + " " + currentWord;
						currentWord = string.Empty;
						lastWordFitted = false;
					}
				}
				else
				{
					currentWord = currentWord + characters[ i ];
					Instance.Message.text = words[ words.Count - 1 ];
				}
			}
			Instance.Message.text = words.Join( "\n" );
		}
		else
		{
			Instance.Message.text = text;
		}
		Instance.Message.lineSpacing = lineSpacing;

		Instance.Group.localPosition = screenPosition;
		Instance.ArrowSide = arrowSide;
		Instance.ArrowOffset = arrowOffset;
		Instance.Arrow.rectTransform.sizeDelta = new Vector2( arrowSize, arrowSize / 2f );
		Instance.AutoDismissTime = autoDismiss;
		Instance.Initialise();

		if( parent != null )
		{
			Bubble.transform.SetParent( parent, false );
		}

		return Instance;
	}

	private void Initialise()
	{
		SetPivot();
		StartCoroutine( Coroutine_TransitionIn( ConvertArrowSideToVector() ) );
	}

	private void Update()
	{
		UpdateArrow();

		// Only run the dismiss timer when playing, or outside the editor
		if( ( Application.isEditor && Application.isPlaying ) || ( !Application.isEditor ) )
		{
			UpdateDismissTimer();
		}
	}

	private void UpdateArrow()
	{
		// Clamped each frame so the value always stays within the 0 to 1 range used by the lerps
		// and pivots below.
		ArrowOffset = Mathf.Clamp01( ArrowOffset );

		if( ArrowSide != eArrowSide.None )
		{
			// Set the active state
			Arrow.gameObject.SetActive( true );

			float boxWidth = Box.rectTransform.rect.width;
			float boxHeight = Box.rectTransform.rect.height;
			float arrowWidth = Arrow.rectTransform.rect.width;
			float arrowHeight = Arrow.rectTransform.rect.height;

			if( ArrowSide == eArrowSide.Top || ArrowSide == eArrowSide.Bottom )
			{
				// Keeps the arrow inside the box's width: a box centred at 0 and 200 wide with a
				// 19-wide arrow gives x from -90.5 to 90.5, and an offset of 0.5 gives 0.
				float arrowMinX = Box.rectTransform.anchoredPosition.x - (boxWidth / 2f) + (arrowWidth / 2f);
				float arrowMaxX = Box.rectTransform.anchoredPosition.x + (boxWidth / 2f) - (arrowWidth / 2f);

				Vector2 arrowPosition = Arrow.rectTransform.anchoredPosition;

				if( ArrowSide == eArrowSide.Top )
				{
					// Flip the arrow
					Arrow.SetScale( new Vector3( 1f, -1f, 1f ) );
					Message.rectTransform.pivot = new Vector2( ArrowOffset, 1f );

					arrowPosition.y = ( boxHeight / 2f ) + ( arrowHeight / 2f ) + 1f;
					arrowPosition.x = Mathf.Lerp( arrowMinX, arrowMaxX, ArrowOffset );
				}
				else if( ArrowSide == eArrowSide.Bottom )
				{
					// Don't flip the arrow
					Arrow.SetScale( Vector3.one );
					Message.rectTransform.pivot = new Vector2( ArrowOffset, 0f );

					arrowPosition.y = -( boxHeight / 2f ) - ( arrowHeight / 2f ) + 1f;
					arrowPosition.x = Mathf.Lerp( arrowMinX, arrowMaxX, ArrowOffset );
				}

				Arrow.rectTransform.anchoredPosition = arrowPosition;
				Arrow.SetRotation( Vector3.zero );
			}
			else
			{
				// The side arrow is rotated -90 degrees below, so its width spans vertically and
				// its height horizontally; the y range therefore uses arrow width and runs from
				// the top at offset 0 to the bottom at offset 1.
				float arrowMinY = Box.rectTransform.anchoredPosition.y + ( boxHeight / 2f ) - ( arrowWidth / 2f );
				float arrowMaxY = Box.rectTransform.anchoredPosition.y - ( boxHeight / 2f ) + ( arrowWidth / 2f );

				Vector2 arrowPosition = Arrow.rectTransform.anchoredPosition;

				if( ArrowSide == eArrowSide.Right )
				{
					Arrow.SetScale( new Vector3( 1f, -1f, 1f ) );
					// Pivot y is 1 - ArrowOffset so offset 0 puts the pivot at the top, level with
					// the arrow.
					Message.rectTransform.pivot = new Vector2( 1f, 1f - ArrowOffset );

					// Flip the horizontal arrow
					arrowPosition.x = ( boxWidth / 2f ) + ( arrowHeight / 2f );
					arrowPosition.y = Mathf.Lerp( arrowMinY, arrowMaxY, ArrowOffset );
				}
				else if( ArrowSide == eArrowSide.Left )
				{
					// Don't flip the horizontal arrow
					Arrow.SetScale( Vector3.one );
					Message.rectTransform.pivot = new Vector2( 0f, 1f - ArrowOffset );

					arrowPosition.x = -( boxWidth / 2f ) - ( arrowHeight / 2f );
					arrowPosition.y = Mathf.Lerp( arrowMinY, arrowMaxY, ArrowOffset );
				}

				Arrow.rectTransform.anchoredPosition = arrowPosition;
				Arrow.SetRotation( new Vector3( 0f, 0f, -90f ) );
			}
		}
		else
		{
			// Set the active state
			Arrow.gameObject.SetActive( false );
		}
	}

	private void UpdateDismissTimer()
	{
		if( AutoDismissTime > 0f )
		{
			TimeActive += Time.unscaledDeltaTime;
			if( TimeActive > AutoDismissTime )
			{
				// Cleared before Remove so later frames do not start a second fade-out while this
				// one runs.
				AutoDismissTime = -1f;
				Remove();
			}
		}
	}

	/// <summary>
	/// With immediately true the object is destroyed with no fade; otherwise Coroutine_Remove fades
	/// it out first.
	/// </summary>
	public void Remove( bool immediately = false )
	{
		if( immediately == true )
		{
			GameObject.Destroy( gameObject );
		}
		else
		{
			StartCoroutine( Coroutine_Remove() );
		}
	}
		
	/// <summary>
	/// Runs once at start-up; for sided arrows UpdateArrow sets the pivot again every frame, while
	/// None stays centred.
	/// </summary>
	private void SetPivot()
	{
		switch( ArrowSide )
		{
			case eArrowSide.Top:
				Message.rectTransform.pivot = new Vector2( ArrowOffset, 1f );
				break;

			case eArrowSide.Bottom:
				Message.rectTransform.pivot = new Vector2( ArrowOffset, 0f );
				break;

			case eArrowSide.Left:
				Message.rectTransform.pivot = new Vector2( 0f, ArrowOffset );
				break;

			case eArrowSide.Right:
				Message.rectTransform.pivot = new Vector2( 1f, ArrowOffset );
				break;

			default:
				Message.rectTransform.pivot = new Vector2( 0.5f, 0.5f );
				break;
		}
	}

	/// <summary>
	/// Slides the group from direction * TRANSITION_POWER away back to its start while fading alpha
	/// in with a cubic ease-out; a Top arrow gives (0, -1), so the bubble rises 30 units into
	/// place. Position and alpha are snapped afterwards because the last frame's progress is below
	/// 1.
	/// </summary>
	private IEnumerator Coroutine_TransitionIn( Vector2 direction )
	{
		Vector2 initialPosition = Group.anchoredPosition;
		float time = 0f;
		while( time < TRANSITION_DURATION )
		{
			float progress = EasingFunctions.CubicEaseOut( time / TRANSITION_DURATION );
			Group.anchoredPosition = Vector2.Lerp( initialPosition + ( direction * TRANSITION_POWER ), initialPosition, progress );
			CanvasGroup.alpha = progress;
			time += Time.unscaledDeltaTime;
			yield return 0;
		}
		Group.anchoredPosition = initialPosition;
		CanvasGroup.alpha = 1f;
	}

	/// <summary>
	/// Reverse of the fade-in with a cubic ease-in; it ends without snapping because
	/// Coroutine_Remove destroys the object straight after.
	/// </summary>
	private IEnumerator Coroutine_TransitionOut( Vector2 direction )
	{
		Vector2 initialPosition = Group.anchoredPosition;
		float time = 0f;
		while( time < TRANSITION_DURATION )
		{
			float progress = EasingFunctions.CubicEaseIn( time / TRANSITION_DURATION );
			Group.anchoredPosition = Vector2.Lerp( initialPosition, initialPosition + ( direction * TRANSITION_POWER ), progress );
			CanvasGroup.alpha = 1f - progress;
			time += Time.unscaledDeltaTime;
			yield return 0;
		}
	}

	private IEnumerator Coroutine_Remove()
	{
		yield return StartCoroutine( Coroutine_TransitionOut( ConvertArrowSideToVector() ) );
		GameObject.Destroy( gameObject );
	}

	/// <summary>
	/// Points away from the arrow side, so bubbles arrive moving toward the arrow and leave moving
	/// away from it; None gives a zero vector, a fade with no movement.
	/// </summary>
	private Vector2 ConvertArrowSideToVector()
	{
		switch( ArrowSide )
		{
			case eArrowSide.Top:
				return new Vector2( 0f, -1f );

			case eArrowSide.Bottom:
				return new Vector2( 0f, 1f );

			case eArrowSide.Left:
				return new Vector2( 1f, 0f );

			case eArrowSide.Right:
				return new Vector2( -1f, 0f );

			default:
				return new Vector2( 0f, 0f );
		}
	}

	/// <summary>
	/// Setting tints both box and arrow so they read as one shape; getting returns only the box
	/// colour.
	/// </summary>
	public Color Color
	{
		get
		{
			return Box.color;
		}
		set
		{
			Box.color = value;
			Arrow.color = value;
		}
	}
}
