using FistVR;
using UnityEngine;

public class LandmineFuse : FVRPhysicalObject
{
	[Header("Fuse Identity")]
	public string FuseID = "TM62";

	[HideInInspector] public Landmine TargetMine;
	[HideInInspector] public bool IsInserted;

	/// <summary>
	/// Always interactable, so it can be grabbed out of the socket while parented.
	/// </summary>
	public override bool IsInteractable()
	{
		return true;
	}

	public void OnInserted(Landmine mine)
	{
		TargetMine = mine;
		IsInserted = true;
	}

	public void OnRemoved()
	{
		TargetMine = null;
		IsInserted = false;
	}

	public override void BeginInteraction(FVRViveHand hand)
	{
		// If being pulled out by hand, tell the mine to release it safely
		if (IsInserted && TargetMine != null)
		{
			// Released before base.BeginInteraction, so the fuse has its rigidbody back before the
			// hand takes it.
			TargetMine.ReleaseFuse();
		}
		base.BeginInteraction(hand);
	}
}
