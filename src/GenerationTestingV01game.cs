/*
 * Builds a random school floor plan on a square tile grid at runtime, then turns it into scene
 * geometry. A coroutine started from Start fills the TileType grid with a cafeteria, faculty rooms
 * and classrooms, and joins room centres with A* hallways. It then records door and window choices
 * per tile side in doorGrid and windowGrid. BuildGeometry reads those three arrays to spawn
 * floors, ceilings, walls, windows and doors under folder transforms. Only after it finishes are
 * props spawned and the player moved into the cafeteria. The grid must be fully carved before
 * doors are assigned, because door candidates depend on hallway tiles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GenerationTestingV01game : MonoBehaviour
{
    public GameObject playerObject;
    public Material hallwayMaterial;
    public Material classroomMaterial;
    public Material ceilingMaterial;
    public Material ceilingLightMaterial;
    public Material wallMaterial;
    public Material windowClassroom;
    public Material windowCafeteria;
    public Material windowFacultyRoom;

    public GameObject blueDoor;
    public GameObject facultyDoor;
    public GameObject yellowDoor;

    // Props
    public GameObject bigDeskMesh;
    public GameObject cafeTestMesh;

    // ItemPrefab lists
    public GameObject notebookPrefab; 
    /// <summary>
    /// Items picked at random for faculty desks and the first two cafeteria tables; if null or
    /// empty, no items spawn.
    /// </summary>
    public List<GameObject> itemPrefabsList;

    /// <summary>
    /// Seconds waited after each non-Empty tile is built; zero or less builds the whole map without
    /// yielding.
    /// </summary>
    public float generationDelay = 0.01f;
    /// <summary>
    /// Per-tile probability, compared against Random.value, that a ceiling gets
    /// ceilingLightMaterial instead of ceilingMaterial.
    /// </summary>
    public float ceilingLightChance = 0.15f;
    
    // Height above a desk or table at which items are placed
    public float deskTopOffset = 1.0f;

    /// <summary>
    /// Width and depth of the square grid in tiles; rooms keep a 5-tile margin from its edge, and
    /// hallways never use the outermost ring.
    /// </summary>
    public int mapSize = 70;
    public int numberOfClassrooms = 8;
    /// <summary>
    /// Min and max sizes are inclusive; PlaceRooms adds one to the max because Random.Range on ints
    /// excludes its maximum.
    /// </summary>
    public int minClassroomSize = 6;
    public int maxClassroomSize = 9;

    public int numberOfFacultyRooms = 4;
    public int minFacultySize = 5;
    public int maxFacultySize = 7;

    public int cafeteriaWidth = 14;
    public int cafeteriaHeight = 14;

    /// <summary>
    /// Tile type per cell, indexed [x, z]; Empty cells get no geometry.
    /// </summary>
    private TileType[,] grid;
    /// <summary>
    /// Window flags per cell and side, with the side indexed by Direction value; set only on room
    /// tiles that face a hallway.
    /// </summary>
    private bool[,,] windowGrid;
    /// <summary>
    /// Door code per cell and side: 0 none, 1 blue, 2 faculty, 3 yellow, matching BuildWall's
    /// prefab choice.
    /// </summary>
    private int[,,] doorGrid;
    /// <summary>
    /// World units per tile; this matches the 10x10 size of Unity's built-in plane, so one plane
    /// covers one tile.
    /// </summary>
    private const float TileSize = 10f;
    private const float WallHeight = 10f;

    private Transform floorGroup;
    private Transform ceilingGroup;
    private Transform wallGroup;
    private Transform doorGroup;
    private Transform propGroup;

    public enum TileType
    {
        Empty,
        Hallway,
        Classroom,
        FacultyRoom,
        Cafeteria
    }

    /// <summary>
    /// Order matters: the int value indexes the last dimension of windowGrid and doorGrid and the
    /// rotation and offset tables below.
    /// </summary>
    private enum Direction { North, South, East, West }

    /// <summary>
    /// A room tile side that faces a hallway, used as a door or window candidate.
    /// </summary>
    private struct WallSpot
    {
        public int x, z;
        public Direction dir;
        
        public WallSpot(int x, int z, Direction dir)
        {
            this.x = x;
            this.z = z;
            this.dir = dir;
        }
    }

    private class RoomData
    {
        public TileType type;
        public int x, z, width, height;

        public RoomData(TileType type, int x, int z, int w, int h)
        {
            this.type = type;
            this.x = x;
            this.z = z;
            this.width = w;
            this.height = h;
        }

        /// <summary>
        /// Integer division rounds down, so for an even width the centre is the higher of the two
        /// middle tiles: x 10 with width 6 covers 10..15 and gives 13.
        /// </summary>
        public Vector2Int Center => new Vector2Int(x + (width / 2), z + (height / 2));
    }

    /// <summary>
    /// Indexed by Direction; the 90 degree X tilt stands a plane upright, and each WallExteriorRot
    /// entry is turned 180 degrees from the one here, so the paired planes face opposite ways.
    /// </summary>
    private static readonly Quaternion[] WallInteriorRot = {
        Quaternion.Euler(90, 0, 0),
        Quaternion.Euler(90, 180, 0),
        Quaternion.Euler(90, 90, 0),
        Quaternion.Euler(90, -90, 0)
    };

    private static readonly Quaternion[] WallExteriorRot = {
        Quaternion.Euler(90, 180, 0),
        Quaternion.Euler(90, 0, 0),
        Quaternion.Euler(90, -90, 0),
        Quaternion.Euler(90, 90, 0)
    };

    /// <summary>
    /// Indexed by Direction: half a tile toward that side and half the wall height up, which puts
    /// the wall plane on the tile's edge.
    /// </summary>
    private static readonly Vector3[] WallOffset = {
        new Vector3(0, 5f, 5f),
        new Vector3(0, 5f, -5f),
        new Vector3(5f, 5f, 0),
        new Vector3(-5f, 5f, 0)
    };

    private void Start()
    {
        StartCoroutine(GenerateSchoolRealTime());
    }

    private IEnumerator GenerateSchoolRealTime()
    {
        grid = new TileType[mapSize, mapSize];
        windowGrid = new bool[mapSize, mapSize, 4];
        doorGrid = new int[mapSize, mapSize, 4];
        SetupHierarchyFolders();

        List<RoomData> allRooms = new List<RoomData>();

        // Random.Range excludes its max, so with mapSize 70 and width 14, cafX falls in 5..50 and
        // the room ends by x 63. It is placed first on an empty grid, so it always fits.
        int cafX = Random.Range(5, mapSize - cafeteriaWidth - 5);
        int cafZ = Random.Range(5, mapSize - cafeteriaHeight - 5);
        RoomData cafeteria = new RoomData(TileType.Cafeteria, cafX, cafZ, cafeteriaWidth, cafeteriaHeight);
        CarveRoom(cafeteria);
        allRooms.Add(cafeteria);

        // Faculty rooms are placed before classrooms and get first pick of space; either call may
        // add fewer rooms than requested.
        PlaceRooms(allRooms, TileType.FacultyRoom, numberOfFacultyRooms, minFacultySize, maxFacultySize);
        PlaceRooms(allRooms, TileType.Classroom, numberOfClassrooms, minClassroomSize, maxClassroomSize);

        // Chains rooms in list order (cafeteria, faculty rooms, classrooms), joining each to the
        // next one.
        for (int i = 0; i < allRooms.Count - 1; i++)
        {
            CarvePathAStar(allRooms[i].Center, allRooms[i + 1].Center);
        }

        // Adds extra loops: each pair at least two apart in the list gets its own hallway with
        // probability 0.45.
        for (int i = 0; i < allRooms.Count; i++)
        {
            for (int j = i + 2; j < allRooms.Count; j++)
            {
                if (Random.value > 0.55f)
                {
                    CarvePathAStar(allRooms[i].Center, allRooms[j].Center);
                }
            }
        }

        // Catches rooms that no hallway touches after the passes above.
        EnsureAllRoomsConnected(allRooms);

        // Runs after all carving, because candidate door sides depend on the final hallway layout.
        foreach (RoomData room in allRooms)
        {
            AssignDoorsAndWindows(room);
        }

        // Waits for the tile-by-tile build, so props and the player are placed only once all
        // geometry exists.
        yield return StartCoroutine(BuildGeometry());

        SpawnInteriorProps(allRooms);
        PositionPlayerInCafeteria(cafeteria);
    }

    private void SetupHierarchyFolders()
    {
        floorGroup = NewFolder("_Floors");
        ceilingGroup = NewFolder("_Ceilings");
        wallGroup = NewFolder("_Walls");
        doorGroup = NewFolder("_Doors");
        propGroup = NewFolder("_Props"); 
    }

    /// <summary>
    /// Creates an empty child of this object to group spawned pieces in the hierarchy.
    /// </summary>
    private Transform NewFolder(string name)
    {
        Transform folder = new GameObject(name).transform;
        folder.parent = transform;
        return folder;
    }

    /// <summary>
    /// For each requested room, tries up to 200 random sizes and positions and keeps the first one
    /// that IsSpaceClear accepts; if every attempt fails, that room is skipped silently.
    /// </summary>
    private void PlaceRooms(List<RoomData> allRooms, TileType type, int count, int minSize, int maxSize)
    {
        for (int i = 0; i < count; i++)
        {
            for (int attempt = 0; attempt < 200; attempt++)
            {
                int w = Random.Range(minSize, maxSize + 1);
                int h = Random.Range(minSize, maxSize + 1);
                int placeX = Random.Range(5, mapSize - w - 5);
                int placeZ = Random.Range(5, mapSize - h - 5);

                if (IsSpaceClear(placeX, placeZ, w, h))
                {
                    RoomData room = new RoomData(type, placeX, placeZ, w, h);
                    CarveRoom(room);
                    allRooms.Add(room);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Checks the footprint plus a 2-tile ring: for sx 10 and w 6 it scans x 8 to 17. This keeps at
    /// least two Empty tiles between rooms for hallways, and any cell off the grid rejects the
    /// spot.
    /// </summary>
    private bool IsSpaceClear(int sx, int sz, int w, int h)
    {
        for (int x = sx - 2; x <= sx + w + 1; x++)
        {
            for (int z = sz - 2; z <= sz + h + 1; z++)
            {
                if (x < 0 || x >= mapSize || z < 0 || z >= mapSize) return false;
                if (grid[x, z] != TileType.Empty) return false;
            }
        }
        return true;
    }

    private void CarveRoom(RoomData room)
    {
        for (int x = room.x; x < room.x + room.width; x++)
        {
            for (int z = room.z; z < room.z + room.height; z++)
            {
                grid[x, z] = room.type;
            }
        }
    }

    /// <summary>
    /// Runs A* over the whole grid from start to target, then turns the Empty cells along the path
    /// into Hallway. Step costs make existing hallways cheap (1), open ground normal (10) and rooms
    /// very costly (5000), so new paths reuse corridors and cross rooms only when needed. The open
    /// set is a plain list searched linearly each step.
    /// </summary>
    private void CarvePathAStar(Vector2Int start, Vector2Int target)
    {
        // Start and target share a cell, so there is no path to carve.
        if (start == target) return;

        int[,] gScore = new int[mapSize, mapSize];
        Vector2Int[,] cameFrom = new Vector2Int[mapSize, mapSize];
        bool[,] inOpenSet = new bool[mapSize, mapSize];
        HashSet<Vector2Int> closedSet = new HashSet<Vector2Int>();

        for (int x = 0; x < mapSize; x++)
        {
            for (int z = 0; z < mapSize; z++)
            {
                // Unvisited cells start at int.MaxValue, and (-1,-1) marks a cell with no
                // predecessor, which the trace-back below checks.
                gScore[x, z] = int.MaxValue;
                cameFrom[x, z] = new Vector2Int(-1, -1);
            }
        }

        List<Vector2Int> openSet = new List<Vector2Int>();
        openSet.Add(start);
        inOpenSet[start.x, start.y] = true;
        gScore[start.x, start.y] = 0;

        Vector2Int[] neighbors = { Vector2Int.up, Vector2Int.down, Vector2Int.left, Vector2Int.right };

        while (openSet.Count > 0)
        {
            int currentIndex = 0;
            int bestF = int.MaxValue;

            for (int i = 0; i < openSet.Count; i++)
            {
                Vector2Int pos = openSet[i];
                // Manhattan distance scaled to the empty-tile step cost of 10; on ties the
                // earliest entry is kept, because only a strictly lower f replaces it.
                int h = (Mathf.Abs(pos.x - target.x) + Mathf.Abs(pos.y - target.y)) * 10;
                int f = gScore[pos.x, pos.y] + h;

                if (f < bestF)
                {
                    bestF = f;
                    currentIndex = i;
                }
            }

            Vector2Int current = openSet[currentIndex];
            // Stops as soon as the target is chosen; its cameFrom entry was already set when it
            // was reached.
            if (current == target) break;

            openSet.RemoveAt(currentIndex);
            inOpenSet[current.x, current.y] = false;
            closedSet.Add(current);

            foreach (Vector2Int dir in neighbors)
            {
                Vector2Int neighbor = current + dir;

                // Cells on the outermost ring are never entered, so hallways stay at least one
                // tile from the map edge.
                if (neighbor.x <= 0 || neighbor.x >= mapSize - 1 ||
                    neighbor.y <= 0 || neighbor.y >= mapSize - 1) continue;

                if (closedSet.Contains(neighbor)) continue;

                int moveCost = 10;
                if (grid[neighbor.x, neighbor.y] == TileType.Hallway)
                    moveCost = 1;
                else if (grid[neighbor.x, neighbor.y] != TileType.Empty)
                    moveCost = 5000;

                // Current was reached, so its score is finite; even 4900 cells of a 70 grid at
                // 5000 each stay far below int.MaxValue.
                int tentative = gScore[current.x, current.y] + moveCost;

                if (tentative < gScore[neighbor.x, neighbor.y])
                {
                    gScore[neighbor.x, neighbor.y] = tentative;
                    cameFrom[neighbor.x, neighbor.y] = current;

                    if (!inOpenSet[neighbor.x, neighbor.y])
                    {
                        openSet.Add(neighbor);
                        inOpenSet[neighbor.x, neighbor.y] = true;
                    }
                }
            }
        }

        // Walks predecessors back from the target. Room cells on the way keep their type, only
        // Empty cells become Hallway, and the start cell itself is never changed.
        Vector2Int trace = target;
        while (trace != start)
        {
            // A (-1,-1) predecessor means the walk hit a cell with no recorded parent, so it stops
            // there.
            if (trace.x == -1 || trace.y == -1) break;
            if (grid[trace.x, trace.y] == TileType.Empty)
                grid[trace.x, trace.y] = TileType.Hallway;
            trace = cameFrom[trace.x, trace.y];
        }
    }

    /// <summary>
    /// Rooms are checked in list order, so hallway cells carved for one room are already visible
    /// when later rooms are checked.
    /// </summary>
    private void EnsureAllRoomsConnected(List<RoomData> rooms)
    {
        foreach (RoomData room in rooms)
        {
            if (!RoomHasHallwayNeighbor(room))
            {
                ConnectIsolatedRoom(room);
            }
        }
    }

    /// <summary>
    /// True if any room tile has a Hallway tile directly north, south, east or west; diagonal
    /// contact does not count.
    /// </summary>
    private bool RoomHasHallwayNeighbor(RoomData room)
    {
        for (int x = room.x; x < room.x + room.width; x++)
        {
            for (int z = room.z; z < room.z + room.height; z++)
            {
                if (IsHallway(x, z + 1) || IsHallway(x, z - 1) ||
                    IsHallway(x + 1, z) || IsHallway(x - 1, z))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finds the Hallway cell nearest the room centre by straight-line distance, scanning the grid
    /// without its outer ring, and carves an A* path to it. Ties keep the first cell found in
    /// x-then-z order. If no Hallway exists anywhere, nothing is carved.
    /// </summary>
    private void ConnectIsolatedRoom(RoomData room)
    {
        Vector2Int center = room.Center;
        Vector2Int best = center;
        float bestDist = float.MaxValue;

        for (int x = 1; x < mapSize - 1; x++)
        {
            for (int z = 1; z < mapSize - 1; z++)
            {
                if (grid[x, z] == TileType.Hallway)
                {
                    float d = Vector2.Distance(new Vector2(center.x, center.y), new Vector2(x, z));
                    if (d < bestDist)
                    {
                        bestDist = d;
                        best = new Vector2Int(x, z);
                    }
                }
            }
        }

        if (bestDist < float.MaxValue)
            CarvePathAStar(center, best);
    }

    /// <summary>
    /// Off-grid coordinates count as not a hallway, so callers near the edge need no separate
    /// bounds test.
    /// </summary>
    private bool IsHallway(int x, int z)
    {
        if (x < 0 || x >= mapSize || z < 0 || z >= mapSize) return false;
        return grid[x, z] == TileType.Hallway;
    }

    /// <summary>
    /// Collects every room-tile side that touches a hallway, shuffles them, then takes doors and
    /// windows from that one shuffled order. A corner tile can give two candidates. Results are
    /// written only on the room tile's side; BuildWall also checks the opposite side to find them
    /// from the hallway tile.
    /// </summary>
    private void AssignDoorsAndWindows(RoomData room)
    {
        List<WallSpot> candidateSpots = new List<WallSpot>();

        for (int x = room.x; x < room.x + room.width; x++)
        {
            for (int z = room.z; z < room.z + room.height; z++)
            {
                if (IsHallway(x, z + 1)) candidateSpots.Add(new WallSpot(x, z, Direction.North));
                if (IsHallway(x, z - 1)) candidateSpots.Add(new WallSpot(x, z, Direction.South));
                if (IsHallway(x + 1, z)) candidateSpots.Add(new WallSpot(x, z, Direction.East));
                if (IsHallway(x - 1, z)) candidateSpots.Add(new WallSpot(x, z, Direction.West));
            }
        }

        // A room with no hallway contact gets no doors or windows.
        if (candidateSpots.Count == 0) return; 

        Shuffle(candidateSpots);

        int doorTypeToSpawn = 1; 
        int targetDoorCount;

        if (room.type == TileType.Classroom)
        {
            // Gives roughly one third each for 1, 2 or 3 classroom doors.
            float roll = Random.value;
            if (roll < 0.334f) targetDoorCount = 1; 
            else if (roll < 0.667f) targetDoorCount = 2; 
            else targetDoorCount = 3; 
            doorTypeToSpawn = 1; 
        }
        else if (room.type == TileType.FacultyRoom)
        {
            targetDoorCount = 2; 
            doorTypeToSpawn = 2; 
        }
        else // Cafeteria
        {
            // Any type not matched above gets cafeteria settings; the only other room type ever
            // placed is the cafeteria.
            targetDoorCount = 3; 
            doorTypeToSpawn = 3; 
        }

        List<WallSpot> acceptedDoors = new List<WallSpot>();
        foreach (WallSpot spot in candidateSpots)
        {
            if (acceptedDoors.Count >= targetDoorCount) break;

            bool conflict = false;
            // A spot is rejected if an accepted door already uses the same direction, or if it
            // lies within one tile of an accepted door, diagonals included. So a room gets at most
            // one door per side and at most four in all, and the target count can go unmet.
            foreach (WallSpot placed in acceptedDoors)
            {
                if (spot.dir == placed.dir) { conflict = true; break; }
                if (Mathf.Abs(spot.x - placed.x) <= 1 && Mathf.Abs(spot.z - placed.z) <= 1) { conflict = true; break; }
            }

            if (!conflict)
            {
                acceptedDoors.Add(spot);
                doorGrid[spot.x, spot.z, (int)spot.dir] = doorTypeToSpawn;
            }
        }

        // Gives 1 to 3 windows, because Random.Range excludes 4.
        int targetWindowCount = Random.Range(1, 4); 
        int placedWindows = 0;

        foreach (WallSpot spot in candidateSpots)
        {
            if (placedWindows >= targetWindowCount) break;

            // Skips spots that became doors; windows also keep a one-tile gap from every door, but
            // not from each other.
            if (doorGrid[spot.x, spot.z, (int)spot.dir] == 0)
            {
                bool conflict = false;
                foreach (WallSpot door in acceptedDoors)
                {
                    if (Mathf.Abs(spot.x - door.x) <= 1 && Mathf.Abs(spot.z - door.z) <= 1)
                    {
                        conflict = true;
                        break;
                    }
                }

                if (!conflict)
                {
                    windowGrid[spot.x, spot.z, (int)spot.dir] = true;
                    placedWindows++;
                }
            }
        }
    }

    /// <summary>
    /// Fisher-Yates shuffle in place: each position i swaps with a random index from i to the end,
    /// itself included.
    /// </summary>
    private void Shuffle<T>(List<T> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            int swapIdx = Random.Range(i, list.Count);
            T temp = list[i];
            list[i] = list[swapIdx];
            list[swapIdx] = temp;
        }
    }

    /// <summary>
    /// Visits every cell in x-then-z order and builds a floor, a ceiling and four wall sides for
    /// each non-Empty one. With a positive generationDelay it yields after each tile, so the map
    /// appears gradually; for example, 1000 tiles at 0.01 s take at least 10 s.
    /// </summary>
    private IEnumerator BuildGeometry()
    {
        for (int x = 0; x < mapSize; x++)
        {
            for (int z = 0; z < mapSize; z++)
            {
                TileType tile = grid[x, z];
                if (tile == TileType.Empty) continue;

                Vector3 floorPos = new Vector3(x * TileSize, 0, z * TileSize);

                GameObject floorObj = CreatePlane($"{tile}_Floor_{x}_{z}", floorPos, Quaternion.identity, floorGroup);
                Renderer floorRenderer = floorObj.GetComponent<Renderer>();
                // Classroom and faculty floors share classroomMaterial. Hallway and cafeteria
                // floors use hallwayMaterial, and so do classroom and faculty floors when
                // classroomMaterial is unset.
                if ((tile == TileType.Classroom || tile == TileType.FacultyRoom) && classroomMaterial)
                    floorRenderer.material = classroomMaterial;
                else if (hallwayMaterial)
                    floorRenderer.material = hallwayMaterial;

                Vector3 ceilPos = floorPos + Vector3.up * TileSize;
                // Flipped 180 degrees about X so the plane faces down from the top of the wall.
                GameObject ceilObj = CreatePlane($"{tile}_Ceiling_{x}_{z}", ceilPos, Quaternion.Euler(180, 0, 0), ceilingGroup);
                Renderer ceilRenderer = ceilObj.GetComponent<Renderer>();
                
                // Each ceiling tile rolls separately; the light material is used only when it is
                // assigned.
                if (ceilingLightMaterial != null && Random.value <= ceilingLightChance)
                    ceilRenderer.material = ceilingLightMaterial;
                else if (ceilingMaterial != null)
                    ceilRenderer.material = ceilingMaterial;

                // Each tile asks for all four sides; BuildWall decides whether a boundary actually
                // exists there.
                BuildWall(x, z, x, z + 1, Direction.North);
                BuildWall(x, z, x, z - 1, Direction.South);
                BuildWall(x, z, x + 1, z, Direction.East);
                BuildWall(x, z, x - 1, z, Direction.West);

                if (generationDelay > 0) yield return new WaitForSeconds(generationDelay);
            }
        }
    }

    /// <summary>
    /// Builds the boundary on side dir of tile (cx, cz), where (nx, nz) is the tile beyond it.
    /// Nothing is built between tiles of the same type, so hallways and room interiors stay open. A
    /// door recorded on either side replaces the wall. Otherwise it places this tile's plane, plus
    /// a second outward plane when nothing lies beyond.
    /// </summary>
    private void BuildWall(int cx, int cz, int nx, int nz, Direction dir)
    {
        bool isExteriorBoundary = nx < 0 || nx >= mapSize || nz < 0 || nz >= mapSize;
        if (!isExteriorBoundary && grid[cx, cz] == grid[nx, nz]) return;

        int dirIndex = (int)dir;
        int doorType = doorGrid[cx, cz, dirIndex];
        if (doorType == 0 && !isExteriorBoundary)
        {
            // A door recorded on the neighbour's facing side also counts, so the hallway side of a
            // door boundary is detected.
            doorType = doorGrid[nx, nz, (int)Opposite(dir)];
        }

        Vector3 wallPos = new Vector3(cx * TileSize, 0, cz * TileSize) + WallOffset[dirIndex];

        if (doorType != 0)
        {
            // The door belongs to the neighbour's side, so nothing is built here and the opening
            // stays empty. The neighbour's own call spawns the door, so each door is instantiated
            // once.
            if (doorGrid[cx, cz, dirIndex] == 0) return; 

            GameObject doorPrefab = null;
            string doorName = "";

            if (doorType == 1) 
            {
                doorPrefab = blueDoor;
                doorName = $"BlueDoor_{dir}_{cx}_{cz}";
            }
            else if (doorType == 2) 
            {
                doorPrefab = facultyDoor;
                doorName = $"FacultyDoor_{dir}_{cx}_{cz}";
            }
            else if (doorType == 3) 
            {
                doorPrefab = yellowDoor;
                doorName = $"YellowDoor_{dir}_{cx}_{cz}";
            }

            // An unassigned prefab or an unknown code leaves the opening without a door or a wall.
            if (doorPrefab != null)
            {
                Quaternion doorRot = Quaternion.identity;
                switch (dir)
                {
                    case Direction.North: doorRot = Quaternion.Euler(90, 0, 0); break;
                    case Direction.South: doorRot = Quaternion.Euler(90, 0, 180); break;
                    case Direction.East: doorRot = Quaternion.Euler(90, 0, 90); break;
                    case Direction.West: doorRot = Quaternion.Euler(90, 0, -90); break;
                }

                GameObject spawnedDoor = Instantiate(doorPrefab, wallPos, doorRot, doorGroup);
                spawnedDoor.name = doorName; 
            }
            return;
        }

        // Window flags are checked from both sides, so both faces of the same boundary show a
        // window.
        bool isWindow = windowGrid[cx, cz, dirIndex] || (!isExteriorBoundary && windowGrid[nx, nz, (int)Opposite(dir)]);

        string wallName = isWindow ? $"Window_{dir}_{cx}_{cz}" : $"Wall_{dir}_{cx}_{cz}";
        GameObject wall = CreatePlane(wallName, wallPos, WallInteriorRot[dirIndex], wallGroup);
        Renderer wr = wall.GetComponent<Renderer>();

        if (isWindow)
            wr.material = WindowMat(grid[cx, cz], nx, nz);
        else if (wallMaterial != null)
            wr.material = wallMaterial;

        // When the far side is off the grid or Empty, no tile there will draw its own face, so a
        // second plane turned the other way closes the wall from outside.
        if (isExteriorBoundary || (!isExteriorBoundary && grid[nx, nz] == TileType.Empty))
        {
            GameObject ext = CreatePlane($"Ext_Wall_{dir}_{cx}_{cz}", wallPos, WallExteriorRot[dirIndex], wallGroup);
            Renderer er = ext.GetComponent<Renderer>();

            if (isWindow)
                er.material = WindowMat(grid[cx, cz], nx, nz);
            else if (wallMaterial != null)
                er.material = wallMaterial;
        }
    }

    /// <summary>
    /// Creates Unity's built-in plane primitive, which keeps its default collider, then renames,
    /// places and parents it.
    /// </summary>
    private GameObject CreatePlane(string name, Vector3 pos, Quaternion rot, Transform parent)
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Plane);
        go.name = name;
        go.transform.position = pos;
        go.transform.rotation = rot;
        go.transform.parent = parent;
        return go;
    }

    /// <summary>
    /// West falls through to the final return, which gives East.
    /// </summary>
    private Direction Opposite(Direction dir)
    {
        switch (dir)
        {
            case Direction.North: return Direction.South;
            case Direction.South: return Direction.North;
            case Direction.East:  return Direction.West;
        }
        return Direction.East;
    }

    /// <summary>
    /// Chooses a window material by room type. From a hallway tile it uses the tile across the
    /// boundary, so the hallway face of a classroom window gets windowClassroom; from a room tile
    /// it uses that room's type. A missing material or a non-room type falls back to wallMaterial.
    /// </summary>
    private Material WindowMat(TileType current, int nx, int nz)
    {
        TileType neighbor = current == TileType.Hallway && nx >= 0 && nx < mapSize && nz >= 0 && nz < mapSize
            ? grid[nx, nz] : current;

        switch (neighbor)
        {
            case TileType.Classroom:   return windowClassroom ? windowClassroom : wallMaterial;
            case TileType.Cafeteria:   return windowCafeteria ? windowCafeteria : wallMaterial;
            case TileType.FacultyRoom: return windowFacultyRoom ? windowFacultyRoom : wallMaterial;
            default:                   return wallMaterial;
        }
    }

    /// <summary>
    /// Places the player over the cafeteria's centre tile, 1 unit above the floor; does nothing if
    /// no player is assigned.
    /// </summary>
    private void PositionPlayerInCafeteria(RoomData cafeteria)
    {
        if (playerObject == null) return;

        Vector2Int c = cafeteria.Center;
        playerObject.transform.position = new Vector3(c.x * TileSize, 1f, c.y * TileSize);
    }

    // ==========================================
    // PROP SPAWNER FUNCTION BLOCK
    // ==========================================

    private void SpawnInteriorProps(List<RoomData> rooms)
    {
        // Fills each room's inner tiles with props by room type, taking tiles in shuffled order,
        // so no two desks or tables in a room share a tile; hallways get no props.
        foreach (RoomData room in rooms)
        {
            List<Vector2Int> availableTiles = new List<Vector2Int>();

            // Skip the outer ring of tiles so props stay away from the walls
            for (int x = room.x + 1; x <= room.x + room.width - 2; x++)
            {
                // A room 6 wide gives x from room.x + 1 to room.x + 4, which is four columns.
                for (int z = room.z + 1; z <= room.z + room.height - 2; z++)
                {
                    availableTiles.Add(new Vector2Int(x, z));
                }
            }

            // Rooms narrower than 3 tiles in either direction have no inner tiles.
            if (availableTiles.Count == 0) continue;

            Shuffle(availableTiles);

            if (room.type == TileType.Classroom)
            {
                // 1. Classroom: 1x BigDesk + 1x NoteBook on top
                GameObject spawnedDesk = PlaceProp(bigDeskMesh, availableTiles[0], "Classroom_Desk");

                if (spawnedDesk != null && notebookPrefab != null)
                {
                    // The notebook sits deskTopOffset above the desk's pivot, not above its
                    // measured top.
                    Vector3 offsetPos = spawnedDesk.transform.position + new Vector3(0, deskTopOffset, 0);
                    Instantiate(notebookPrefab, offsetPos, Quaternion.identity, propGroup);
                }
            }
            else if (room.type == TileType.FacultyRoom)
            {
                // 2. Faculty Room: 2x BigDesk + random item spawns
                int spawnCount = Mathf.Min(2, availableTiles.Count);
                // Places up to two desks, each with one item picked at random from itemPrefabsList
                // and turned to a random whole-degree yaw from 0 to 359.
                for (int i = 0; i < spawnCount; i++)
                {
                    GameObject desk = PlaceProp(bigDeskMesh, availableTiles[i], $"Faculty_Desk_{i}");

                    if (desk != null && itemPrefabsList != null && itemPrefabsList.Count > 0)
                    {
                        GameObject chosenItem = itemPrefabsList[Random.Range(0, itemPrefabsList.Count)];
                        Vector3 itemPos = desk.transform.position + new Vector3(0, deskTopOffset, 0);
                        Instantiate(chosenItem, itemPos, Quaternion.Euler(0, Random.Range(0, 360), 0), propGroup);
                    }
                }
            }
            else if (room.type == TileType.Cafeteria)
            {
                // 3. Cafeteria: 6 to 11x cafeTestMesh + random items on the first 2 tables
                int targetCount = Random.Range(6, 12);
                // Places 6 to 11 tables, capped by the inner tile count; a 14x14 cafeteria has 144
                // inner tiles.
                int cafeSpawnCount = Mathf.Min(targetCount, availableTiles.Count);

                for (int i = 0; i < cafeSpawnCount; i++)
                {
                    GameObject cafeTable = PlaceProp(cafeTestMesh, availableTiles[i], $"Cafe_Table_{i}");

                    // Only tables 0 and 1 receive an item.
                    if (i < 2 && cafeTable != null && itemPrefabsList != null && itemPrefabsList.Count > 0)
                    {
                        GameObject chosenItem = itemPrefabsList[Random.Range(0, itemPrefabsList.Count)];
                        Vector3 itemPos = cafeTable.transform.position + new Vector3(0, deskTopOffset, 0);
                        Instantiate(chosenItem, itemPos, Quaternion.Euler(0, Random.Range(0, 360), 0), propGroup);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns a prop at a tile centre on the floor under propGroup. It returns null for an
    /// unassigned prefab, which makes callers skip the item on top.
    /// </summary>
    private GameObject PlaceProp(GameObject prefab, Vector2Int tile, string propName)
    {
        if (prefab == null) return null;

        Vector3 worldPos = new Vector3(tile.x * TileSize, 0, tile.y * TileSize);
        GameObject spawnedObj = Instantiate(prefab, worldPos, Quaternion.identity);
        spawnedObj.name = propName;
        spawnedObj.transform.parent = propGroup;
        
        return spawnedObj;
    }
}
