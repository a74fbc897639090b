/*
 * Plays back a GameRecord on one car. SetRecord configures the car from the recorded stats and
 * notes which input lists have entries. UpdateReader is then called with each frame number; it
 * moves a cursor forward in every list and sets each flag only when the cursor's frame equals the
 * current one. Cursors never move back, so frames must arrive in nondecreasing order.
 */
using System.Collections.Generic;

using UnityEngine;

public class GameRecordReader : MonoBehaviour
{
	GameRecord record;
	
	public bool IsLeft;
	public bool IsRight;
	public bool IsBreak;
	public bool IsGo;
	public bool IsSignal;
	
	/// <summary>
	/// When both left and right are set, left wins.
	/// </summary>
	public float SteeringValue
	{
		get {
			if (IsLeft)
			{
				return -1f;
			}
			else if (IsRight)
			{
				return 1f;
			}
			return 0f;
		}
	}
	
	int currentLeftIndex;
	int currentRightIndex;
	int currentBreakIndex;
	int currentGoIndex;
	
	bool gasInputIsOkay;
	bool turnLeftInputIsOkay;
	bool turnRightInputIsOkay;
	bool breakInputIsOkay;
	
	public void SetRecord(GameRecord record)
	{
		this.record = record;
		// A CarController must be on the same GameObject, and record.data must not be null.
		GetComponent<CarController>().ConfigurateCar(new CarConfig(record.ms, record.ac, record.c, record.carK));
		
		// Flags for lists that are null or empty are never written and keep their last value,
		// false by default.
		gasInputIsOkay = record.data.gasInput != null && record.data.gasInput.Count > 0;
		turnLeftInputIsOkay = record.data.turnLeftInput != null && record.data.turnLeftInput.Count > 0;
		turnRightInputIsOkay = record.data.turnRightInput != null && record.data.turnRightInput.Count > 0;
		breakInputIsOkay = record.data.breakInput != null && record.data.breakInput.Count > 0;
	}
	
	public void UpdateReader(int frame)
	{
		updateInput(record.data.gasInput, frame, ref currentGoIndex);
		updateInput(record.data.breakInput, frame, ref currentBreakIndex);
		updateInput(record.data.turnLeftInput, frame, ref currentLeftIndex);
		updateInput(record.data.turnRightInput, frame, ref currentRightIndex);
		
		if (gasInputIsOkay)
		{
			IsGo = frame == record.data.gasInput[currentGoIndex].f;
		}
		
		if (turnLeftInputIsOkay)
		{
			IsLeft = frame == record.data.turnLeftInput[currentLeftIndex].f;
		}
		
		if (turnRightInputIsOkay)
		{
			IsRight = frame == record.data.turnRightInput[currentRightIndex].f;
		}
			
		if (breakInputIsOkay)
		{
			IsBreak = frame == record.data.breakInput[currentBreakIndex].f;
		}
	}
	
	/// <summary>
	/// Moves index to the first entry whose frame is not below the given frame, or stops at the
	/// last entry. For example, with frames [3,4,9] and frame 5, index goes from 1 to 2, and the
	/// flag is false because 9 is not 5.
	/// </summary>
	void updateInput(List<InputRecord> rec, int frame, ref int index)
	{
		if (rec == null || rec.Count == 0)
			return;
			
		while (frame > rec[index].f)
		{
			if (index < rec.Count - 1)
			{
				index++;
			}
			else
			{
				break;
			}		
		}
	}
}
