/*
 * Builds the hex game board in a Unity scene, either generating a fresh one or restoring it from
 * saved tiles. SetupBoard takes the first child Tile as a template and chooses the restore path
 * when saved tiles were supplied. Otherwise it lays out a 49-slot grid indexed column by column
 * with seven rows per column, skipping indices excluded for the player count. A new board picks
 * river tiles first, then three distinct resource slots off the river, then rolls hills and swamps
 * tile by tile from one shared random source, so the order of these calls decides which draws each
 * step consumes. Both paths place tiles with flat-top hex spacing, open river slots on land beside
 * water, and destroy the template at the end.
 */
using Assets.GameBase;
using HexGridStandard;
using RulesLibrary;
using RulesLibrary.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using TransportTypes;
using TransportTypes.GameTypes;
using UnityEngine;

namespace Assets.MainScene
{
    public class GameBoardFactoryUnity : IGameBoardFactory
    {
        /// <summary>
        /// Slot indices (0 to 48) left off the board; SetupExcludedTiles fills it once from the
        /// player count.
        /// </summary>
        private HashSet<int> _excludedTiles;
        /// <summary>
        /// Chance per TileType, compared against a random draw in isFeature; Hill and Swamp entries
        /// must be present or the lookup throws KeyNotFoundException.
        /// </summary>
        private Dictionary<TileType, float> _terrainChances;
        /// <summary>
        /// GetRiverTiles skips the river only when its draw exceeds this value.
        /// </summary>
        private const float _riverChance = 1.1f;

        private IRandom _random;
        private GameObject _gameboard;
        private IGameState _gameState;
        private IRules _rules;
        /// <summary>
        /// Non-null only when built from a save; SetupBoard uses it to choose restoring over
        /// generating.
        /// </summary>
        private List<TileStruct> _savedTiles { get; }
        /// <summary>
        /// Total slots before exclusion; with seven rows per column this gives seven columns.
        /// </summary>
        private int _numTiles = 49;

        /// <summary>
        /// Generation constructor. Each terrainChances entry is copied into a dictionary, so a
        /// TileType listed twice makes Add throw; the random source is created from boardSeed
        /// before the excluded set is built.
        /// </summary>
        public GameBoardFactoryUnity(IRules rules, GameObject gameboard, IRandomFactory random, int playerCount, List<(TileType, float)> terrainChances, int? boardSeed)
        {
            _rules = rules;
            _gameboard = gameboard;
            _terrainChances = new Dictionary<TileType, float>();
            foreach (var chance in terrainChances)
            {
                _terrainChances.Add(chance.Item1, chance.Item2);
            }
            _random = random.Create(boardSeed);
            SetupExcludedTiles(playerCount);
        }

        /// <summary>
        /// Restore constructor: tiles come from savedTiles, while ownership and roads come from
        /// state, whose player count selects the excluded set.
        /// </summary>
        public GameBoardFactoryUnity(IRules rules, GameObject gameObject, List<TileStruct> savedTiles, IGameState state)
        {
            _rules = rules;
            _gameState = state;
            _gameboard = gameObject;
            _savedTiles = savedTiles;

            SetupExcludedTiles(state.NumberOfPlayers);
        }

        public (int, HexStore<HexGridStandard.Vector3, ITile>) SetupBoard()
        {
            // Tiles already under the board object; the first one is the template that both setup
            // paths clone and then destroy.
            var tiles = _gameboard.GetComponentsInChildren<Tile>();

            if (tiles.GetLength(0) == 0)
            {
                Debug.Log("No prefab tiles");
                return (_random.Seed, new HexStore<HexGridStandard.Vector3, ITile>());
            }

            // A saved tile list takes priority over generating a new board.
            if (_savedTiles != null)
            {
                return SetupExisting(tiles, _gameState);
            }

            return SetupNew(tiles);
        }

