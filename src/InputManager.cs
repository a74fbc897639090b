/*
 * Holds static driving input that UI button handlers set, and turns it into a steering value for
 * the chosen InputType. Buttons give -1, 0 or 1, steering returns _steeringInput, and gyro uses
 * device tilt. With auto gas on, Update sets IsGo whenever brake is not held.
 */
using UnityEngine;

public class InputManager : GyroModule
{
	public static float SteeringValue
	{
		get
		{
			switch (InputManager.InputType){
			case InputType.BUTTONS:
				// Left wins if both flags are set.
				if (InputManager.IsLeft)
				{
					return -1f;
				}
				if (InputManager.IsRight)
				{
					return 1f;
				}
				break;
			case InputType.STEERING:
				return InputManager._steeringInput;
			case InputType.GYRO:
				return GyroModule.Acceleration;
			}
			return 0f;
		}
	}
	
	public static bool IsLeft;
	private static bool tempIsLeft;
	public static bool IsRight;
	private static bool tempIsRight;
	public static bool IsLeftHand;

	public static bool IsAutoGas;
	public static InputType InputType;
	public static bool IsGo;
	public static bool IsBreak;
	public static bool IsSignal;
	public static float _steeringInput;
	
	/// <summary>
	/// The last pressed direction wins, and the other one resumes on release. For example, hold
	/// right and press left to steer left; release left and it steers right again.
	/// </summary>
	public void onDown_left()
	{
		IsLeft = true;
		tempIsLeft = true;
		tempIsRight = IsRight;
		IsRight = false;
	}
	
	public void onUp_left()
	{
		IsLeft = false;
		tempIsLeft = false;
		IsRight = tempIsRight;
	}
	
	public void onDown_right()
	{
		IsRight = true;
		tempIsRight = true;
		tempIsLeft = IsLeft;
		IsLeft = false;
	}
	
	public void onUp_right()
	{
		IsRight = false;
		tempIsRight = false;
		IsLeft = tempIsLeft;
	}
	
	public void onDown_go()
	{
		IsGo = true;
	}
	
	public void onUp_go()
	{
		IsGo = false;
	}
	
	public void onDown_break()
	{
		IsBreak = true;
	}
	
	public void onUp_break()
	{
		IsBreak = false;
	}
	
	public void onDown_signal()
	{
		IsSignal = true;
	}
	
	public void onUp_signal()
	{
		IsSignal = false;
	}

	void Update()
	{
		// Auto gas overwrites IsGo every frame, so go presses have no effect while it is on.
		if (IsAutoGas)
		{
			IsGo = !IsBreak;
		}
	}
}
