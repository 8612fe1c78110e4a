/*
 * Runs a tutorial where a hand animation shows how to open the arrow menu. Once the player presses
 * any of the three arrow option buttons, the menu demo is hidden and the demo for the arrow type
 * the bowman holds in GameState is shown. Start finds every demo child by name, hides the three
 * arrow demos and hooks the buttons under the Interface object. Until a choice is made, Update
 * feeds the hand's vertical position into the hand material.
 */
using UnityEngine;

public class ArrowsDemoScript : MonoBehaviour 
{
	public bool demoBomb = false;
	public bool useBombToClimb = false;

	private Transform _openMenuDemo;
	private Transform _normalArrow;
	private Transform _ropeArrow;
	private Transform _bombArrow;
	private Transform _tut_hand;
	
	private Material _handMaterial;
	private float _initialHandPositionY;
	
	private bool _didChangeOption;
	
	private BowmanScript.ArrowType _arrowType;

	private void Start()
	{
		_openMenuDemo = transform.Find("OpenMenuDemo");
		_openMenuDemo.gameObject.SetActive(true);

		if (demoBomb)
		{
			Animator openMenuAnimator = _openMenuDemo.GetComponent<Animator>();
			openMenuAnimator.SetBool("openBomb", true);
		}

		_tut_hand = _openMenuDemo.Find("tut_hand");
		_handMaterial = _tut_hand.GetComponent<SpriteRenderer>().material;
		_initialHandPositionY = -0.9f;
		_normalArrow = transform.Find("NormalArrow");
		_ropeArrow = transform.Find("RopeArrow");
		_bombArrow = transform.Find("BombArrow");
		_normalArrow.gameObject.SetActive(false);
		_ropeArrow.gameObject.SetActive(false);
		_bombArrow.gameObject.SetActive(false);
		
		setupButtonsAction();
	}
	
	private void Update()
	{
		if (_didChangeOption)
		{
			return;
		}

		float finalLength = 0;
		
		// set the _handMaterial _Length based on the hand position
		if (_tut_hand.localPosition.y < _initialHandPositionY)
		{
			finalLength = (_initialHandPositionY - _tut_hand.localPosition.y) * 1.55f;
			finalLength = Mathf.Clamp(finalLength, 0.0f, 1.0f);
		}
		
		_handMaterial.SetFloat("_Length", finalLength);
	}

	private void setupButtonsAction()
	{
		GameObject interfaceGO = GameObject.Find("Interface");

		Transform arrowsButtonPanel = interfaceGO.transform.Find("Canvas/GameplayPanel/ButtonArrows/ArrowsButtonPanel");
		Transform buttonOpt1 = arrowsButtonPanel.Find("ButtonOpt1");
		UnityEngine.UI.Button buttonOpt1Bt = buttonOpt1.GetComponent<UnityEngine.UI.Button>();
		// All three buttons share one handler; the chosen arrow is read from the bowman, not from
		// the button that was pressed.
		buttonOpt1Bt.onClick.AddListener(didSelectArrowOption);

		buttonOpt1 = arrowsButtonPanel.Find("ButtonOpt2");
		buttonOpt1Bt = buttonOpt1.GetComponent<UnityEngine.UI.Button>();
		buttonOpt1Bt.onClick.AddListener(didSelectArrowOption);

		buttonOpt1 = arrowsButtonPanel.Find("ButtonOpt3");
		buttonOpt1Bt = buttonOpt1.GetComponent<UnityEngine.UI.Button>();
		buttonOpt1Bt.onClick.AddListener(didSelectArrowOption);
	}
	
	private void didSelectArrowOption()
	{
		// From here on Update no longer drives the hand material.
		_didChangeOption = true;
		
		_arrowType = GameState.sharedInstance().bowman.arrowType;

		_openMenuDemo.gameObject.SetActive(false);
		_normalArrow.gameObject.SetActive(false);
		_ropeArrow.gameObject.SetActive(false);
		_bombArrow.gameObject.SetActive(false);

		// A type other than these three leaves every demo hidden.
		if (_arrowType == BowmanScript.ArrowType.ArrowTypeNormal)
		{
			_normalArrow.gameObject.SetActive(true);
		}
		else if (_arrowType == BowmanScript.ArrowType.ArrowTypeRope)
		{
			_ropeArrow.gameObject.SetActive(true);
		}
		else if (_arrowType == BowmanScript.ArrowType.ArrowTypeBomb)
		{
			_bombArrow.gameObject.SetActive(true);

			if (useBombToClimb)
			{
				Animator bombArrowAnimator = _bombArrow.GetComponent<Animator>();
				bombArrowAnimator.SetBool("useBombToClimb", true);
			}
		}
	}
}