        /// <summary>
        /// Boards from given terrain and resources are made by the simulations' own factories, not
        /// on this client, so this always throws.
        /// </summary>
        public (int, HexStore<HexGridStandard.Vector3, ITile>) SetupBoard(Dictionary<HexGridStandard.Vector3, TileType> terrain, Dictionary<HexGridStandard.Vector3, ResourceType> resources)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Three layouts: one player keeps 19 of 49 slots (30 excluded), two or three players keep
        /// 37, and four or more keep 45. Indices run column-major, so index 14 is column 2, row 0.
        /// </summary>
        private void SetupExcludedTiles(int playerCount)
        {
            if (playerCount <= 1)
            {
                _excludedTiles = new HashSet<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 13, 14, 15, 20, 21, 27, 28, 29, 34, 35, 36, 40, 41, 42, 43, 44, 45, 46, 47, 48 };
                return;
            }

            if (playerCount < 4)
            {
                _excludedTiles = new HashSet<int> { 0, 1, 6, 7, 13, 14, 28, 35, 41, 42, 43, 48 };
                return;
            }

            _excludedTiles = new HashSet<int> { 0, 14, 28, 42 };
        }

        /// <summary>
        /// Half the renderer's world-space width, used as the hex radius for spacing; the template
        /// must have a Renderer.
        /// </summary>
        private float TileRadius(GameObject tile)
        {
            return tile.GetComponent<Renderer>().bounds.size.x / 2;
        }

        /// <summary>
        /// Clones the template as a generated tile. It sets fresh defensiveness and the sprite and
        /// type for the TileType, parents the tile under the board, and labels it "T" plus counter,
        /// which in SetupNew counts only placed tiles.
        /// </summary>
        private GameObject createTile(GameObject template, TileType type, int counter)
        {
            var tile = UnityEngine.Object.Instantiate(template);

            var tileComponent = tile.GetComponent<Tile>();

            tileComponent.SetDefensiveness(new Defensiveness());

            tile.GetComponent<SpriteRenderer>().sprite = tile.GetComponent<Tile>().GetTileSprite(type);
            tileComponent.myTileType = type;
            tile.transform.SetParent(_gameboard.transform);
            tile.name = $"T{ counter }";
            tile.FindDescendant("TileLabel").GetComponent<TextMeshProUGUI>().text = tile.name;

            return tile;
        }

        /// <summary>
        /// Clones the template, applies a saved tile's state through TileFactory, and keeps the
        /// saved name.
        /// </summary>
        private GameObject createTile(GameObject template, TileStruct tileSave, IGameState state)
        {
            var tile = UnityEngine.Object.Instantiate(template);

            var tileComponent = tile.GetComponent<Tile>();

            var factory = new TileFactory();
            factory.AdjustFromSave(tileComponent, tileSave, state);
            tile.transform.SetParent(_gameboard.transform);
            tile.name = tileSave.TileName;
            tile.FindDescendant("TileLabel").GetComponent<TextMeshProUGUI>().text = tile.name;
            // An owned tile is appended to OwnedTiles of every player whose ID matches; this reads
            // the _gameState field, which the restore constructor sets.
            if (tileComponent.Owner.HasValue)
            {
                for (var i = 0; i < _gameState.Players.Count; i++)
                {
                    if (tileComponent.Owner.Value == _gameState.Players[i].ID)
                    {
                        _gameState.Players[i].OwnedTiles.Add(tileComponent);
                    }
                }
            }

            return tile;
        }

        // probability a given tile will be special
        private bool isFeature(ref int featureCount, int maxFeatures, TileType featureType)
        {
            // Once featureCount exceeds maxFeatures, no draw is made, which also shifts every
            // later random value. Otherwise one draw is compared with the chance for featureType,
            // and a hit raises the caller's counter through ref.
            if (featureCount > maxFeatures)
            {
                return false;
            }
            bool hasFeature = this._random.Next() <= this._terrainChances[featureType];
            featureCount = hasFeature ? featureCount + 1 : featureCount;
            return hasFeature;
        }

