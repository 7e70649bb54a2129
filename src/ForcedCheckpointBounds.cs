/*
 * Pairs a world-space box with the checkpoint forced on grid nodes inside it.
 */
using System;
using UnityEngine;

[Serializable]
public class ForcedCheckpointBounds
{
	public Bounds AreaOfEffect;

	public Checkpoint ForcedCheckpoint;

	public ForcedCheckpointBounds(Vector2 pos, Vector2 size, Checkpoint checkpoint)
	{
		// Size is made absolute, so (-4, 2) becomes (4, 2).
		AreaOfEffect = new Bounds(pos, new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)));
		ForcedCheckpoint = checkpoint;
	}
}
