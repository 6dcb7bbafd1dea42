/*
 * Drives a ladder sight from the scope's zero setting: the ladder's local X angle is set to the
 * LadderRots entry at ZeroDistanceIndex at start and whenever Update sees the index change; an
 * index outside the list leaves the ladder as is.
 */
using FistVR;
using System.Collections.Generic;
using UnityEngine;

public class PIPScopeControllerLadder : PIPScopeController
{
	[Header("Ladder Sight")]
	public Transform Ladder;
	public List<float> LadderRots;

	private int _lastZeroDistanceIndex = -1;

	public override void Start()
	{
		base.Start();
		UpdateLadderSight();
		_lastZeroDistanceIndex = ZeroDistanceIndex;
	}

	private void Update()
	{
		if (ZeroDistanceIndex != _lastZeroDistanceIndex)
		{
			UpdateLadderSight();
			_lastZeroDistanceIndex = ZeroDistanceIndex;
		}
	}

	private void UpdateLadderSight()
	{
		if (Ladder != null && LadderRots != null && ZeroDistanceIndex >= 0 && ZeroDistanceIndex < LadderRots.Count)
		{
			Ladder.localEulerAngles = new Vector3(LadderRots[ZeroDistanceIndex], 0f, 0f);
		}
	}
}