        /// <summary>
        /// Sets the tile's first Resource child, inactive ones included. A forced type wins in the
        /// order iron, stone, timber; otherwise a random roll may pick a type by its position among
        /// the ResourceType values.
        /// </summary>
        private void InitResource(GameObject tile, bool isRiver, bool isHill, bool isSwamp, bool forceIron, bool forceStone, bool forceTimber)
        {
            var resource = tile.GetComponentsInChildren<Resource>(true)[0];

            var requiredType = forceIron ? ResourceType.Iron :
                               forceStone ? ResourceType.Stone :
                               forceTimber ? ResourceType.Timber :
                               ResourceType.None;

            if (requiredType != ResourceType.None)
            {
                resource.myResourceType = requiredType;
                resource.gameObject.SetActive(true);
                resource.UpdateResource(requiredType);
                return;
            }

            // 30% chance of resource
            if (this._random.Next() <= Resource.DefaultChance)
            {
                // Enum.GetValues lists values sorted by underlying value, so the bounds below
                // index that order: hills use 1 and 5, swamps 1 and 4, river tiles 5 and 6, and
                // other tiles 4 and 6, all passed to _random.Next as given.
                System.Array enumerable = Enum.GetValues(typeof(ResourceType));
                var minIndex = isHill ? 1 :
                               isSwamp ? 1 :
                               isRiver ? 5 :
                               4;
                var maxIndex = isHill ? 5 :
                               isSwamp ? 4 :
                               6;

                var index = this._random.Next(minIndex, maxIndex);
                // Swamps never keep the value at position 3; that draw is moved to position 4.
                if (isSwamp && index == 3)
                {
                    index = 4;
                }
                var resourceType = (ResourceType)enumerable.GetValue(index);
                resource.myResourceType = resourceType;
                resource.gameObject.SetActive(true);
                resource.UpdateResource(resourceType);
                return;
            }
            // With no roll and no forced type, the resource is set to None and its active state is
            // left unchanged.
            resource.myResourceType = ResourceType.None;
            resource.UpdateResource(ResourceType.None);
            
        }

        /// <summary>
        /// Rebuilds the board from _savedTiles in list order, placing each tile from its saved
        /// coordinate rather than a slot index, so excluded slots need no handling. Returns 0 as
        /// the seed value.
        /// </summary>
        private (int, HexStore<HexGridStandard.Vector3, ITile>) SetupExisting(Tile[] tiles, IGameState state)
        {
            var prefab = tiles[0].gameObject;
            var originX = -10;
            var originY = -10;
            var spacing = 0;
            var tileRadius = TileRadius(prefab);
            var board = new HexStore<HexGridStandard.Vector3, ITile>();
            for (var i = 0; i < _savedTiles.Count; i++)
            {
                GameObject tileInstance = null;

                tileInstance = createTile(prefab, _savedTiles[i], state);

                var restoredTile = tileInstance.GetComponent<Tile>();
                // Example with radius 1: offset column 3, row 2 lands at x = -10 + 4.5 = -5.5 and
                // y = -10 + 2 × 1.732 + 0.866 ≈ -5.67, because odd columns are raised half a row.
                var convertedOffset = restoredTile.Coordinate.ConvertToOffset(OffsetType.OddColumn);

                tileInstance.transform.position = new UnityEngine.Vector3(
                    originX + (1.5f * tileRadius + spacing) * convertedOffset.Column,
                    originY + (convertedOffset.Row) * (Mathf.Sqrt(3) * tileRadius + spacing) + convertedOffset.Column % 2 * 0.5f * Mathf.Sqrt(3) * tileRadius,
                    10);
                // Keyed by cube position, which ActivateRiverTile and the road lookups below use
                // to find neighbours.
                board.Add(restoredTile.Coordinate.Position, _ => { throw new Exception(); }, _ => restoredTile);
            }
            // Runs only after every tile is on the board, since river slots and roads look up
            // neighbouring tiles.
            foreach (var tile in board.All())
            {
                Tile restoredTile = tile as Tile;
                if (tile.TileType != TileType.Water)
                {
                    // Here create is false, so only the slot objects are shown and
                    // CreateRiverSites is not called.
                    ActivateRiverTile(board, restoredTile, HexDirections.Right, 4, false);
                    ActivateRiverTile(board, restoredTile, HexDirections.TopRight, 3, false);
                    ActivateRiverTile(board, restoredTile, HexDirections.TopLeft, 2, false);
                    ActivateRiverTile(board, restoredTile, HexDirections.Left, 1, false);
                    ActivateRiverTile(board, restoredTile, HexDirections.BottomLeft, 6, false);
                    ActivateRiverTile(board, restoredTile, HexDirections.BottomRight, 5, false);
                }

                // Each stored connection for this tile enables its road UI toward the tile at that
                // board position.
                if (state.RoadConnections.ContainsKey(restoredTile.coordinate))
                {
                    foreach (var roadConnection in state.RoadConnections[restoredTile.coordinate])
                    {
                        restoredTile.EnableRoadUi(board[roadConnection]);
                    }
                }
            }

            // Remove the "prefab" game object
            UnityEngine.Object.Destroy(prefab);

            return (0, board);
        }

