/*
 * Tracks the player's grid edges and gives them a weight modifier. GetCurrentEdges returns the
 * cached edges while _updateInterval has not passed since _lastUpdateTime, and recomputes them
 * otherwise. UpdateClient also recomputes when the player has moved far enough from the last
 * recorded position.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerGridTransform : GridTransformComponent
{

    protected Vector2 _lastPosition;
    protected float _distanceMovedToUpdateEdges;

    public override List<Edge> GetCurrentEdges()
    {
        if(Time.time - _lastUpdateTime < _updateInterval)
        {
            return _currentEdges;
        }

        UpdateEdgeModifier();
        
        return _currentEdges;

    }

    protected override void UpdateClient()
    {
        base.UpdateClient();

        // The distance is measured in 2D. For example, moving from (0,0) to (3,4) gives 5, which
        // triggers a recompute if the threshold is below 5.
        if((((Vector2)transform.position) - _lastPosition).magnitude > _distanceMovedToUpdateEdges)
        {
            UpdateEdgeModifier();
        }
    }

    protected void UpdateEdgeModifier()
    {
        _lastUpdateTime = 0;
        _lastPosition = transform.position;

        //Unmodify the last edges
        foreach(var lastEdges in _currentEdges)
        {
            //Follow default edge behaviors
            lastEdges.Modifier = EdgeModifierType.None;
        }

        //reevaluate the current node
        base.GetCurrentEdges();

        foreach (var newEdges in _currentEdges)
        {
            //Add extra weight to these edges to prioritize them
            newEdges.Modifier = EdgeModifierType.Weight;
        }
    }
}
