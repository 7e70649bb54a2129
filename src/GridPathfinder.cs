/*
 * Finds routes over a graph of directed edges by a best-first search. Each entry point resets the
 * shared state, costs its start edges, seeds the cheapest and hands it to DoPathfindingLoop, which
 * opens the edges leaving the node just reached and then takes the cheapest open edge. Reached
 * nodes map to PathStep chains in _paths, which unwind into the returned edge list. The validation
 * and cost delegates set the goal: reaching target edges, passing near a position, using up a cost
 * budget, or running out of edges to flee along. All state is static, so searches must not
 * overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public static class GridPathfinder
{
    /// <summary>
    /// A link in a chain back towards a start edge. PathCost is copied from the edge's cost when
    /// the step is made, so later changes to Edge.Cost do not alter it.
    /// </summary>
    private class PathStep
    {
        public Edge Edge;
        public PathStep PreviousStep;
        public float PathCost;


        public PathStep(Edge edge, float pathCost, PathStep previousStep = null)
        {
            Edge = edge;
            PathCost = pathCost;
            PreviousStep = previousStep;
        }


        /// <summary>
        /// Reuses the caller's list when one is given, clearing it first, so the list ends up
        /// holding exactly this chain.
        /// </summary>
        public void GetPath(ref List<Edge> path)
        {
            if (path == null)
                path = new List<Edge>();
            else
                path.Clear();
            AppendPathStep(ref path);
        }


        private void AppendPathStep(ref List<Edge> path)
        {
            // Recursing to the predecessor before adding puts the first step's edge at index 0 and
            // this step's edge last; a chain recurses once per step.
            if (PreviousStep != null)
                PreviousStep.AppendPathStep(ref path);
            path.Add(Edge);
        }
    }

    /// <summary>
    /// Default cap on loop iterations. Callers may pass 50 or -1 instead, and any value of 0 or
    /// below removes the cap.
    /// </summary>
    private const int MAX_LOOP_COUNT = 200;
    /// <summary>
    /// Holds the edges waiting to be expanded, the edges already taken, and the step recorded for
    /// each reached end node; ClearPreviousInformation empties them at the start of every search.
    /// </summary>
    private static HashSet<Edge> _openList = new HashSet<Edge>();
    private static HashSet<Edge> _closedList = new HashSet<Edge>();
    /// <summary>
    /// Keyed by the node an edge ends at, compared with NodeEqualityComparer. Inside the loop a
    /// node gets its step only once, because open edges into nodes already in this map are pruned
    /// before selection.
    /// </summary>
    private static Dictionary<Node, PathStep> _paths = new Dictionary<Node, PathStep>(new NodeEqualityComparer());

    /// <summary>
    /// Target edges for DoFoundTargetValidation, and the current start edges, which the loop treats
    /// as roots. These may be the very lists the entry points pass in, and those lists are then
    /// edited in place.
    /// </summary>
    private static List<Edge> _currentTargetEdges = new List<Edge>();
    private static List<Edge> _currentEdges = new List<Edge>();
    private static EdgeTypeWeightDictionary _edgeTypeWeights = new EdgeTypeWeightDictionary();

    /// <summary>
    /// _targetPos feeds the position test, and _maxCost feeds DoMaxCostValidation.
    /// </summary>
    private static Vector2 _targetPos = Vector2.zero;
    private static float _maxCost = 0;
    private static float _minCost = 0;


    /// <summary>
    /// Leaves the current edge lists, the weights and _targetPos untouched; the entry points and
    /// InitializePathfinderVariables set those.
    /// </summary>
    private static void ClearPreviousInformation()
    {
        _openList.Clear();
        _closedList.Clear();
        _paths.Clear();
    }


    public static bool GetPath(Vector2 startPos, Vector2 endPos, EdgeTypeWeightDictionary edgeTypeWeights,
        ref List<Edge> path, bool ignoreObstructed = false, bool unlimitedLoops = false)
    {
        // Target edges are gathered first. Both calls write into the shared lists, and when no
        // edge lies at startPos, the edges leading into the nearest node serve as start edges.
        GridManager.GetEdges(endPos, ref _currentTargetEdges, EdgeType.Walk_All);
        GridManager.GetEdges(startPos, ref _currentEdges, EdgeType.Walk_All);
        if (_currentEdges.Count == 0)
            _currentEdges.AddRange(GridManager.GetClosestNode(startPos).GetEdgesTowardsNode());
        return GetPathToTarget(_currentEdges, startPos, _currentTargetEdges, endPos, edgeTypeWeights, ref path,
            DoFoundTargetValidation, CalculateEdgeCost, ignoreObstructed, unlimitedLoops);
    }


    public static bool GetPath(GridTransformComponent startTransform, GridTransformComponent endTransform,
        EdgeTypeWeightDictionary edgeTypeWeights, ref List<Edge> path, bool ignoreObstructed = false,
        bool unlimitedLoops = false)
    {
        // Both lists are copies, so the edits GetPathToTarget makes touch only the copies.
        var startEdges = new List<Edge>(startTransform.GetCurrentEdges());
        var targetEdges = new List<Edge>(endTransform.GetCurrentEdges());
        return GetPathToTarget(startEdges, startTransform.transform.position, targetEdges, endTransform.transform.position,
            edgeTypeWeights, ref path, DoFoundTargetValidation, CalculateEdgeCost, ignoreObstructed, unlimitedLoops);
    }


    public static bool GetPath(GridTransformComponent startTransform, Vector2 endPos,
        EdgeTypeWeightDictionary edgeTypeWeights, ref List<Edge> path, bool ignoreObstructed = false,
        bool unlimitedLoops = false)
    {
        GridManager.GetEdges(endPos, ref _currentTargetEdges, EdgeType.Walk_All);
        return GetPathToTarget(new List<Edge>(startTransform.GetCurrentEdges()), startTransform.transform.position, _currentTargetEdges, endPos,
            edgeTypeWeights, ref path, DoFoundTargetValidation, CalculateEdgeCost, ignoreObstructed, unlimitedLoops);
    }


    public static bool GetPathToTarget(List<Edge> startEdges, Vector2 startPos, List<Edge> targetEdges, Vector2 endPos,
        EdgeTypeWeightDictionary edgeTypeWeights, ref List<Edge> path, Func<Edge, Edge> validation,
        Func<Edge, Edge, float> costCalculation, bool ignoreObstructed = false, bool unlimitedLoops = false)
    {
        if (!InitializePathfinderVariables(ref startEdges, startPos, edgeTypeWeights))
            return false;

        // Drops targets the weights forbid. The list is edited in place, and i steps back after
        // each removal so the element shifted into that slot is not skipped.
        for (var i = 0; i < targetEdges.Count; i++)
            if (!edgeTypeWeights.CanUse(targetEdges[i].Type))
            {
                targetEdges.RemoveAt(i);
                i--;
            }

        if (targetEdges == null || targetEdges.Count <= 0)
        {
            DebugLogWarning("Failed to find any target edges");
            return false;
        }

        // The loop's validation reads these fields, and _currentEdges tells it which edges are
        // roots with no predecessor.
        if (_currentTargetEdges != targetEdges)
            _currentTargetEdges = targetEdges;

        if (_currentEdges != startEdges)
            _currentEdges = startEdges;

        // When the first two start edges are both targets, the start already lies on the target.
        // If any start edge is a walk edge, the route is returned at once without a search.
        if (startEdges.Count > 1 && targetEdges.Contains(startEdges[0]) && targetEdges.Contains(startEdges[1]))
        {
            if (startEdges.Any(edge => GridManager.IsWalkEdge(edge.Type)))
            {
                var walableEdge = startEdges[0];

                // Both values are squared distances to edge 0's end node. If the end point is
                // nearer to it than the start, edge 0 is the route; otherwise edge 1 is. Example:
                // endDist 1 and startDist 4 pick edge 0 with Cost 1, while endDist 9 and startDist
                // 4 pick edge 1 with Cost 4.
                var endDist = Vector2.SqrMagnitude(endPos - walableEdge.EndNode.Position);
                var startDist = Vector2.SqrMagnitude(startPos - walableEdge.EndNode.Position);

                if (endDist < startDist)
                {
                    startEdges[0].Cost = endDist;

                    _paths[startEdges[0].EndNode] = new PathStep(startEdges[0], startEdges[0].Cost);

                    _paths[startEdges[0].EndNode].GetPath(ref path);
                    return true;
                }

                startEdges[1].Cost = startDist;

                _paths[startEdges[1].EndNode] = new PathStep(startEdges[1], startEdges[1].Cost);

                _paths[startEdges[1].EndNode].GetPath(ref path);
                return true;
            }
        }


        // From here a full search runs. Each start edge costs its weighted straight distance from
        // startPos, and the cheapest becomes the seed.
        _targetPos = endPos;
        Edge cheapestEdge = null;

        foreach (var startEdge in startEdges)
            if (startEdge)
            {
                // A type missing from the weights counts with weight 1 here.
                startEdge.Cost = CalculateCost(startEdge, startPos,
                    edgeTypeWeights.ContainsKey(startEdge.Type) ? edgeTypeWeights[startEdge.Type] : 1f);
                _openList.Add(startEdge);

                if (cheapestEdge == null || cheapestEdge.Cost > startEdge.Cost)
                    cheapestEdge = startEdge;
            }

        // Only the seed gets a root step. The other start edges stay open and get their own steps
        // if the loop selects them.
        _paths[cheapestEdge.EndNode] = new PathStep(cheapestEdge, cheapestEdge.Cost);

        // If a start edge is already a target, the route is read from whichever of its nodes has a
        // step, or is that edge alone.
        var alreadyAtPosition = _openList.FirstOrDefault(edge => _currentTargetEdges.Contains(edge));

        if (alreadyAtPosition != null)
        {
            if (_paths.ContainsKey(alreadyAtPosition.StartNode))
                _paths[alreadyAtPosition.StartNode].GetPath(ref path);
            else if (_paths.ContainsKey(alreadyAtPosition.EndNode))
                _paths[alreadyAtPosition.EndNode].GetPath(ref path);

            if (path.Count <= 0)
                path.Add(alreadyAtPosition);
            return true;
        }

        // The seed is closed and its one-edge path is written before the loop. unlimitedLoops
        // passes -1, which removes the loop's cap.
        _closedList.Add(cheapestEdge);
        _paths[cheapestEdge.EndNode].GetPath(ref path);
        var loopCount = unlimitedLoops ? -1 : MAX_LOOP_COUNT;
        return DoPathfindingLoop(cheapestEdge, ref path, validation, costCalculation, ignoreObstructed, loopCount);
    }


    public static bool GetRandomPath(Vector2 startPos, float minCost, float maxCost,
        EdgeTypeWeightDictionary edgeTypeWeights, ref List<Edge> path, EdgeType targetEdgeType)
    {
        GridManager.GetEdges(startPos, ref _currentEdges, EdgeType.Walk_All);
        return GetRandomPath(_currentEdges, startPos, minCost, maxCost, edgeTypeWeights, ref path,
            DoMaxCostValidation, CalculateEdgeCost, false, targetEdgeType);
    }


    public static bool GetRandomPath(List<Edge> startEdges, Vector2 startPos, float minCost, float maxCost,
        EdgeTypeWeightDictionary edgeTypeWeights, ref List<Edge> path, EdgeType targetEdgeType)
    {
        return GetRandomPath(startEdges, startPos, minCost, maxCost, edgeTypeWeights, ref path,
            DoMaxCostValidation, CalculateEdgeCost, false, targetEdgeType);
    }


    public static bool GetRandomPath(List<Edge> startEdges, Vector2 startPos, float minCost, float maxCost,
        EdgeTypeWeightDictionary edgeTypeWeights, ref List<Edge> path, Func<Edge, Edge> validation,
        Func<Edge, Edge, float> costCalculation, bool ignoreObstructed = false,
        EdgeType targetEdgeType = EdgeType.Walk_All)
    {
        if (!InitializePathfinderVariables(ref startEdges, startPos, edgeTypeWeights))
            return false;

        // Only _maxCost is read during the search; minCost filters the results afterwards.
        _maxCost = maxCost;
        _minCost = minCost;

        Edge cheapestEdge = null;

        foreach (var edge in startEdges)
        {
            // Start edges cost their plain distance to startPos, without any type weight.
            edge.Cost = Vector2.Distance(edge.EndNode.Position, startPos);
            _openList.Add(edge);

            if (cheapestEdge == null || cheapestEdge.Cost > edge.Cost)
                cheapestEdge = edge;
        }

        _paths[cheapestEdge.EndNode] = new PathStep(cheapestEdge, cheapestEdge.Cost);

        // The loop's result is ignored. With DoMaxCostValidation, it stops once no open edge can
        // stay under maxCost, and the routes are then read from every step it recorded.
        DoPathfindingLoop(cheapestEdge, ref path, validation, costCalculation, ignoreObstructed, MAX_LOOP_COUNT);

        var possiblePaths = new List<PathStep>();

        // A step qualifies if its edge type matches, it is not a root, its cost exceeds minCost,
        // and it is either under maxCost or the first step to cross it. Example with minCost 2 and
        // maxCost 10: cost 12 after a step of 8 qualifies, cost 12 after 11 does not, and a cost
        // of exactly 10 never does.
        foreach (var pathValue in _paths.Values)
            if (GridManager.CompareEdgeType(pathValue.Edge.Type, targetEdgeType) && pathValue.PreviousStep != null &&
                pathValue.PathCost > minCost)
                if (pathValue.PathCost < maxCost
                    || pathValue.PathCost > maxCost && pathValue.PreviousStep.PathCost < maxCost)
                    possiblePaths.Add(pathValue);

        // Integer Random.Range excludes its upper bound, so the index is valid; it is used only
        // when the list is not empty.
        var chosenPath = Random.Range(0, possiblePaths.Count);

        if (possiblePaths.Count > 0)
        {
            possiblePaths[chosenPath].GetPath(ref path);
            return true;
        }

        return false;
    }


    public static bool GetEdgesFromPosition(ref List<Edge> edges, Vector2 endPos,
        EdgeTypeWeightDictionary edgeTypeWeights, bool ignoreObstructed = true)
    {
        return GetEdgesFromPosition(ref edges, endPos, edgeTypeWeights,
            DoFoundTargetPositionValidation, CalculateEdgeCost, ignoreObstructed);
    }


    public static bool GetEdgesFromPosition(ref List<Edge> edges, Vector2 endPos, EdgeTypeWeightDictionary edgeTypeWeights,
        Func<Edge, Edge> validation, Func<Edge, Edge, float> costCalculation, bool ignoreObstructed = true)
    {
        // edges is both the start set and the result. Since no start position is given, an empty
        // list is filled from the node closest to the origin.
        if (!InitializePathfinderVariables(ref edges, Vector2.zero, edgeTypeWeights))
            return false;
        _targetPos = endPos;
        Edge cheapestEdge = null;
        foreach (var edge in edges)
        {
            // With no predecessor, each start edge costs its length times its weight.
            edge.Cost = CalculateEdgeCost(edge, null);
            _openList.Add(edge);

            if (cheapestEdge == null || cheapestEdge.Cost > edge.Cost)
                cheapestEdge = edge;
        }

        _closedList.Add(cheapestEdge);
        var path = new List<Edge>();
        _paths[cheapestEdge.EndNode] = new PathStep(cheapestEdge, cheapestEdge.Cost);
        _paths[cheapestEdge.EndNode].GetPath(ref path);

        // The loop runs at most 50 iterations. DoFoundTargetPositionValidation returns the edge
        // just taken, so the last edge of path is the one passing near endPos.
        if (DoPathfindingLoop(cheapestEdge, ref path, validation, costCalculation, ignoreObstructed, 50))
        {
            edges.Clear();
            var targetEdge = path[path.Count - 1];
            edges.Add(targetEdge);
            // The result holds that edge and, when one exists, its reverse.
            var reverseEdge = GridManager.GetReverseEdge(targetEdge);
            if (reverseEdge)
                edges.Add(reverseEdge);
            return true;
        }

        return false;
    }


    public static bool GetFleePath(Vector2 startPos, EdgeTypeWeightDictionary edgeTypeWeights, ref List<Edge> path,
        EdgeType targetEdgeType)
    {
        GridManager.GetEdges(startPos, ref _currentEdges, EdgeType.Walk_All);
        return GetFleePath(ref _currentEdges, startPos, edgeTypeWeights, ref path, FurthestCostValidation,
            CalculateCostToTargetReverse, false, targetEdgeType);
    }


    public static bool GetFleePath(List<Edge> startEdges, Vector2 startPos, EdgeTypeWeightDictionary edgeTypeWeights,
        ref List<Edge> path, EdgeType targetEdgeType)
    {
        return GetFleePath(ref startEdges, startPos, edgeTypeWeights, ref path, FurthestCostValidation,
            CalculateCostToTargetReverse, false, targetEdgeType);
    }


    /// <summary>
    /// Flee costs are negative and grow more negative with distance, so the loop expands the nearest
    /// edges first and ends on the farthest, once nothing is left to open.
    /// </summary>
    public static bool GetFleePath(ref List<Edge> startEdges, Vector2 startPos,
        EdgeTypeWeightDictionary edgeTypeWeights, ref List<Edge> path, Func<Edge, Edge> validation,
        Func<Edge, Edge, float> costCalculation, bool ignoreObstructed = false, EdgeType targetEdgeType = EdgeType.Walk_All)
    {
        if (!InitializePathfinderVariables(ref startEdges, startPos, edgeTypeWeights))
            return false;
        Edge cheapestEdge = null;

        foreach (var edge in startEdges)
        {
            // Start edges get positive costs, which the loop's selection ranks ahead of every
            // negative cost from CalculateCostToTargetReverse.
            edge.Cost = Vector2.Distance(edge.EndNode.Position, startPos);
            _openList.Add(edge);

            if (cheapestEdge == null || cheapestEdge.Cost > edge.Cost)
                cheapestEdge = edge;
        }

        _paths[cheapestEdge.EndNode] = new PathStep(cheapestEdge, cheapestEdge.Cost);

        return DoPathfindingLoop(cheapestEdge, ref path, validation, costCalculation, ignoreObstructed, MAX_LOOP_COUNT);
    }


    /// <summary>
    /// Expands the edge just taken, asks validation whether it ends the search, and otherwise picks
    /// the next open edge and records a PathStep for it. Returns true only through validation, with
    /// path ending in the found edge.
    /// </summary>
    private static bool DoPathfindingLoop(Edge cheapestEdge, ref List<Edge> path, Func<Edge, Edge> validation,
        Func<Edge, Edge, float> costCalculation, bool ignoreObstructed = false, int maxLoopCount = MAX_LOOP_COUNT)
    {
        var emptyList = new HashSet<Edge>();
        var loopCount = 0;
        do
        {
            loopCount++;
            // A maxLoopCount of 0 or below removes the cap. Example: with 200, the 201st pass
            // returns false.
            if (maxLoopCount > 0 && loopCount > maxLoopCount)
            {
                DebugLogWarning("Loop count exceeded for pathfinding");
                return false;
            }

            _openList.Remove(cheapestEdge);
            var addPaths = cheapestEdge;
            cheapestEdge = null;
            // validation receives the edge just taken; a non-null result is the edge to append to
            // the route.
            var targetEdge = validation(addPaths);
            if (targetEdge != null)
            {
                // The route leads to the target's start node if that node has a step, and
                // otherwise to its end node. If neither has one, path keeps its current content
                // and only gains the target.
                if (_paths.TryGetValue(targetEdge.StartNode, out var startStep))
                    startStep.GetPath(ref path);
                else if (_paths.TryGetValue(targetEdge.EndNode, out var endStep))
                    endStep.GetPath(ref path);

                // A target edge leaving the node just reached was never opened, so it gets its cost here.
                if (targetEdge.StartNode == addPaths.EndNode)
                    targetEdge.Cost = costCalculation(targetEdge, addPaths);
                path.Add(targetEdge);
                return true;
            }

            if (addPaths && addPaths.EndNode)
            {
                // Nothing is opened past a Block edge except on the first pass, so a seed that is
                // a Block edge still expands.
                if (addPaths.Modifier != EdgeModifierType.Block || loopCount <= 1)
                {
                    var edges = addPaths.EndNode.GetUsableEdges();
                    foreach (var prospectiveEdge in edges)
                        if (CanOpen(prospectiveEdge, ignoreObstructed))
                        {
                            prospectiveEdge.Cost =
                                costCalculation(prospectiveEdge, addPaths);
                            _openList.Add(prospectiveEdge);
                        }
                }
            }

            if (_openList.Count == 0)
            {
                DebugLogWarning("No edges left in openList, did not find the target");
                return false;
            }

            var cheapestCost = 0f;
            emptyList.Clear();

            // Pruning: null edges, edges in an active zone with a multiplier of 0 or less, types
            // without a positive weight, and edges into nodes that already have a step are all
            // collected and dropped after the scan.
            foreach (var edge in _openList)
                if (edge == null || (edge.WeightMultiplierZone && edge.WeightMultiplierZone.Active &&
                                     edge.WeightMultiplierZone.Multiplier <= 0f) ||
                    (!_edgeTypeWeights.TryGetValue(edge.Type, out var typeWeight) || typeWeight <= 0f ||
                     (_paths.ContainsKey(edge.EndNode))))
                {
                    emptyList.Add(edge);
                }
                else
                {
                    // Edges leaving the node just reached are recosted through it and keep the
                    // lower of the two costs.
                    if (addPaths.EndNode == edge.StartNode)
                    {
                        var cost = costCalculation(edge, addPaths);
                        if (cost < edge.Cost)
                            edge.Cost = cost;
                    }

                    var edgeCost = edge.Cost;

                    // Any positive cost beats any negative one, smaller positives win, and
                    // negatives closer to zero win, so flee costs are taken from the smallest
                    // magnitude outward. Example: open costs -1, 3 and -5 select 3; with only -1
                    // and -5 left, -1 is selected.
                    if (cheapestEdge == null || ((cheapestCost < 0 && edgeCost > 0)
                                                 || (cheapestCost > 0 && edgeCost > 0 && cheapestCost > edgeCost)
                                                 || (cheapestCost < 0 && edgeCost < 0 && cheapestCost < edgeCost)))
                    {
                        cheapestCost = edgeCost;
                        cheapestEdge = edge;
                    }
                    else if (cheapestCost == edgeCost && edge.StartNode == addPaths.EndNode)
                    {
                        cheapestCost = edgeCost;
                        cheapestEdge = edge;
                    }
                }

            _openList.ExceptWith(emptyList);
            if (cheapestEdge == null)
            {
                DebugLog("No cheapestEdge found!");
                return false;
            }

            PathStep previousStep = null;

            // Start edges become roots with no predecessor. Any other edge links to the step of
            // its start node, or to none if that node has no step.
            if (!_currentEdges.Contains(cheapestEdge))
                _paths.TryGetValue(cheapestEdge.StartNode, out previousStep);
            _paths[cheapestEdge.EndNode] = new PathStep(cheapestEdge, cheapestEdge.Cost, previousStep);

            _closedList.Add(cheapestEdge);
        } while (_openList.Count > 0);

        if (_openList.Count == 0)
            DebugLogWarning("Did not find target, loop simply ended because there were no points in openList left");
        return false;
    }


    /// <summary>
    /// Whether the loop opens this edge from the node just reached; the obstruction check updates
    /// the edge.
    /// </summary>
    private static bool CanOpen(Edge prospectiveEdge, bool ignoreObstructed)
    {
        // The obstruction check runs only for edges that pass the set lookups before it, and never
        // when ignoreObstructed is true.
        return prospectiveEdge
               && prospectiveEdge.Valid
               && prospectiveEdge.Modifier != EdgeModifierType.Stop
               && (!_paths.ContainsKey(prospectiveEdge.EndNode))
               && !_openList.Contains(prospectiveEdge)
               && !_closedList.Contains(prospectiveEdge)
               && (ignoreObstructed || prospectiveEdge.UpdateObstructedEdge())
               && !Mathf.Approximately(_edgeTypeWeights[prospectiveEdge.Type], 0);
    }


    /// <summary>
    /// Resets the search state and makes sure there are start edges; the ref lets a null caller
    /// list be replaced and an empty one filled.
    /// </summary>
    private static bool InitializePathfinderVariables(ref List<Edge> startEdges, Vector2 startPos,
        EdgeTypeWeightDictionary edgeTypeWeights)
    {
        ClearPreviousInformation();

        if (startEdges == null)
            startEdges = new List<Edge>();

        if (startEdges.Count <= 0)
        {
            // Fallback start: the edges leading into the node nearest startPos. Each must pass the
            // position test against the current _targetPos, or the search is refused.
            var closestNode = GridManager.GetClosestNode(startPos);
            if (closestNode != null)
                startEdges.AddRange(closestNode.GetEdgesTowardsNode());

            foreach (var edge in startEdges)
                if (DoFoundTargetPositionValidation(edge) == null)
                    return false;

            if (startEdges == null || startEdges.Count <= 0)
                return false;
        }

        if (_edgeTypeWeights != edgeTypeWeights)
            _edgeTypeWeights = edgeTypeWeights;
        if (_currentEdges != startEdges)
            _currentEdges = startEdges;
        return true;
    }


    /// <summary>
    /// Weighted straight-line distance from startPos to the edge's end node. Example: distance 3
    /// and weight 2 give 6.
    /// </summary>
    private static float CalculateCost(Edge edge, Vector2 startPos, float weight)
    {
        return Vector2.Distance(startPos, edge.EndNode.Position) * weight;
    }

    private static float CalculateHeuristicCost(Edge edge)
    {
        return (edge.EndNode.Position - _targetPos).magnitude;
    }

    /// <summary>
    /// Running cost: the predecessor's cost plus the edge length times the type weight, scaled by
    /// an active zone's multiplier. Example: predecessor 4, length 2, type weight 1.5 and
    /// multiplier 2 give 4 + 2 × 3 = 10.
    /// </summary>
    private static float CalculateEdgeCost(Edge edge, Edge connectedEdge)
    {
        var multiplier = (edge.WeightMultiplierZone && edge.WeightMultiplierZone.Active)
            ? edge.WeightMultiplierZone.Multiplier
            : 1f;
        var weight = _edgeTypeWeights[edge.Type] * multiplier;
        // A Weight modifier adds the enum's integer value to the weight.
        if (edge.Modifier == EdgeModifierType.Weight)
            weight += (int) edge.Modifier;
        var startCost = connectedEdge != null ? connectedEdge.Cost : 0;
        var edgeDistance = edge.Distance;
        return startCost + edgeDistance * weight;
    }

    /// <summary>
    /// Example: after a start edge costing 3, an edge whose own cost is 2 gets -5, and a following
    /// edge of own cost 1 gets -6.
    /// </summary>
    private static float CalculateCostToTargetReverse(Edge edge, Edge connectedEdge)
    {
        // The start edges' costs are positive distances, the later ones negative running totals.
        return -CalculateEdgeCost(edge, null) - (connectedEdge != null ? Mathf.Abs(connectedEdge.Cost) : 0);
    }


    /// <summary>
    /// Returns the first usable edge out of prevEdge's end node that is a target; the loop then
    /// appends it to the route.
    /// </summary>
    private static Edge DoFoundTargetValidation(Edge prevEdge)
    {
        foreach (var edge in prevEdge.EndNode.GetUsableEdges())
            if (_currentTargetEdges.Contains(edge))
                return edge;

        return null;
    }

    private static Edge DoFoundTargetPositionValidation(Edge prevEdge)
    {
        // Only walk edges can match a position.
        if (!GridManager.IsWalkEdge(prevEdge.Type))
            return null;

        // The target is lifted by the grid's Offset. It must then lie within 0.4 of the edge's
        // line, where the cross product with the unit direction gives that distance, and between
        // the edge's endpoints in x, ends included.
        var pos = _targetPos + Vector2.up * GridManager.Instance.GenerationSettings.Offset;
        var start = prevEdge.StartNode.Position;
        var end = prevEdge.EndNode.Position;
        var vec1 = pos - start;
        var prevEdgeDirection = (start - end).normalized;


        // Example with an Offset of 0.2: for an edge from (0,0) to (4,0), a target at (2,0.1)
        // becomes (2,0.3), which is 0.3 from the line and matches; a target at (2,0.3) lies 0.5
        // away and does not.
        if (Mathf.Abs(Mathf.Abs(prevEdgeDirection.y * vec1.x - prevEdgeDirection.x * vec1.y)) < 0.4f)
        {
            // The x range test depends on which endpoint lies further right.
            if (start.x > end.x)
            {
                if (pos.x < end.x || pos.x > start.x)
                    return null;
                return prevEdge;
            }

            if (pos.x < start.x || pos.x > end.x)
                return null;
            return prevEdge;
        }

        return null;
    }

    /// <summary>
    /// Keeps the search going while any open edge costs less than _maxCost or starts at a node
    /// whose step is under it. Once none does, it returns an edge from the closed list, or null
    /// when that list is empty.
    /// </summary>
    private static Edge DoMaxCostValidation(Edge prevEdge)
    {
        return _openList.FirstOrDefault(edge => edge.Cost < _maxCost
                                                || (_paths.ContainsKey(edge.StartNode) &&
                                                    _paths[edge.StartNode].PathCost < _maxCost)) == null
            ? _closedList.LastOrDefault()
            : null;
    }

    /// <summary>
    /// Never ends the search early; the edge just taken from the open list is returned only once
    /// nothing is left to open, neither in the open list nor from its end node by the loop's own
    /// test (obstruction checked; nothing past a Block edge).
    /// </summary>
    public static Edge FurthestCostValidation(Edge prevEdge)
    {
        return _openList.Count > 0 || prevEdge.Modifier != EdgeModifierType.Block && prevEdge.EndNode.GetUsableEdges().Any(edge => CanOpen(edge, false)) ? null : prevEdge;
    }

    /// <summary>
    /// Adds the last edge's cost to the straight distance from its end node to targetposition; path
    /// must hold at least one edge.
    /// </summary>
    public static float CalculatePathCost(List<Edge> path, Vector2 targetposition)
    {
        var totalCost = path[path.Count - 1].Cost + (path[path.Count - 1].EndNode.Position - targetposition).magnitude;
        return totalCost;
    }


    private static void DebugLog(string message)
    {
    }

    private static void DebugLogWarning(string message)
    {
    }


    /// <summary>
    /// Clears the shared collections, including the current start and target lists; the weights and
    /// _targetPos keep their values.
    /// </summary>
    public static void ResetReferences()
    {
        if (_openList != null)
            _openList.Clear();
        if (_closedList != null)
            _closedList.Clear();
        if (_paths != null)
            _paths.Clear();
        if (_currentTargetEdges != null)
            _currentTargetEdges.Clear();
        if (_currentEdges != null)
            _currentEdges.Clear();
    }
}