        /// <summary>
        /// Gives every slot that is neither excluded nor river a random sort key and takes the
        /// three lowest, so the indices are distinct; one draw is consumed per eligible slot. At
        /// least three such slots are needed, otherwise the indexing below throws. SetupNew forces
        /// stone on the first, iron on the second and timber on the third.
        /// </summary>
        private (int, int, int) GetRequiredResourcePositions(HashSet<int> riverTiles)
        {
            var constrainedTiles = new List<(int, double)>();

            for (int i = 0; i < _numTiles; i++)
            {
                if (!_excludedTiles.Contains(i) && !riverTiles.Contains(i))
                {
                    constrainedTiles.Add((i, _random.Next()));
                }
            }

            var resourceTiles = constrainedTiles.OrderBy(x => x.Item2).Take(3).ToList(); // Means, it will be unique

            return (resourceTiles[0].Item1, resourceTiles[1].Item1, resourceTiles[2].Item1);
        }

        /// <summary>
        /// Traces a river as slot indices. It picks a start, a pivot and an edge terminus, then
        /// walks neighbour by neighbour from start to pivot and from pivot to terminus, so the
        /// result is a connected path.
        /// </summary>
        private HashSet<int> GetRiverTiles(Dictionary<int, CubeCoordinate> coordinates)
        {
            if (_random.Next() > _riverChance)
            {
                return new HashSet<int>(); // No river!
            }

            var riverTiles = new HashSet<int>();
            // Maps a cube position back to its slot index, turning ring members and path steps
            // into indices.
            var coordinateMap = coordinates.ToDictionary(x => x.Value.Position, y => y.Key);
            var hash = coordinates.Select(x => x.Value.Position).ToHashSet();
            // Find two tiles that are in the outside ring that have a middle point that is an allowed tile to draw to
            var possibleStartTerminateIndices = new List<int>();
            var possiblePivotIndices = new List<int>();
            // Edge tiles go to possiblePivotIndices, from which the terminus is drawn; interior
            // tiles go to possibleStartTerminateIndices, from which the pivot is drawn.
            foreach (var testTile in coordinates)
            {
                if (IsEdgeTile(testTile.Value, hash))
                {
                    possiblePivotIndices.Add(testTile.Key);
                }
                else
                {
                    possibleStartTerminateIndices.Add(testTile.Key);
                }
            }
            var hexGrid = new HexGrid<CubeCoordinate>();

            // Randomly choose a start tile and select its ring.
            var startCoordinate = coordinates.ElementAt(_random.Next(0, coordinates.Count));
            var startRing = hexGrid.Ring(1, startCoordinate.Value);
            startRing.Add(startCoordinate.Value);
            // The picked terminate tile needs to not be in the start ring, why would it be a river then?
            var notAllowedIndices = startRing.Where(x => coordinateMap.ContainsKey(x.Position)).Select(x => coordinateMap[x.Position]).ToHashSet();
            var allowableTerminateIndices = possiblePivotIndices.Where(x => !notAllowedIndices.Contains(x)).ToList();
            // Needs at least one edge tile outside that set.
            var selectedTerminateIndex = allowableTerminateIndices.ElementAt(_random.Next(0, allowableTerminateIndices.Count));
            var terminateCoordinate = new KeyValuePair<int, CubeCoordinate>(selectedTerminateIndex, coordinates[selectedTerminateIndex]);
            // Same method as above, get the terminate ring
            var terminateRing = hexGrid.Ring(1, coordinates[selectedTerminateIndex]);
            // Need to prevent it from choosing a pivot from the same ring + the terminate.
            var notAllowedPivotIndices = terminateRing.Where(x => coordinateMap.ContainsKey(x.Position)).Select(x => coordinateMap[x.Position]).ToHashSet();
            notAllowedPivotIndices.Add(selectedTerminateIndex);
            var allowablePivotIndices = possibleStartTerminateIndices.Where(x => !notAllowedIndices.Contains(x) && !notAllowedPivotIndices.Contains(x)).ToList();
            // If every interior tile is near the start, the start constraint is dropped and only
            // the terminus constraint is kept.
            if (allowablePivotIndices.Count == 0)
            {
                allowablePivotIndices = possibleStartTerminateIndices.Where(x => !notAllowedPivotIndices.Contains(x)).ToList();
            }
            var selectedPivotIndex = allowablePivotIndices.ElementAt(_random.Next(0, allowablePivotIndices.Count));
            var pivotCoordinate = new KeyValuePair<int, CubeCoordinate>(selectedPivotIndex, coordinates[selectedPivotIndex]);

            // Only an interior start can be swapped. Example: start 2 from the terminus and pivot
            // 4 from it, so they swap, and the river runs from the old pivot through the old start
            // to the terminus.
            if (!IsEdgeTile(startCoordinate.Value, hash))
            {
                if (pivotCoordinate.Value.Distance(terminateCoordinate.Value) > startCoordinate.Value.Distance(terminateCoordinate.Value))
                {
                    var swap = startCoordinate;
                    startCoordinate = pivotCoordinate;
                    pivotCoordinate = swap;
                }
            }
            var current = startCoordinate.Value;
            riverTiles.Add(coordinateMap[current.Position]);
            // The first leg steers toward the pivot while preferring steps away from the terminus;
            // revisited tiles are not added twice.
            while (current.Position != pivotCoordinate.Value.Position)
            {
                CubeCoordinate next;
                next = BestChoiceRiverTarget(hexGrid, hash, current, pivotCoordinate.Value, terminateCoordinate.Value);
                var nextIndex = coordinateMap[next.Position];
                if (!riverTiles.Contains(nextIndex))
                {
                    riverTiles.Add(nextIndex);
                }
                current = next;
            }

            // The second leg steers toward the terminus while preferring steps away from the
            // start.
            while (current.Position != terminateCoordinate.Value.Position)
            {
                var next = BestChoiceRiverTarget(hexGrid, hash, current, terminateCoordinate.Value, startCoordinate.Value);
                var nextIndex = coordinateMap[next.Position];
                if (!riverTiles.Contains(nextIndex))
                {
                    riverTiles.Add(nextIndex);
                }
                current = next;
            }

            Debug.Log($"Start:{startCoordinate.Value.Position}, Pivot: {pivotCoordinate.Value.Position}, End: {terminateCoordinate.Value.Position}");
            return riverTiles;
        }

