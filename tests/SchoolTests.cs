/*
 * Builds small scenes for the school generator, randomized textures, two lighting systems, the
 * directional prize sprite, trigger scripts and NPC navigation, then checks the results against
 * exact counts, colours and positions. The generation test reads the generator's private grid and
 * rebuilds rooms and reachability with its own flood fill, then compares them with the wall, door,
 * floor, ceiling and prop objects grouped under the generator. Later tests reuse small factories
 * for players, trigger boxes, clips of one sample per millisecond and NPCs with nav agents.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Xunit;
using Tile = GenerationTestingV01game.TileType;

public class SchoolTests : HostTest
{
    /// <summary>
    /// The name is what the assertions compare, since rendered materials are checked by name rather
    /// than by reference.
    /// </summary>
    static Material Mat(string name, string shader = "Standard") => new Material(Shader.Find(shader)) { name = name };

    /// <summary>
    /// Components in types are added when the object is created, before the tag and position are
    /// set.
    /// </summary>
    static GameObject Obj(string name, Vector3 pos, string tag = "Untagged", params System.Type[] types)
    {
        var go = new GameObject(name, types) { tag = tag };
        go.transform.position = pos;
        return go;
    }

    /// <summary>
    /// Direct children only, in sibling order.
    /// </summary>
    static Transform[] Children(Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild).ToArray();

    [Fact]
    public void S1_GenerationBuildsConnectedSchoolWithPlayerInCafeteria()
    {
        var player = Obj("Player", Vector3.zero, "Player");
        // Prefabs are parked 100 below the origin; the test only checks the names and tags of the
        // copies.
        GameObject Prefab(string n, string tag = "Untagged") => Obj(n, Vector3.down * 100, tag);
        var gen = Spawn<GenerationTestingV01game>("School", g =>
        {
            // With generationDelay 0 the school is complete after the two frames stepped below.
            g.playerObject = player; g.generationDelay = 0;
            g.hallwayMaterial = Mat("hall"); g.classroomMaterial = Mat("class"); g.wallMaterial = Mat("wall");
            g.ceilingMaterial = Mat("ceil"); g.ceilingLightMaterial = Mat("light");
            g.windowClassroom = Mat("winC"); g.windowCafeteria = Mat("winCafe"); g.windowFacultyRoom = Mat("winF");
            g.blueDoor = Prefab("Blue"); g.facultyDoor = Prefab("Faculty"); g.yellowDoor = Prefab("Yellow");
            g.bigDeskMesh = Prefab("Desk"); g.cafeTestMesh = Prefab("Table");
            g.notebookPrefab = Prefab("Notebook", "Notebook");
            g.itemPrefabsList = new List<GameObject> { Prefab("Item") };
        });
        Host.Frame(2);

        // The private grid is square and indexed [x, z], with one entry per 10-unit tile, as the
        // desk lookup below shows.
        var grid = Get<Tile[,]>(gen, "grid");
        int n = grid.GetLength(0);
        bool In(int x, int z) => x >= 0 && z >= 0 && x < n && z < n;
        (int, int)[] steps = { (0, 1), (0, -1), (1, 0), (-1, 0) };
        string[] dirs = { "North", "South", "East", "West" };
        Transform Group(string g) => gen.transform.Find(g);
        var walls = Children(Group("_Walls")).ToDictionary(w => w.name, w => w.GetComponent<Renderer>().sharedMaterial.name);
        // Door names split on '_' into kind, direction, x and z; doorAt rebuilds the direction_x_z
        // key that wall and window names also use.
        var doors = Children(Group("_Doors")).Select(d => d.name.Split('_')).ToList();
        var doorAt = doors.Select(p => $"{p[1]}_{p[2]}_{p[3]}").ToHashSet();
        // A side counts as closed when either a wall or a window object has that key.
        bool Walled(string key) => walls.ContainsKey("Wall_" + key) || walls.ContainsKey("Window_" + key);
        // Flood fill from (x0, z0) over the steps that pass(x, z, d, nx, nz) allows.
        void Flood(int x0, int z0, System.Func<int, int, int, int, int, bool> pass, System.Action<int, int> mark)
        {
            // Each tile is marked before it is pushed, and pass must reject tiles already marked,
            // so no tile is pushed twice and the fill ends.
            var todo = new Stack<(int, int)>(new[] { (x0, z0) });
            mark(x0, z0);
            while (todo.Count > 0)
            {
                var (x, z) = todo.Pop();
                for (int d = 0; d < 4; d++)
                    if (In(x + steps[d].Item1, z + steps[d].Item2) && pass(x, z, d, x + steps[d].Item1, z + steps[d].Item2))
                    {
                        mark(x + steps[d].Item1, z + steps[d].Item2);
                        todo.Push((x + steps[d].Item1, z + steps[d].Item2));
                    }
            }
        }
        // Rooms are the 4-connected areas of one room type.
        var label = new int[n, n];
        // kinds[0] is a placeholder for Empty, so label 0 means not in a room and label r means
        // the room whose type is kinds[r].
        var kinds = new List<Tile> { Tile.Empty };
        for (int x = 0; x < n; x++)
            for (int z = 0; z < n; z++)
                if (grid[x, z] > Tile.Hallway && label[x, z] == 0)
                {
                    kinds.Add(grid[x, z]);
                    // pass compares each tile with the seed tile grid[x, z], so a room never
                    // merges with a touching room of another type.
                    Flood(x, z, (_, _, _, a, b) => grid[a, b] == grid[x, z] && label[a, b] == 0, (a, b) => label[a, b] = kinds.Count - 1);
                }
        // The school must hold exactly 1 cafeteria, 4 faculty rooms and 8 classrooms.
        Assert.Equal(new[] { 1, 4, 8 }, new[] { Tile.Cafeteria, Tile.FacultyRoom, Tile.Classroom }.Select(k => kinds.Count(t => t == k)));

        // Every side of a tile facing another kind of tile is closed by one wall or window, or is a door; walking
        // through the doors reaches every tile from the cafeteria.
        var reached = new bool[n, n];
        // Tiles are flattened as i = x * n + z, so i / n is x and i % n is z.
        var caf = Enumerable.Range(0, n * n).Where(i => grid[i / n, i % n] == Tile.Cafeteria).ToList();
        // A step crosses a side only when neither this tile's side nor the neighbour's matching
        // side (direction d ^ 1) has a wall or a window.
        Flood(caf[0] / n, caf[0] % n, (x, z, d, a, b) => grid[a, b] != Tile.Empty && !reached[a, b]
            && !Walled($"{dirs[d]}_{x}_{z}") && !Walled($"{dirs[d ^ 1]}_{a}_{b}"), (a, b) => reached[a, b] = true);
        for (int x = 0; x < n; x++)
            for (int z = 0; z < n; z++)
            {
                // Every non-empty tile must be reached and no empty tile may be, because the fill
                // never steps onto Empty.
                Assert.Equal(grid[x, z] != Tile.Empty, reached[x, z]);
                // Tiles of two rooms are never within two tiles of each other.
                for (int dx = -2; dx <= 2 && label[x, z] > 0; dx++)
                    for (int dz = -2; dz <= 2; dz++)
                        Assert.True(!In(x + dx, z + dz) || label[x + dx, z + dz] == 0 || label[x + dx, z + dz] == label[x, z]);
                for (int d = 0; d < 4 && grid[x, z] != Tile.Empty; d++)
                {
                    int nx = x + steps[d].Item1, nz = z + steps[d].Item2;
                    // Sides between tiles of the same type need nothing; sides facing another
                    // type, or the edge of the grid, are checked below.
                    if (In(nx, nz) && grid[nx, nz] == grid[x, z]) continue;
                    string key = $"{dirs[d]}_{x}_{z}";
                    // A door recorded on either side of the boundary means the side must be open;
                    // with no door it must be walled.
                    Assert.True(doorAt.Contains(key) || doorAt.Contains($"{dirs[d ^ 1]}_{nx}_{nz}") ? !Walled(key) : Walled(key), key);
                    // Windows on room tiles must use their room's window material, and plain walls
                    // must use the wall material; hallway windows are not checked.
                    if (walls.TryGetValue("Window_" + key, out string win) && grid[x, z] != Tile.Hallway)
                        Assert.Equal(grid[x, z] == Tile.Classroom ? "winC" : grid[x, z] == Tile.Cafeteria ? "winCafe" : "winF", win);
                    else if (walls.TryGetValue("Wall_" + key, out string wall)) Assert.Equal("wall", wall);
                }
            }
        Assert.Contains(walls.Keys, k => k.StartsWith("Window_"));
        int tiles = reached.Cast<bool>().Count(r => r);
        // There is one floor per reachable tile; floor names hold the type at index 0 and x and z
        // at 2 and 3.
        Assert.Equal(tiles, Group("_Floors").childCount);
        foreach (Transform f in Children(Group("_Floors")))
        {
            var p = f.name.Split('_');
            Tile t = grid[int.Parse(p[2]), int.Parse(p[3])];
            Assert.Equal(t.ToString(), p[0]);
            // Classroom and faculty floors use the classroom material; hallway and cafeteria
            // floors use the hallway material.
            Assert.Equal(t == Tile.Classroom || t == Tile.FacultyRoom ? "class" : "hall", f.GetComponent<Renderer>().sharedMaterial.name);
        }
        var ceilings = Children(Group("_Ceilings")).Select(c => c.GetComponent<Renderer>().sharedMaterial.name).ToList();
        Assert.Equal(tiles, ceilings.Count);
        // There is one ceiling per tile, and both the plain and the lit ceiling appear, with no
        // other material.
        Assert.Equal(new[] { "ceil", "light" }, ceilings.Distinct().OrderBy(c => c));
        // Each room has doors of its own kind: classrooms 1-3 blue, faculty rooms 1-2, the cafeteria 1-3 yellow.
        var doorKind = new Dictionary<string, Tile> { ["BlueDoor"] = Tile.Classroom, ["FacultyDoor"] = Tile.FacultyRoom, ["YellowDoor"] = Tile.Cafeteria };
        // A door's tile must lie in a room of the kind its name gives, so hallway tiles never hold
        // door objects.
        foreach (var p in doors) Assert.Equal(doorKind[p[0]], grid[int.Parse(p[2]), int.Parse(p[3])]);
        // r starts at 1 to skip the Empty placeholder.
        for (int r = 1; r < kinds.Count; r++)
            Assert.InRange(doors.Count(p => label[int.Parse(p[2]), int.Parse(p[3])] == r), 1, kinds[r] == Tile.FacultyRoom ? 2 : 3);

        var props = Children(Group("_Props"));
        var desks = props.Where(p => p.name == "Classroom_Desk").ToList();
        // 8 classroom desks match the 8 classrooms; the tile index is position / 10, so a desk at
        // x 157 falls in column 15.
        Assert.Equal(8, desks.Count);
        Assert.All(desks, d => Assert.Equal(Tile.Classroom, grid[(int)(d.position.x / 10), (int)(d.position.z / 10)]));
        var notebooks = props.Where(p => p.CompareTag("Notebook")).Select(p => p.position).ToList();
        // Notebooks come in the same order as the desks, each 1 unit above its desk.
        Assert.Equal(desks.Select(d => d.position + Vector3.up), notebooks);
        Assert.Equal(8, props.Count(p => p.name.StartsWith("Faculty_Desk_")));
        Assert.InRange(props.Count(p => p.name.StartsWith("Cafe_Table_")), 6, 11);
        // Items are counted by the (Clone) suffix on copies of the single item prefab; 10 are
        // placed.
        Assert.Equal(10, props.Count(p => p.name == "Item(Clone)"));

        // The player stands one unit above the cafeteria's centre tile.
        int cx = caf.Min(i => i / n) + 7, cz = caf.Min(i => i % n) + 7;
        Assert.Equal(new Vector3(cx * 10, 1, cz * 10), player.transform.position);
    }

    [Fact]
    public void S2_RandomizedTexturesShareOneMaterialPerCategoryFreshPerScene()
    {
        Material[] floors = { Mat("f0"), Mat("f1"), Mat("f2"), Mat("f3") }, walls = { Mat("w0"), Mat("w1"), Mat("w2") };
        var tiles = new List<Renderer>();
        // Even tiles are floors (the floor flag wins over the wall flag), odd ones walls.
        Host.Scenes["School"] = () =>
        {
            // The builder runs on every load of School and recreates six tiles; Clear drops the
            // previous load's renderers first.
            tiles.Clear();
            for (int i = 0; i < 6; i++)
                tiles.Add(Spawn<RandomizedTextures>("Tile" + i, r =>
                {
                    r.isFloor = i % 2 == 0; r.isWall = true; r.floorMaterials = floors; r.wallMaterials = walls;
                }, typeof(MeshRenderer)).GetComponent<Renderer>());
        };
        var picks = new HashSet<string>();
        for (int load = 0; load < 5; load++)
        {
            SceneManager.LoadScene("School");
            Host.Frame(2);
            // Tile 0 is a floor and tile 1 a wall, so they stand for their categories.
            Material floor = tiles[0].sharedMaterial, wall = tiles[1].sharedMaterial;
            Assert.Contains(floor, floors);
            Assert.Contains(wall, walls);
            // Within one load every floor shares one material and every wall another.
            for (int i = 0; i < 6; i++) Assert.Same(i % 2 == 0 ? floor : wall, tiles[i].sharedMaterial);
            picks.Add(floor.name + wall.name);
        }
        // With 4 floors and 3 walls there are 12 pairs; if each load picked uniformly, five
        // identical pairs would have odds of (1/12)^4, about 1 in 20736.
        Assert.True(picks.Count > 1);
    }

    static Color Block(Renderer r, string prop = "_Color")
    {
        // Returns the colour held under prop in the renderer's property block.
        var b = new MaterialPropertyBlock();
        r.GetPropertyBlock(b);
        return b.GetColor(prop);
    }

    static Color Grey(float v) => new Color(v, v, v, 1f);

    [Fact]
    public void S3_LightingQuantizesUnoccludedLightOntoTilesAndSprites()
    {
        var env = new GameObject("Environment").transform;
        var tile = Obj("Tile", new Vector3(4, 0, 0), "Tile");
        tile.transform.parent = env;
        var floor = GameObject.CreatePrimitive(PrimitiveType.Plane).GetComponent<Renderer>();
        floor.transform.SetParent(tile.transform, false);
        var sprite = Obj("Sprite", new Vector3(-6, 0, 0), "Untagged", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        sprite.transform.parent = env;
        // The wall on layer 8, the shadow mask, stands at x -3 and at the light's height, between
        // the light and the sprite at -6.
        Obj("Wall", new Vector3(-3, 0.7f, 0), "Untagged", typeof(BoxCollider)).layer = 8;
        var npc = Obj("NPC", new Vector3(0, 0, 6), "NPC", typeof(SpriteController));
        var npcSprite = Obj("Body", new Vector3(0, 0, 6), "Untagged", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        npcSprite.transform.parent = npc.transform;
        var light = Spawn<LightSource>("Light", l => { l.radius = 10; l.transform.position = new Vector3(0, 0.7f, 0); });
        Spawn<LightingManager>("Lighting", m => { Set(m, "environment", env); Set(m, "shadowMask", (LayerMask)(1 << 8)); });
        Host.Frame();

        // Linear falloff quantized to 14ths: distance 4 of 10 gives 0.6 -> 8/14; the wall hides the sprite.
        Assert.Equal(Grey(8 / 14f), Block(floor));
        Assert.Equal(Grey(0), Block(sprite));
        // The NPC's sprite is lit through its SpriteController (distance 6 -> 6/14), not a property block.
        Assert.Equal(Grey(6 / 14f), npcSprite.color);
        Assert.False(npcSprite.HasPropertyBlock());

        light.transform.position = new Vector3(6, 0.7f, 0);
        Host.Frame(2);
        // With the light at x 6 the tile is 2 away: 1 - 2/10 = 0.8, and 0.8 * 14 = 11.2 rounds to
        // 11; the NPC at (0, 0, 6) is about 8.5 away, and 0.15 * 14 rounds to 2.
        Assert.Equal(Grey(11 / 14f), Block(floor));
        Assert.Equal(Grey(2 / 14f), npcSprite.color);
    }

    static void Near(Color want, Color got) =>
        Assert.True(Mathf.Abs(want.r - got.r) + Mathf.Abs(want.g - got.g) + Mathf.Abs(want.b - got.b) + Mathf.Abs(want.a - got.a) < 1e-4f, $"{want} != {got}");

    [Fact]
    public void S4_TileLightingTintsTilesByFalloffDarkLightsAndMapDark()
    {
        // Each tile is a Plane primitive on layer 9 unless another layer is given; both lights see
        // only layer 9 through tileLayer.
        Renderer Tile(float x, int layer = 9)
        {
            var t = GameObject.CreatePrimitive(PrimitiveType.Plane);
            t.layer = layer;
            t.transform.position = new Vector3(x, 0, 0);
            return t.GetComponent<Renderer>();
        }
        // Tiles 2 units wide from the light at 0 outwards, two under a dark light at 20, one not on the tile layer.
        Renderer[] row = Enumerable.Range(0, 6).Select(k => Tile(2 * k)).ToArray();
        Renderer[] dark = { Tile(20), Tile(22) };
        Renderer other = Tile(4, 0);
        var tex = new Texture2D(4, 4);
        Material unlit = Mat("unlit", "Unlit/Texture");
        unlit.mainTexture = tex;
        row[1].sharedMaterial = unlit;

        // The lamp stays at the origin with its default range; the dark light at x 20 has
        // tileRange 1.
        var lamp = Spawn<TileLightingCustomizer>("Lamp", c => c.tileLayer = 1 << 9);
        var darkLight = Spawn<TileLightingCustomizer>("Dark", c => { c.tileLayer = 1 << 9; c.isDarkLight = true; c.tileRange = 1; c.transform.position = new Vector3(20, 0, 0); });
        Host.Frame();

        Color Tint(Renderer r) { var b = new MaterialPropertyBlock(); r.GetPropertyBlock(b, 0); return b.GetColor("_BaseColor"); }
        // Tiles at distance 2k get 1 - k/5, so the tint falls by 0.2 every 2 units: 1, 0.8, 0.6,
        // 0.4, 0.2.
        for (int k = 0; k < 5; k++) Near(Grey(1f - k / 5f), Tint(row[k]));
        // The tile at 10 is out of the lamp's reach and stays white rather than black.
        Near(Color.white, Tint(row[5]));
        // Both tiles near the dark light, 0 and 2 units away, go fully black.
        Near(Color.black, Tint(dark[0]));
        Near(Color.black, Tint(dark[1]));
        // The tile on layer 0 is never tinted.
        Near(Color.white, Tint(other));
        // A material with no colour property is swapped for a URP Lit copy carrying its texture.
        Material copy = row[1].sharedMaterial;
        Assert.NotSame(unlit, copy);
        Assert.Equal("Universal Render Pipeline/Lit", copy.shader.name);
        Assert.Same(tex, copy.GetTexture("_BaseMap"));

        // A tile added later is found by every light: the one that did not see the count change too.
        Renderer late = Tile(40);
        // 0.6 s passes before the dark light moves, and by then the late tile at 40 is among its
        // tiles.
        Host.Run(0.6f);
        darkLight.transform.position = new Vector3(40, 0, 0);
        Host.Frame();
        Near(Color.black, Tint(late));
        darkLight.transform.position = new Vector3(20, 0, 0);
        Assert.False(copy); // the recache dropped the old copy

        Color night = new Color(0.1f, 0.1f, 0.2f, 1f);
        lamp.mapDark = true;
        lamp.mapDarkColor = night;
        // Moving the lamp makes it apply the new settings; with mapDark on, tiles outside the
        // lamp's falloff take mapDarkColor, including the dark light's tiles and the off-layer
        // tile.
        lamp.transform.position = new Vector3(0.1f, 0, 0);
        Host.Frame();
        Near(Color.white, Tint(row[0]));
        // row[2] gets the night colour mixed toward grey 0.6 by 0.6.
        Near(Color.Lerp(night, Grey(0.6f), 0.6f), Tint(row[2]));
        Near(night, Tint(row[5]));
        Near(night, Tint(dark[0]));
        Near(night, Tint(other));

        lamp.enabled = false;
        // After the lamp is disabled no tile keeps a property block, the dark light's tiles
        // included, and row[1] has its original unlit material again.
        Assert.All(row.Concat(dark).Append(other), r => Assert.False(r.HasPropertyBlock()));
        Assert.Same(unlit, row[1].sharedMaterial);
    }

    [Fact]
    public void S5_FirstPrizeSpriteFollowsCameraAngle()
    {
        Sprite[] sprites = Enumerable.Range(0, 16).Select(_ => Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f))).ToArray();
        var cam = new GameObject("Camera").transform;
        var body = new GameObject("Body").transform;
        var prize = Spawn<FirstPrizeSpriteScript>("FirstPrize", f =>
        {
            Set(f, "sprites", sprites); Set(f, "cameraTransform", cam); Set(f, "bodyTransform", body);
        }, typeof(SpriteRenderer));
        // (camera angle around the body, counter-clockwise from +x; body yaw; sprite index in 22.5-degree steps)
        foreach (var (angle, yaw, index) in new[] { (90f, 0f, 4), (90f, 45f, 6), (-2f, 0f, 0), (200f, 0f, 9), (0f, -90f, 12) })
        {
            // Puts the camera 10 units from the body, on a circle in the xz plane.
            cam.position = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), 0, Mathf.Sin(angle * Mathf.Deg2Rad)) * 10;
            body.eulerAngles = new Vector3(0, yaw, 0);
            Host.Frame();
            Assert.Same(sprites[index], prize.GetComponent<SpriteRenderer>().sprite);
        }
    }

    /// <summary>
    /// A Player-tagged object with a CharacterController and a PlayerScript, placed at pos.
    /// </summary>
    static PlayerScript Player(Vector3 pos) => Obj("Player", pos, "Player", typeof(CharacterController), typeof(PlayerScript)).GetComponent<PlayerScript>();

    /// <summary>
    /// A 4-unit trigger cube carrying T; the triggers below sit 20 apart, so the player overlaps
    /// only one at a time.
    /// </summary>
    static T Trigger<T>(Vector3 pos) where T : Component
    {
        var box = Obj(typeof(T).Name, pos, "Untagged", typeof(BoxCollider)).GetComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(4, 4, 4);
        return box.gameObject.AddComponent<T>();
    }

    /// <summary>
    /// Uses 1000 samples a second, so the clip length in seconds is samples / 1000.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

    static GameControllerScript Controller() => new GameObject("GameController").AddComponent<GameControllerScript>();

    [Fact]
    public void S6_ExitTriggersLoadEndingsCountExitsAndTouchThePlayer()
    {
        // Parked at z -100, so it overlaps no trigger until Visit moves it.
        PlayerScript ps = Player(new Vector3(0, 0, -100));
        ps.enabled = false; // no stamina regained by standing still, no guilt wearing off
        GameControllerScript gc = Controller();
        gc.aud_NeedMore = Clip("needMore", 2);
        gc.finaleMode = true;
        gc.baldiScrpt = Obj("Baldi", new Vector3(0, 0, 200), "Untagged", typeof(NavMeshAgent)).AddComponent<BaldiScript>();
        new GameObject("Endings").AddComponent<EndingManager>();
        var tutor = Obj("TutorBaldi", Vector3.zero, "Untagged", typeof(AudioSource)).GetComponent<AudioSource>();
        var blocker = new GameObject("Blocker");
        blocker.SetActive(false);
        var entrance = new GameObject("Entrance").AddComponent<EntranceScript>();
        Set(entrance, "wall", blocker);

        Trigger<FacultyTriggerScript>(new Vector3(0, 0, 0));
        Trigger<RuleFreeZone>(new Vector3(20, 0, 0));
        var once = Trigger<Script>(new Vector3(40, 0, 0));
        var song = once.gameObject.AddComponent<AudioSource>();
        song.clip = Clip("song", 3);
        Trigger<NeedMoreScript>(new Vector3(60, 0, 0));
        var nearExit = Trigger<NearExitTriggerScript>(new Vector3(80, 0, 0));
        Set(nearExit, "es", entrance);
        Trigger<ExitTriggerScript>(new Vector3(100, 0, 0));
        // Visit puts the player on a trigger's centre and steps frames, so the trigger reacts
        // before the asserts.
        void Visit(float x, int frames = 3) { ps.transform.position = new Vector3(x, 0, 0); Host.Frame(frames); }

        Visit(0);
        // The faculty trigger sets guilt to 1 with the type faculty.
        Assert.Equal(1f, Get<float>(ps, "guilt"));
        Assert.Equal("faculty", Get<string>(ps, "guiltType"));

        ps.stamina = 50;
        Visit(20, 10);
        float rested = ps.stamina;
        // Ten frames in the rule-free zone lift stamina above 50.
        Assert.True(rested > 50);
        Host.Frame(60); // one second in the zone gives staminaRise, at any frame rate
        Assert.Equal(rested + ps.staminaRise, ps.stamina, 3);
        rested = ps.stamina;
        Visit(-50, 5);
        // Standing outside at x -50 stops the gain entirely.
        Assert.Equal(rested, ps.stamina);

        Visit(40);
        Assert.True(song.isPlaying);
        float t = song.time;
        Visit(-50);
        Visit(40);
        // Re-entering does not restart the song; its time keeps advancing from where it was.
        Assert.True(song.time > t);
        Host.Run(3f); // played to its end: no abort
        Assert.False(song.isPlaying);

        Visit(60);
        // Entering the need-more trigger starts the TutorBaldi audio source.
        Assert.True(tutor.isPlaying);

        Visit(80);
        Assert.Equal(1, gc.exitsReached);
        Assert.True(blocker.activeSelf);
        Assert.False(nearExit.gameObject.activeSelf);
        // The near-exit trigger counts one exit, turns on the entrance's blocker, switches itself
        // off and sends Baldi to the exit's position.
        Assert.Equal(new Vector3(80, 0, 0), gc.baldiScrpt.GetComponent<NavMeshAgent>().destination);

        gc.notebooks = 6;
        Visit(100);
        // Six notebooks are not enough, so the active scene stays as it was.
        Assert.Equal("", SceneManager.GetActiveScene().name);
        // The player steps off first, so the next visit is a fresh entry.
        Visit(-50);
        gc.notebooks = 7;
        Visit(100);
        Assert.Equal("Results", SceneManager.GetActiveScene().name);

        // Every notebook failed, or the NoYCTP option, leads to the secret ending.
        foreach (bool noYctp in new[] { false, true })
        {
            // Each round starts from an empty scene with a new player, controller and exit.
            Host.Reset();
            PlayerPrefs.SetInt("NoYCTP", noYctp ? 1 : 0);
            ps = Player(new Vector3(0, 0, -100));
            gc = Controller();
            gc.notebooks = 7;
            gc.failedNotebooks = noYctp ? 0 : 7;
            new GameObject("Endings").AddComponent<EndingManager>();
            Trigger<ExitTriggerScript>(new Vector3(100, 0, 0));
            Visit(100);
            Assert.Equal("SecretEnding", SceneManager.GetActiveScene().name);
        }
    }

    static NPC Npc<T>(Vector3 pos, System.Action<T> setup = null) where T : NPC
    {
        var npc = Spawn<T>(typeof(T).Name, n => { n.transform.position = pos; setup?.Invoke(n); }, typeof(NavMeshAgent), typeof(BoxCollider));
        // Nav agents move at 10 units a second in these tests.
        npc.GetComponent<NavMeshAgent>().speed = 10;
        return npc;
    }

    [Fact]
    public void S7_NpcWandersByTypeChasesSeenPlayerAndIsPushedByBsoda()
    {
        Transform[] halls = { Obj("Hall1", new Vector3(10, 0, 0)).transform, Obj("Hall2", new Vector3(-10, 0, 0)).transform, Obj("Hall3", new Vector3(0, 0, -10)).transform };
        var room = Obj("Room", new Vector3(0, 0, -30)).transform;
        var corner = Obj("Corner", new Vector3(5, 0, 5)).transform;
        var ambience = Spawn<AmbienceScript>("Ambience", a => { Set(a, "sounds", new[] { Clip("creak", 1) }); Set(a, "aiLocation", corner); }, typeof(AudioSource));
        var selector = Spawn<AILocationSelectorScript>("AI", s => { Set(s, "hallLocations", halls); Set(s, "roomLocations", new[] { room }); });

        // Ambience plays now and then (about one pick in 49), from the AI location.
        int picks = 1;
        while (!ambience.GetComponent<AudioSource>().isPlaying && picks < 500)
        {
            // With a single room location, every room pick returns it.
            Assert.Equal(room.position, selector.SetNewTargetForAgent(null, LocationType.Room));
            picks++;
        }
        // picks starts at 1, so 3 or more means at least two calls were needed, and 499 rules out
        // reaching the 500 cap.
        Assert.InRange(picks, 3, 499);
        Assert.Equal(corner.position, ambience.transform.position);

        PlayerScript player = Player(new Vector3(0, 0, 40));
        // The wall between the NPC and the player at z 40 keeps the player out of sight.
        var wall = Obj("Wall", new Vector3(0, 0, 20), "Untagged", typeof(BoxCollider));
        wall.GetComponent<BoxCollider>().size = new Vector3(100, 10, 1);
        NPC npc = Npc<NPC>(Vector3.zero, n => { n.defaultWanderLocation = LocationType.Hall; n.canTargetPlayer = true; });
        var agent = npc.GetComponent<NavMeshAgent>();
        var targets = new List<Vector3>();
        bool arrived = false;
        // 360 frames is 6 s; a destination is recorded each time the agent's path target changes.
        for (int f = 0; f < 360; f++)
        {
            Host.Frame();
            if (agent.hasPath && (targets.Count == 0 || targets[^1] != agent.destination)) targets.Add(agent.destination);
            // arrived is set when the NPC reaches its first target before it picks a second.
            arrived |= targets.Count == 1 && npc.transform.position == targets[0];
        }
        Assert.True(arrived);
        Assert.True(targets.Count >= 3);
        Assert.All(targets, t => Assert.Contains(t, halls.Select(h => h.position)));

        wall.SetActive(false);
        Host.Frame(3);
        // With the wall gone the NPC sees the player, starts interacting and heads for him.
        Assert.True(npc.isInteracting);
        Assert.Equal(player.transform.position, agent.destination);

        var soda = Obj("Soda", npc.transform.position, "BSODA", typeof(BoxCollider), typeof(Rigidbody));
        soda.GetComponent<BoxCollider>().isTrigger = true;
        var rb = soda.GetComponent<Rigidbody>();
        rb.useGravity = false;
        // The soda is a gravity-free trigger moving at 20 units a second along -x.
        rb.velocity = new Vector3(-20, 0, 0);
        Host.Frame(3);
        Vector3 from = npc.transform.position;
        Host.Frame(30);
        // 30 frames is 0.5 s, and at the soda's 20 a second that is 10 units along -x, so the NPC
        // moves with the soda.
        Assert.Equal(-10f, npc.transform.position.x - from.x, 3);
        Object.Destroy(soda);
        Host.Frame(3);
        // Once the soda is destroyed, the NPC is no longer in it.
        Assert.False(Get<bool>(npc, "inBsoda"));
    }

    [Fact]
    public void S8_BaldiHeadsToLoudestSoundAndSpeedsUpWhenAngry()
    {
        PlayerScript player = Player(new Vector3(0, 0, 35));
        var baldi = (BaldiScript)Npc<BaldiScript>(Vector3.zero);
        var agent = baldi.GetComponent<NavMeshAgent>();
        // A security camera hears the player (priority 1) every half second.
        Spawn<HN_CameraMechanic>("Camera", c => { c.playerGameObject = player.gameObject; c.baldi = baldi; c.baldiHearCooldown = 0.5f; c.transform.position = new Vector3(0, 0, 30); });
        Host.Frame();
        Assert.Equal(player.transform.position, agent.destination);

        // A louder sound (an exit, 8) wins over the camera until he gets there.
        Vector3 exit = new Vector3(-40, 0, 0);
        baldi.Hear(exit, 8f);
        Host.Run(3f);
        // The exit is 40 away at speed 10, so after 3 s he is still heading there; by 6 s he has
        // arrived and the camera's priority-1 sound takes over again.
        Assert.Equal(exit, agent.destination);
        Host.Run(3f);
        Assert.Equal(player.transform.position, agent.destination);

        // A wrong answer at the math machine: GetAngry(1) then Hear at the machine's priority.
        float speed = agent.speed;
        baldi.GetAngry(1f);
        baldi.Hear(new Vector3(0, 0, -60), 10f);
        // GetAngry(1) raises the agent's speed by 1 at once.
        Assert.Equal(speed + 1, agent.speed);
        Vector3 from = baldi.transform.position;
        Host.Run(1f);
        // In one second he covers speed + 1 units, so the raised speed applies straight away and
        // he moves in a straight line toward the machine.
        Assert.Equal(speed + 1, Vector3.Distance(from, baldi.transform.position), 1);
    }
}
