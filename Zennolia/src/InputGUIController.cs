/*
 * Shows the state of one hardware input or input action, either by swapping active and inactive
 * graphics or by fading a material alpha with the input value. Each Update while enabled first
 * checks whether the input counts as disabled, meaning no allowed input space is active or any
 * excluded input is active; that hides everything. Alternates count as the primary input.
 * SetEnabled(true) must run before Update does anything, since it fetches the input manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InputGUIController : MonoBehaviour
{
	public enum InputGUITypes {
		HardwareInput,
		InputAction
	};
	public InputGUITypes inputType;

	public InputArchtypeControl hardwareInput;
	public List<InputArchtypeControl> alternateHardwareInputs = new List<InputArchtypeControl>();
	public List<InputArchtypeControl> excludedHardwareInputs = new List<InputArchtypeControl>();
	public InputActions inputAction;
	public List<InputActions> alternateInputActions = new List<InputActions>();
	public List<InputActions> excludedInputActions = new List<InputActions>();
	public bool requireActiveSpace;
	public InputSpaces availableSpaces;
	public bool lerpOverInputValue;
	public float minAlpha;
	public float maxAlpha;
	public MaterialColorPropertyAnimator propertyAnimator;
	public GameObject inputActiveGraphic;
	public GameObject inputInactiveGraphic;

	PlayerInputManager _inputManager;
	protected bool _enabled;
	/// <summary>
	/// Every InputSpaces value, tested against availableSpaces as bit flags by SpaceActive.
	/// </summary>
	InputSpaces[] _inputSpaces = (InputSpaces[])Enum.GetValues(typeof(InputSpaces));

    public void Update()
    {
		if(_enabled)
		{
			if(!lerpOverInputValue)
			{
				ToggleSprites();
			}else{
				LerpSprites();
			}
		}
    }

	void ToggleSprites()
	{
		// Disabled hides both graphics; otherwise exactly the matching one of the two is shown.
		bool inputDisabled = inputType == InputGUITypes.HardwareInput ? HardwareInputDisabled() : InputActionDisabled();
		if(inputDisabled)
		{
			if(inputActiveGraphic)
			{
				inputActiveGraphic.SetActive(false);
			}

			if(inputInactiveGraphic)
			{
				inputInactiveGraphic.SetActive(false);
			}
		}else{
			bool inputActive = inputType == InputGUITypes.HardwareInput ? HardwareInputActive() : InputActionActive();
			if(inputActive)
			{
				if(inputActiveGraphic)
				{
					inputActiveGraphic.SetActive(true);
				}

				if(inputInactiveGraphic)
				{
					inputInactiveGraphic.SetActive(false);
				}
			}else{
				if(inputInactiveGraphic)
				{
					inputInactiveGraphic.SetActive(true);
				}

				if(inputActiveGraphic)
				{
					inputActiveGraphic.SetActive(false);
				}
			}
		}
	}

	bool SpaceActive()
	{
		if(requireActiveSpace)
		{
			for(int i=0; i<_inputSpaces.Length; ++i)
			{
				InputSpaces inputSpace = _inputSpaces[i];
				// None never overlaps availableSpaces, so only real spaces are queried.
				if((inputSpace & availableSpaces) != InputSpaces.None && _inputManager.InputSpaceActive(inputSpace))
				{
					return true;
				}
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Active when the primary control or any alternate reports active.
	/// </summary>
	bool HardwareInputActive()
	{
		if(_inputManager.CheckInput(hardwareInput).isActive)
		{
			return true;
		}

		foreach(InputArchtypeControl input in alternateHardwareInputs)
		{
			if(_inputManager.CheckInput(input).isActive)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// A missing active space or any active excluded input disables the display.
	/// </summary>
	bool HardwareInputDisabled()
	{
		if(!SpaceActive())
		{
			return true;
		}

		foreach(InputArchtypeControl input in excludedHardwareInputs)
		{
			if(_inputManager.CheckInput(input).isActive)
			{
				return true;
			}
		}

		return false;
	}

	bool InputActionActive()
	{
		if(_inputManager.CheckInput(inputAction).isActive)
		{
			return true;
		}

		foreach(InputActions input in alternateInputActions)
		{
			if(_inputManager.CheckInput(input).isActive)
			{
				return true;
			}
		}

		return false;
	}

	bool InputActionDisabled()
	{
		if(!SpaceActive())
		{
			return true;
		}

		foreach(InputActions input in excludedInputActions)
		{
			if(_inputManager.CheckInput(input).isActive)
			{
				return true;
			}
		}

		return false;
	}

	void LerpSprites()
	{
		bool inputDisabled = inputType == InputGUITypes.HardwareInput ? HardwareInputDisabled() : InputActionDisabled();
		if(inputDisabled)
		{
			propertyAnimator.GetComponent<Renderer>().enabled = false;
		}else{
			propertyAnimator.GetComponent<Renderer>().enabled = true;
			float inputValue = inputType == InputGUITypes.HardwareInput ? GetHardwareInputValue() : GetInputActionValue();
            // Alpha goes from minAlpha at value 0 to maxAlpha at 1. For example, min 0.2, max 1
            // and value 0.5 give 0.6.
            propertyAnimator.colorVal.a = Mathf.Lerp(minAlpha, maxAlpha, inputValue);
		}
	}

	/// <summary>
	/// The strongest value among the primary and alternate actions.
	/// </summary>
	float GetInputActionValue()
	{
		float activeAmount = _inputManager.CheckInput(inputAction).value;
		foreach(InputActions input in alternateInputActions)
		{
			activeAmount = Mathf.Max(activeAmount, _inputManager.CheckInput(input).value);
		}
		return activeAmount;
	}

	float GetHardwareInputValue()
	{
		float activeAmount = _inputManager.CheckInput(hardwareInput).value;
		foreach(InputArchtypeControl input in alternateHardwareInputs)
		{
			activeAmount = Mathf.Max(activeAmount, _inputManager.CheckInput(input).value);
		}
		return activeAmount;
	}

	public void SetEnabled(bool enabled)
	{
		if(enabled)
		{
			if(_inputManager == null)
			{
				// Fetched on first enable only, always from the GrubbyMouse scheme slot.
				_inputManager = Singleton<InputManager>.Instance._PlayerInputManagers[(int)PlayerInputManager.InputScheme.GrubbyMouse];
			}

			if(propertyAnimator)
			{
				propertyAnimator.GetComponent<Renderer>().enabled = true;
			}

			// Refreshes the graphics at once instead of waiting for the next Update.
			ToggleSprites();
		}else{
			DisableSprites();
		}
		_enabled = enabled;
	}

	void DisableSprites()
	{
		if(propertyAnimator)
		{
			propertyAnimator.GetComponent<Renderer>().enabled = false;
		}

		if(inputInactiveGraphic)
		{
			inputInactiveGraphic.SetActive(false);
		}

		if(inputActiveGraphic)
		{
			inputActiveGraphic.SetActive(false);
		}
	}
}