        /// <summary>
        /// Greedy step over begin's on-board neighbours. If end is adjacent it is returned at once;
        /// otherwise the neighbour closest to end wins, ties go to the one farther from avoid, and
        /// the first one seen wins a full tie. Example: two neighbours both 2 from end, and 3 and 4
        /// from avoid, yields the one 4 away. Returns null when no neighbour is on the board.
        /// </summary>
        private CubeCoordinate BestChoiceRiverTarget(HexGrid<CubeCoordinate> hexGrid, HashSet<HexGridStandard.Vector3> hash, CubeCoordinate begin, CubeCoordinate end, CubeCoordinate avoid)
        {
            var closeSet = hexGrid.Ring(1, begin).Where(x => hash.Contains(x.Position)).ToList();
            CubeCoordinate smallestElement = null;
            var minDistance = float.MaxValue;
            var tieBreak = float.MaxValue;
            foreach (var element in closeSet)
            {
                if (element.Position == end.Position)
                {
                    return element;
                }
                var distance = element.Distance(end);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    smallestElement = element;
                    tieBreak = element.Distance(avoid);
                }
                else if (distance == minDistance)
                {
                    var testDistance = element.Distance(avoid);
                    if (testDistance > tieBreak)
                    {
                        minDistance = distance;
                        tieBreak = testDistance;
                        smallestElement = element;
                    }
                }
            }
            return smallestElement;
        }

        /// <summary>
        /// True when a neighbour in any HexDirections value is missing from the board positions, so
        /// a tile beside an excluded slot also counts as an edge.
        /// </summary>
        private bool IsEdgeTile(CubeCoordinate testTile, HashSet<HexGridStandard.Vector3> otherTiles)
        {
            foreach (var direction in Enum.GetValues(typeof(HexDirections)).Cast<HexDirections>())
            {
                var neighbour = testTile.Neighbour(direction);
                if (!otherTiles.Contains(neighbour.Position))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps each kept slot index to its cube coordinate, walking column x through rows 0 to
        /// maxColumnHeight-1 in odd-column layout. Excluded indices are counted but not stored,
        /// matching SetupNew's traversal so the indices agree.
        /// </summary>
        private Dictionary<int, CubeCoordinate> GetCoordinateMap(int maxColumnHeight)
        {
            var coordinates = new Dictionary<int, CubeCoordinate>();
            var x = 0;
            for (int i = 0; i < _numTiles;)
            {
                for (int y = 0; y < maxColumnHeight; y++)
                {
                    if (!_excludedTiles.Contains(i))
                    {
                        coordinates.Add(i, new OffsetCoordinate(OffsetType.OddColumn, x, y).ConvertToCube());
                    }
                    i++;
                    // Stops mid-column when the slot count is not a multiple of the column height;
                    // 49 with height 7 fills exactly.
                    if (i == _numTiles)
                    {
                        break;
                    }
                }
                x++;
            }

            return coordinates;
        }

        /// <summary>
        /// Generates the board. River tiles stay Water; every other kept slot rolls hill, then
        /// swamp if not hill, else plain. Caps come from integer division of the kept count: 45
        /// tiles allow 11 hills and 5 swamps, 37 allow 9 and 4, and 19 allow 4 and 2.
        /// </summary>
        private (int, HexStore<HexGridStandard.Vector3, ITile>) SetupNew(Tile[] tiles)
        {
            var prefab = tiles[0].gameObject;
            var tileRankSize = _numTiles - _excludedTiles.Count;
            var originX = -10;
            var originY = -10;
            var spawnPoint = new UnityEngine.Vector3(originX, 0, 10);
            var maxColumnHeight = (int)Mathf.Floor(Mathf.Sqrt(_numTiles));
            var maxHills = (int)Mathf.Floor(tileRankSize / 4); // Hills per number of tiles
            var maxSwamps = (int)Mathf.Floor(tileRankSize / 8);
            var actualSpacing = 0;
            var hillCounter = 0;
            var toggle = false;
            var swampCounter = 0;
            var x = 0;
            var counter = 0;
            var actualCounter = 0;

            var tileRadius = TileRadius(prefab);

            var board = new HexStore<HexGridStandard.Vector3, ITile>();

            // Order matters: the coordinates feed river selection, and the resource slots are
            // drawn only after the river so they avoid it.
            var coordinateMap = GetCoordinateMap(maxColumnHeight);
            var riverTiles = GetRiverTiles(coordinateMap);
            var requiredResources = GetRequiredResourcePositions(riverTiles);

            while (counter < _numTiles)
            {
                for (int y = 0; y < maxColumnHeight; y++)// column
                {
                    if (!_excludedTiles.Contains(counter))
                    {
                        GameObject tileInstance = null;
                        // A tile will be a hill or a swamp; not both
                        TileType myTileType = TileType.Water;

                        bool isHill = false;
                        bool isSwamp = false;
                        var hasRiver = riverTiles.Contains(counter);

                        if (!hasRiver)
                        {
                            isHill = isFeature(ref hillCounter, maxHills, TileType.Hill);
                            isSwamp = !isHill && isFeature(ref swampCounter, maxSwamps, TileType.Swamp);
                            var resourceExists = counter == requiredResources.Item2 || counter == requiredResources.Item1 || counter == requiredResources.Item3;
                            myTileType = isHill ? TileType.Hill :
                                       isSwamp ? TileType.Swamp :
                                       TileType.Plain;

                            // A required-resource slot that rolled Plain becomes a hill or swamp
                            // and raises the matching counter, so later rolls see the extra
                            // feature. The stone slot always becomes a hill. Otherwise toggle,
                            // which starts false and flips on every conversion, picks hill when
                            // set and swamp when clear.
                            if (resourceExists && myTileType == TileType.Plain)
                            {
                                if (toggle || counter == requiredResources.Item1)
                                {
                                    hillCounter++;
                                    myTileType = TileType.Hill;
                                    isHill = true;
                                }
                                else
                                {
                                    swampCounter++;
                                    myTileType = TileType.Swamp;
                                    isSwamp = true;
                                }
                                toggle = !toggle;
                            }
                        }
                        // actualCounter numbers only placed tiles, so names run T0, T1 and so on
                        // without gaps.
                        tileInstance = createTile(prefab, myTileType, actualCounter);

                        InitResource(tileInstance, hasRiver, isHill, isSwamp,
                            counter == requiredResources.Item2,
                            counter == requiredResources.Item1,
                            counter == requiredResources.Item3);

                        // Properly space rows: y * sqrt(3) * radius
                        // Properly space columns: 3 / 2 * radius
                        spawnPoint.y = originY + y * (Mathf.Sqrt(3) * tileRadius + actualSpacing) + x % 2 * 0.5f * Mathf.Sqrt(3) * tileRadius;
                        tileInstance.transform.position = spawnPoint;
                        // Uses the same odd-column conversion as GetCoordinateMap, so board keys
                        // match the positions used for river selection.
                        var coordinate = new OffsetCoordinate(OffsetType.OddColumn, x, y).ConvertToCube();
                        var tile = tileInstance.GetComponent<Tile>();
                        tile.Coordinate = coordinate;
                        board.Add(coordinate.Position, _ => { throw new Exception(); }, _ => tile);
                        actualCounter++;
                    }
                    // counter also advances for excluded slots, keeping it equal to the slot index
                    // used by the exclusion, river and resource sets.
                    counter++;

                    if (counter == _numTiles)
                    {
                        break;
                    }
                }
                x++;
                spawnPoint.x += 1.5f * tileRadius + actualSpacing; // space columns
            }

            // Runs after all tiles exist, because river slots depend on neighbouring Water tiles;
            // here create is true, so river sites are also created on the tile.
            foreach (var tile in board.All())
            {
                if (tile.TileType != TileType.Water)
                {
                    Tile defensiveTile = tile as Tile;
                    ActivateRiverTile(board, defensiveTile, HexDirections.Right, 4);
                    ActivateRiverTile(board, defensiveTile, HexDirections.TopRight, 3);
                    ActivateRiverTile(board, defensiveTile, HexDirections.TopLeft, 2);
                    ActivateRiverTile(board, defensiveTile, HexDirections.Left, 1);
                    ActivateRiverTile(board, defensiveTile, HexDirections.BottomLeft, 6);
                    ActivateRiverTile(board, defensiveTile, HexDirections.BottomRight, 5);
                }
            }

            // Remove the "prefab" game object
            UnityEngine.Object.Destroy(prefab);

            // Returns the random source's seed together with the board.
            return (_random.Seed, board);
        }

        /// <summary>
        /// Opens a river slot on tile toward direction when the neighbour there is on the board, is
        /// Water, and _rules.CreateRiverSite returns true, checked in that order with
        /// short-circuiting. tileDirection picks the child "River Slots/Building (n)"; a missing
        /// child is skipped.
        /// </summary>
        private void ActivateRiverTile(HexStore<HexGridStandard.Vector3, ITile> board, Tile tile, HexDirections direction, int tileDirection, bool create = true)
        {
            var testTile = new CubeCoordinate(tile.coordinate).Neighbour(direction);
            if (board.ContainsKey(testTile.Position)
                && board[testTile.Position].TileType == TileType.Water
                && _rules.CreateRiverSite(tile, direction, null))
            {
                tile.transform.Find($"River Slots/Building ({tileDirection})")?.gameObject.SetActive(true);
                if (create)
                {
                    tile.CreateRiverSites(direction);
                }
            }
        }
    }
}
