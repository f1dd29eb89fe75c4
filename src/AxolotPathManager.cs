/*
 * Spawns wandering axolots on the city map and feeds them paths from an A* search over a grid of
 * per-cell movement costs. Start builds the cost grid and runs onMapReady now or after the next
 * map rebuild, depending on whether the game is initialized. onMapReady stamps existing city
 * buildings into the grid, listens for new entities and spawns male and female axolots counted
 * from the townhall level. Architect-mode begin and done events bracket a building move so the
 * grid can drop the old footprint and stamp the new one. Each frame, Update gives at most one idle
 * axolot a new path to a random cell.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using BrareLix.Model;
using BrareLix.Controller;

public class AxolotPathManager : MonoBehaviour
{
    /// <summary>
    /// Movement cost per cell, indexed [i, j] and one larger than the map on each axis. Open ground
    /// is 1, building borders add 1 per overlapping building, and building interiors hold 1000.
    /// FindPath reads it as the price of stepping onto a cell.
    /// </summary>
    private int[,] pathFindingMap;
    private List<AxolotMover> Axolots = new List<AxolotMover>();
    private MapView _mapView;
    private PlayerData _playerData;
    private MapController _mapController;
    private EntityDefinitionController _gameDefController;
    /// <summary>
    /// Building being moved in architect mode and its coordinates when the move began; both are set
    /// only for city-map entities.
    /// </summary>
    private PlayerEntity _movingEntity;
    private int2 _movingEntityCoord;

    private void Start()
    {
        _mapView = SingletonMonoBehaviour<MapView>.Instance;
        // Every cell starts at the default cost of 1.
        this.pathFindingMap = this.Create2DimensionIntArray(this._mapView.BuildingMap.NumberOfCaseI + 1, this._mapView.BuildingMap.NumberOfCaseJ + 1);
        _mapView.OnArchitectModeBegin += onMoveStart;
        _mapView.OnArchitectModeDone += onMoveDone;
        // The controllers read in onMapReady are not ready before initialization, so setup waits
        // for the next map rebuild.
        if (!GameController.IsInitialized)
        {
            _mapView.OnMapRebuilt += this.onMapReady;
        }
        else
        {
            this.onMapReady();
        }
    }

    private void OnDestroy()
    {
        if (_mapView != null)
        {
            _mapView.OnArchitectModeBegin -= onMoveStart;
            _mapView.OnArchitectModeDone -= onMoveDone;
            _mapView.OnMapRebuilt -= onMapReady;
        }
        // _mapController is only set once onMapReady has run.
        if (_mapController != null)
        {
            _mapController.OnEntityCreated -= OnEntityCreated;
        }
    }

    private void onMoveDone()
    {
        if (_movingEntity != null)
        {
            // Only a real change of position touches the grid. If the building is dropped where it
            // started, _movingEntity stays set until the next onMoveStart replaces it.
            if(this._movingEntityCoord.i != this._movingEntity.coordonates.i
                || this._movingEntityCoord.j != this._movingEntity.coordonates.j)
            {
                EntityDefinitionModel _gameDef = _gameDefController.GetGameDefinition(_movingEntity.gameDefinitionId);
                if(_gameDef == null)
                {
                    return;
                }
                // The old footprint is removed before the new one is stamped, so cells shared by
                // both end up with the new building's values.
                this.removeObstacle(this.pathFindingMap, this._movingEntityCoord, _gameDef.sizeOnMap);
                this.AddObstacle(this.pathFindingMap, this._movingEntity.coordonates, _gameDef.sizeOnMap);
                _movingEntity = null;

                
            }
           
        }
    }



    private void onMoveStart(PlayerEntity pTargetEntity)
    {
        EntityDefinitionModel _gameDef = _gameDefController.GetGameDefinition(pTargetEntity.gameDefinitionId);
        if (_gameDef != null && _gameDef.mapType == MapType.City)
        {
            _movingEntity = pTargetEntity;
            _movingEntityCoord = _movingEntity.coordonates;
        }
        else
        {
            _movingEntity = null;
        }
    }

    private void Update()
    {
        bool calculatedThisFrame = false;
        foreach(AxolotMover axolot in Axolots)
        {
            // At most one path is searched per frame. Because calculatedThisFrame is tested first,
            // once it is set the remaining axolots are not asked HasValidTarget or NextTarget
            // until a later frame. A new path is searched only when both calls report nothing to
            // follow.
            if(!calculatedThisFrame && !axolot.HasValidTarget() && !axolot.NextTarget())
            {
                // The end point is any random cell and is not checked for availability, unlike
                // spawn positions.
                int2 endPoint = this.GetRandomCoord();
                int2 axolotPos = axolot.Position;
                List<int2> path = this.FindPath(axolotPos, endPoint);
                axolot.SetPath(path);
                calculatedThisFrame = true;
            }
        }
    }

    private void onMapReady()
    {
        _playerData = GameController.Instance.PlayerData;
        _mapController = BrareLix.Controller.GameController.Instance.MapController;
        _gameDefController = GameController.Instance.EntityDefinitionController;
        _mapController.OnEntityCreated += OnEntityCreated;
        // Unsubscribing here makes the setup run only once, even if the map is rebuilt again.
        this._mapView.OnMapRebuilt -= onMapReady;
        foreach (PlayerEntity _entity in this._playerData.cityMapData.entitiesOnMap)
        {
            this.AddObstacle(this.pathFindingMap, _entity.coordonates, _gameDefController.GetGameDefinition(_entity.gameDefinitionId).sizeOnMap);
        }

        DataController _dataCtrl = GameController.Instance.DataController;
        GameObject _model = Resources.Load<GameObject>("Axolots/Axolot_M");
        // Each sex gets one axolot plus a count from numberAxolots. For townhall level 6 that is 1
        // + 2 = 3 males and 1 + 1 = 2 females.
        InstantiateAxolots(1 + numberAxolots(_dataCtrl.GetCityEntityLevel(_playerData, "townhall", MapType.City),true), _model);
        _model = Resources.Load<GameObject>("Axolots/Axolot_F");
        InstantiateAxolots(1 + numberAxolots(_dataCtrl.GetCityEntityLevel(_playerData, "townhall", MapType.City), false), _model);


    }

    private int numberAxolots(int pTownHallLevel, bool pIsM)
    {
        if(pIsM)
        {
            // Division and remainder associate left, giving (level/2)/2 + (level/2)%2, which is
            // level/2 halved and rounded up. Level 5 gives 1 + 0 = 1; level 6 and level 7 each
            // give 1 + 1 = 2.
            return pTownHallLevel / 2 / 2 + pTownHallLevel/2 % 2;
        }
        // Level 6 gives 1; level 8 gives 2.
        return pTownHallLevel / 4;
    }

    

    private void OnEntityCreated(PlayerEntity pPlayerEntityCreated, MapType pTargetedMap)
    {
        if(pTargetedMap == MapType.City)
        {
            // Only city-map entities change the grid, and null entities are ignored.
            if(pPlayerEntityCreated != null)
            {
                this.AddObstacle(this.pathFindingMap, pPlayerEntityCreated.coordonates, _gameDefController.GetGameDefinition(pPlayerEntityCreated.gameDefinitionId).sizeOnMap);
            }
        }
    }

    private void InstantiateAxolots(int pAmount, GameObject pModel)
    {
        for (int j = 0; j < pAmount; j++)
        {
            // Each axolot spawns on the free cell nearest a random point, and the same grid
            // coordinates are stored on its AxolotMover.
            int2 _axolotCoords = GetRandomAvailableCoord();
            Vector3 _coordinates = _mapView.MapCoordToWorldPosition(_axolotCoords, MapType.City);
            GameObject _axolot = Instantiate(pModel, _coordinates, Quaternion.identity);
            _axolot.transform.SetParent(gameObject.transform);
            _axolot.GetComponent<AxolotMover>().Position = _axolotCoords;
            this.Axolots.Add(_axolot.GetComponent<AxolotMover>());
        }
    }

    /// <summary>
    /// Create 2 dimensions int[,] array
    /// </summary>
    private int[,] Create2DimensionIntArray(int width, int height, int pInitValue = 1)
    {
        int[,] res = new int[width, height];

        // new int[,] is already zero-filled, so the loop is needed only for a non-zero value.
        // FindPath passes int.MaxValue for its score grids.
        if (pInitValue != 0)
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    res[i, j] = pInitValue;
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Fill the 2D map path for each new buildings
    /// </summary>
    private void AddObstacle(int[,] pPaths, int2 pCoordinates, int pEntitySize)
    {
        int centerI = pCoordinates.i;
        int centerJ = pCoordinates.j;
        // The footprint spans center - size/2 to center + (size - size/2) inclusive, one cell
        // wider than size on each axis. Size 3 covers center-1..center+2; size 2 covers
        // center-1..center+1 with only the center as interior; size 1 covers center..center+1 with
        // no interior.
        int halfBefore = pEntitySize / 2;
        int halfAfter = pEntitySize - halfBefore;
        for (int i = centerI - halfBefore; i <= centerI + halfAfter; i++)
        {
            for (int j = centerJ - halfBefore; j <= centerJ + halfAfter; j++)
            {
                // Cells outside the array throw and are skipped by the empty catch.
                try
                {
                    // Border cells add 1 so overlapping edges stack into higher costs. Interior
                    // cells are set to 1000, making them costly but still crossable.
                    if (i == centerI - halfBefore || i == centerI + halfAfter || j == centerJ - halfBefore || j == centerJ + halfAfter)
                    {
                        pPaths[i, j]++;
                    }
                    else
                    {
                        pPaths[i, j] = 1000;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Clear the 2D map path where a building was
    /// </summary>
    private void removeObstacle(int[,] pPaths, int2 pCoordinates, int pEntitySize)
    {
        int centerI = pCoordinates.i;
        int centerJ = pCoordinates.j;
        int halfBefore = pEntitySize / 2;
        int halfAfter = pEntitySize - halfBefore;
        for (int i = centerI - halfBefore; i <= centerI + halfAfter; i++)
        {
            for (int j = centerJ - halfBefore; j <= centerJ + halfAfter; j++)
            {
                // Unlike AddObstacle, out-of-range cells are skipped by an explicit bounds check.
                if (i < 0 || j < 0 || i >= pPaths.GetLength(0) || j >= pPaths.GetLength(1))
                {
                    continue;
                }
                // Border cells give back the 1 that AddObstacle added. Interior cells are reset to
                // the base cost 1, not to any earlier value.
                if (i == centerI - halfBefore || i == centerI + halfAfter || j == centerJ - halfBefore || j == centerJ + halfAfter)
                {
                    pPaths[i, j]--;
                }
                else
                {
                    pPaths[i, j] = 1;
                }
            }
        }
    }

    public int2 GetRandomCoord()
    {
        // Random.Range with int arguments excludes its maximum, so i falls in 1..NumberOfCaseI-1
        // and j in 1..NumberOfCaseJ-1.
        int2 _data = new int2
        {
            i = UnityEngine.Random.Range(1, this._mapView.BuildingMap.NumberOfCaseI),
            j = UnityEngine.Random.Range(1, this._mapView.BuildingMap.NumberOfCaseJ),
        };
        return _data;
    }

    public int2 GetRandomAvailableCoord()
    {
        // Scans every cell that can hold a size-1 entity and keeps the one nearest a random base
        // point by Manhattan distance. The strict comparison keeps the first cell found on ties,
        // and if none is available the freshly constructed int2 is returned.
        int2 _baseData = this.GetRandomCoord();
        int minDist = int.MaxValue;
        int2 _coordResult = new int2();
        for (var i = 0; i < this._mapView.BuildingMap.NumberOfCaseI; i++)
        {
            for (var j = 0; j < this._mapView.BuildingMap.NumberOfCaseJ; j++)
            {
                if (_mapController.AreCoordonateAvailable(new int2() { i = i, j = j }, 1, MapType.City, null))
                {
                    int _dist = Math.Abs(_baseData.i - i) + Math.Abs(_baseData.j - j);
                    if (_dist < minDist)
                    {
                        _coordResult.i = i;
                        _coordResult.j = j;
                        minDist = _dist;
                    }
                }
            }
        }
        return _coordResult;
    }

    /// <summary>
    /// Search for the quickest path from start to goal
    /// </summary>
    /// <param name="start">Start coords</param>
    /// <param name="goal">Goal coords</param>
    public List<int2> FindPath(int2 start, int2 goal)
    {
        // copyPaths marks only closed cells: it starts at 1, and a cell is set to 0 once expanded.
        var copyPaths = Create2DimensionIntArray(this._mapView.BuildingMap.NumberOfCaseI + 1, this._mapView.BuildingMap.NumberOfCaseJ + 1);
        HashSet<int2> openSet = new HashSet<int2>();
        {
            HashSet<int2> hashSet = new HashSet<int2>();
            hashSet.Add(start);
            openSet = hashSet;
        }

        // Parents are keyed by an "i_j" string built from the coordinates.
        var cameFrom = new Dictionary<string, int2>();

        var gScoreSet = Create2DimensionIntArray(this._mapView.BuildingMap.NumberOfCaseI + 1, this._mapView.BuildingMap.NumberOfCaseJ + 1, int.MaxValue);
        gScoreSet[start.i, start.j] = 0;

        var fScoreSet = Create2DimensionIntArray(this._mapView.BuildingMap.NumberOfCaseI + 1, this._mapView.BuildingMap.NumberOfCaseJ + 1, int.MaxValue);
        // The heuristic is straight-line distance rounded up, e.g. 5 from (0,0) to (3,4).
        fScoreSet[start.i, start.j] = dist(start, goal);

        while (openSet.Count != 0)
        {
            // Linear scan for the open node with the lowest fScore; on ties the node met first in
            // the set's enumeration wins.
            int2 current = openSet.First();
            foreach (var node in openSet)
            {
                if (fScoreSet[current.i, current.j] > fScoreSet[node.i, node.j])
                {
                    current = node;
                }
            }
            if (current.i == goal.i && current.j == goal.j)
            {
                return reconstructPath(cameFrom, current);
            }

            // Removal matches on the i and j fields. Setting the cell to 0 in copyPaths keeps it
            // from being expanded again.
            openSet.RemoveWhere(n => n.i == current.i && n.j == current.j);
            copyPaths[current.i, current.j] = 0;

            // Visits the eight neighbours inside the grid. A diagonal step costs the same as a
            // straight one, because the step cost is only the target cell's pathFindingMap value.
            for (var hValue = -1; hValue <= 1; hValue++)
            {
                var tempHIdx = current.i + hValue;
                if (tempHIdx >= 0 && tempHIdx < copyPaths.GetLength(0))
                {
                    for (var vValue = -1; vValue <= 1; vValue++)
                    {
                        var tempVIdx = current.j + vValue;
                        if (tempVIdx >= 0 && tempVIdx < copyPaths.GetLength(1))
                        {
                            if (hValue == 0 && vValue == 0 || copyPaths[tempHIdx, tempVIdx] == 0)
                            {
                                continue;
                            }

                            int tentative_gScore;
                            try
                            {
                                // Overflow is clamped to int.MaxValue so the comparison below
                                // rejects the step. This happens, e.g., when the current node was
                                // queued but never given a finite score.
                                tentative_gScore = checked(gScoreSet[current.i, current.j] + pathFindingMap[tempHIdx, tempVIdx]);
                            }
                            catch (OverflowException)
                            {
                                tentative_gScore = int.MaxValue;
                            }

                            // Neighbours join the open set before the score check, so a node can
                            // be queued with its scores still at int.MaxValue.
                            if (!openSet.Contains(new int2() { i = tempHIdx, j = tempVIdx }))
                            {
                                openSet.Add(new int2() { i = tempHIdx, j = tempVIdx });
                            }

                            // A cheaper route replaces the neighbour's parent and updates both its
                            // scores.
                            if (tentative_gScore < gScoreSet[tempHIdx, tempVIdx])
                            {
                                if (cameFrom.ContainsKey(tempHIdx + "_" + tempVIdx))
                                {
                                    cameFrom[tempHIdx + "_" + tempVIdx] = current;
                                }
                                else
                                {
                                    cameFrom.Add(tempHIdx + "_" + tempVIdx, current);
                                }

                                gScoreSet[tempHIdx, tempVIdx] = gScoreSet[tempHIdx, tempVIdx] = tentative_gScore;
                                fScoreSet[tempHIdx, tempVIdx] = gScoreSet[tempHIdx, tempVIdx] + dist(new int2 { i = tempHIdx, j = tempVIdx }, goal);
                            }
                        }
                    }
                }
            }
        }
        // If the open set empties without reaching the goal, the returned path holds only the
        // start cell.
        return new List<int2>() { start } ;
    }

    private List<int2> reconstructPath(Dictionary<string, int2> cameFrom, int2 current)
    {
        var final = new List<int2> { current };

        // Walks parent links back from the goal until a cell has no parent, inserting each at the
        // front so the list runs from start to goal.
        while (cameFrom.ContainsKey(current.i + "_" + current.j))
        {
            current = cameFrom[current.i + "_" + current.j];
            // Cells costing 1000 or more, the building interiors, are walked through but left out
            // of the list. The goal cell is kept whatever its cost.
            if(this.pathFindingMap[current.i, current.j] < 1000)
            {
                final.Insert(0, current);
            }
            
        }

        return final;
    }

    private int dist(int2 pLeft, int2 pRight)
    {
        int dI = pRight.i - pLeft.i;
        int dJ = pRight.j - pLeft.j;
        // Cells one step apart on both axes give ceil(1.414) = 2.
        return Mathf.CeilToInt(Mathf.Sqrt(dI * dI + dJ * dJ));
    }
}
