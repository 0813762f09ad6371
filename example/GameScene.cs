// The game's scene and prefabs, built in code as a scene load would make them: under an inactive root, with
// every serialized field set, then activated. Art and sound are blank named placeholders.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class GameScene
{
    /// <summary>
    /// Layer indices. Build names them in this same order, with Ground + i for i = 0..5 giving 8 to
    /// 13, so its names array must keep the order of these constants.
    /// </summary>
    public const int Ground = 8, Player = 9, Enemy = 10, PlayerAttack = 11, EnemyAttack = 12, Pickup = 13;

    // W wall, S sand, R stone (rock), e a spawn point, . open. Row 0 is the chunk's top.
    private static readonly string[][] Chunks =
    {
        new[]
        {
            "W........W", "W........W", "W........W", "WSSSSSRR.W", "W.e......W",
            "W........W", "W........W", "W.RRSSSSSW", "W......e.W", "W........W",
            "W........W", "WSSS.RRSSW", "W..e.....W", "W........W", "WSSRRRSSSW",
        },
        new[]
        {
            "W........W", "W........W", "W........W", "W.SSSSSSRW", "W.....e..W",
            "W........W", "W........W", "WRRSS.SSSW", "W.e......W", "W........W",
            "W........W", "WSSSSSRR.W", "W......e.W", "W........W", "WRSSSSSRRW",
        },
    };

    /// <summary>
    /// Program's Click and Screen search this object's children, so they find nothing before Build
    /// has run.
    /// </summary>
    public static GameObject Root { get; private set; }

    public static GameObject Build()
    {
        string[] layers = { "Ground", "Player", "Enemy", "PlayerAttack", "EnemyAttack", "Pickup" };
        // LayerMask.GetMask looks layers up by these names in Controller and BuildEnemy, so the
        // naming has to happen before any object is built.
        for (int i = 0; i < layers.Length; i++) LayerMask.SetLayerName(Ground + i, layers[i]);

        Root = new GameObject("Scene");
        Root.SetActive(false);
        Transform root = Root.transform;
        // The templates hang under their own inactive object with no parent, outside Root. They
        // never wake or run, and Program's searches from Root never reach them.
        GameObject prefabs = Make("Prefabs", null);
        prefabs.SetActive(false);

        Sprite wall = Art<Sprite>("wall"), sand = Art<Sprite>("sand"), stone = Art<Sprite>("stone");

        // The player is built first because GameManager and GameCamera take references to it. The
        // spawn object sits at the origin, like the player.
        PlayerControl player = BuildPlayer(root);
        GameObject spawn = Make("Player spawn", root, 0, 0);
        Add<GameManager>(Make("GameManager", root), ("player", player), ("playerSpawnTransform", spawn.transform));
        Add<GameStatsManager>(Make("GameStatsManager", root));

        GameObject audio = Make("AudioManager", root);
        Add<AudioManager>(audio, ("backgroundMusic", Make("Music", audio.transform).AddComponent<AudioSource>()),
            ("slashClip", Art<AudioClip>("slash")), ("pickupClips", new[] { Art<AudioClip>("pickup 1"), Art<AudioClip>("pickup 2") }),
            ("explosionClip", Art<AudioClip>("explosion")), ("enemyDeathClip", Art<AudioClip>("enemy death")),
            ("landClip", Art<AudioClip>("land")), ("jumpClip", Art<AudioClip>("jump")), ("enemyHurtClip", Art<AudioClip>("enemy hurt")),
            ("playerDeathClip", Art<AudioClip>("player death")), ("playerHurtClip", Art<AudioClip>("player hurt")));

        // Each field name here must match the component's declared name letter for letter, since
        // Fields finds it by reflection. The explosion is the only effect given a size, so it
        // alone gets a sprite and a 3 by 3 trigger on the EnemyAttack layer.
        Add<PrefabLibrary>(Make("PrefabLibrary", root),
            ("explosionPrefab", Effect(prefabs, "Blast", EnemyAttack, 3f, 0.3f)),
            ("coinPrefab", BuildCoin(prefabs)),
            ("enemyProjectilePrefab", BuildProjectile(prefabs)),
            ("sandDeathPartcle", Effect(prefabs, "sand particles", 0, 0f, 1f)),
            ("stoneDeathPartcle", Effect(prefabs, "stone particles", 0, 0f, 1f)),
            ("enemyDeathParticles", Effect(prefabs, "enemy particles", 0, 0f, 1f)),
            ("projectileDeathParticles", Effect(prefabs, "orb particles", 0, 0f, 1f)),
            ("kapowPrefab", Effect(prefabs, "kapow", 0, 0f, 0.3f)));
        Add<TileLibrary>(Make("TileLibrary", root), ("wallSprite", wall), ("sandSprite", sand), ("stoneSprite", stone),
            ("stoneDamagedSprite", Art<Sprite>("stone damaged")));

        GameObject[] chunks = new GameObject[Chunks.Length];
        for (int i = 0; i < Chunks.Length; i++) chunks[i] = BuildChunk(prefabs.transform, "Chunk " + i, Chunks[i], wall, sand, stone);
        GameObject spikes = Make("DeathSpikes", root, 0, 10, EnemyAttack);
        Box(spikes, 14, 1, true);
        Art(spikes, "spikes");
        // Each enemy template is a separate hierarchy under Prefabs. The third argument of
        // BuildEnemy must be a member name of the preset enum.
        Add<WorldGenerator>(Make("WorldGenerator", root), ("chunkPrefabs", chunks),
            ("enemyPrefabs", new WorldGenerator.EnemyPrefabs
            {
                basicEnemy = BuildEnemy(prefabs, "Enemy", "Basic"),
                floatingExplodeyEnemy = BuildEnemy(prefabs, "Floater", "FloatingExplodey"),
                shooterEnemy = BuildEnemy(prefabs, "Gunner", "Shooter"),
            }),
            ("treasurePrefab", BuildChest(prefabs)), ("deathSpikes", spikes));

        Add<GameCamera>(Make("Camera", root), ("targetTransform", player.transform),
            ("cameraOffset", new Vector3(0, -2, -10)), ("cameraShopOffset", new Vector3(3, 1, -10)));
        Add<BackgroundParallax>(Make("Background", root), ("minY", -40f), ("maxY", 5f), ("offsetY", 1f), ("factorOfCameraY", 0.5f));

        BuildUI(root, prefabs.transform);
        Root.SetActive(true);
        return Root;
    }

    /// <summary>
    /// Returns the PlayerControl rather than the object so that Build can hand it to GameManager
    /// and take its transform for the camera.
    /// </summary>
    private static PlayerControl BuildPlayer(Transform root)
    {
        GameObject player = Make("Player", root, 0, 0, Player);
        Add<Rigidbody2D>(player, ("mass", 3f));
        Box(player, 0.8f, 0.9f, false);
        SpriteRenderer sprite = Art(player, "player");
        Animator animator = player.AddComponent<Animator>();
        CharacterController2D controller = Controller(player, 5f);
        // Each slash is an inactive child trigger on the PlayerAttack layer, offset 0.95 units up
        // or down or 0.9 units sideways.
        GameObject Slash(string name, float x, float y, float w, float h)
        {
            GameObject slash = Make(name, player.transform, x, y, PlayerAttack);
            Box(slash, w, h, true);
            Art(slash, "slash");
            slash.SetActive(false);
            return slash;
        }
        // fade goes from 1 at time 0 to 0 at time 1. none has a single key at 0, so it gives 0 at
        // every time.
        AnimationCurve fade = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
        AnimationCurve none = new AnimationCurve(new Keyframe(0, 0));
        // The animations field is non-public and its type is not named here. The instance is
        // therefore made from the field's own type through Activator, where nonPublic true allows
        // a non-public constructor.
        FieldInfo field = typeof(PlayerControl).GetField("animations", BindingFlags.Instance | BindingFlags.NonPublic);
        object animations = Activator.CreateInstance(field.FieldType, true);
        // Every attack is made as an instance of airAttack's field type, so the other four fields
        // must have that same type or SetValue throws. Each call makes a separate instance with a
        // 0.25 s duration.
        object Attack(AnimationCurve x, AnimationCurve y, float speed) =>
            Fields(Activator.CreateInstance(field.FieldType.GetField("airAttack").FieldType, true),
                ("moveSpeedX", x), ("moveSpeedY", y), ("attackDuration", 0.25f), ("attackMoveSpeed", speed));
        // Sideways attacks use fade on X and none on Y, and up and down attacks the reverse. The
        // down-ground attack holds Y at 0.5 and moves at 20 rather than 40.
        Fields(animations, ("airAttack", Attack(fade, none, 40f)), ("groundAttack", Attack(fade, none, 40f)),
            ("upAttack", Attack(none, fade, 40f)), ("downAttack", Attack(none, fade, 40f)),
            ("downGroundAttack", Attack(none, new AnimationCurve(new Keyframe(0, 0.5f)), 20f)));
        return Add<PlayerControl>(player, ("controller", controller), ("spriteRenderer", sprite), ("animator", animator),
            ("slashUp", Slash("Attack up", 0, 0.95f, 0.8f, 1f)), ("slashDown", Slash("Attack down", 0, -0.95f, 0.6f, 1f)),
            ("slashLeft", Slash("Attack left", -0.9f, 0, 1f, 0.8f)), ("slashRight", Slash("Attack right", 0.9f, 0, 1f, 0.8f)),
            ("animations", animations), ("jumpSpeed", 2500f));
    }

    // A character's controller with ground checks just under its feet and edge checks at its lower corners.
    private static CharacterController2D Controller(GameObject owner, float gravityScale)
    {
        Transform t = owner.transform;
        // Callers add the SpriteRenderer first, because it is read here. The player's 0.9-high box
        // spans -0.45 to 0.45, so ground checks at y -0.5 sit 0.05 below its bottom. With an
        // enemy's 0.8 box the gap is 0.1. The edge checks at x ±0.45 lie 0.05 outside the 0.8-wide
        // sides.
        return Add<CharacterController2D>(owner, ("gravityScale", gravityScale), ("spriteRenderer", owner.GetComponent<SpriteRenderer>()),
            ("collisionMask", (LayerMask)LayerMask.GetMask("Ground")),
            ("groundCheck", new[] { Make("Ground check", t, -0.3f, -0.5f).transform, Make("Ground check", t, 0.3f, -0.5f).transform }),
            ("leftEdgeCheck", Make("Left edge check", t, -0.45f, -0.45f).transform),
            ("rightEdgeCheck", Make("Right edge check", t, 0.45f, -0.45f).transform));
    }

    /// <summary>
    /// The name labels the object and, lowercased, names its sprite, so "Gunner" gets the sprite
    /// "gunner".
    /// </summary>
    private static GameObject BuildEnemy(GameObject prefabs, string name, string preset)
    {
        GameObject enemy = Make(name, prefabs.transform, 0, 0, Enemy);
        Add<Rigidbody2D>(enemy);
        Box(enemy, 0.8f, 0.8f, false);
        SpriteRenderer sprite = Art(enemy, name.ToLower());
        // Only the FloatingExplodey preset gets gravity scale 0. Every other preset uses 5, as the
        // player does.
        CharacterController2D controller = Controller(enemy, preset == "FloatingExplodey" ? 0f : 5f);
        GameObject Slash(string side, float x)
        {
            GameObject slash = Make("Hit " + side, enemy.transform, x, 0, EnemyAttack);
            Box(slash, 1f, 0.8f, true);
            Art(slash, "enemy slash");
            slash.SetActive(false);
            return slash;
        }
        // The preset string is parsed into the field's enum type found by reflection. Enum.Parse
        // throws on a name that is not a member.
        FieldInfo presetField = typeof(EnemyControl).GetField("enemyPreset", BindingFlags.Instance | BindingFlags.NonPublic);
        Add<EnemyControl>(enemy, ("enemyPreset", Enum.Parse(presetField.FieldType, preset)), ("controller", controller),
            ("spriteRenderer", sprite), ("slashLeft", Slash("left", -0.9f)), ("slashRight", Slash("right", 0.9f)),
            ("seePlayerMask", (LayerMask)LayerMask.GetMask("Ground", "Player")));
        return enemy;
    }

    private static GameObject BuildChest(GameObject prefabs)
    {
        GameObject chest = Make("Treasure", prefabs.transform);
        Art(chest, "chest");
        Box(chest, 0.9f, 0.9f, true);
        chest.AddComponent<TreasureChest>();
        return chest;
    }

    private static GameObject BuildCoin(GameObject prefabs)
    {
        GameObject coin = Make("Coin", prefabs.transform);
        Art(coin, "coin");
        coin.AddComponent<Rigidbody2D>();
        // This object has two colliders. This solid 0.4 box collides under the Rigidbody2D, and
        // the 1 by 1 trigger made next is the one handed to Coin as triggerCollider, since Box
        // returns the collider it adds.
        Box(coin, 0.4f, 0.4f, false);
        Add<Coin>(coin, ("triggerCollider", Box(coin, 1f, 1f, true)));
        return coin;
    }

    private static GameObject BuildProjectile(GameObject prefabs)
    {
        GameObject orb = Make("Orb", prefabs.transform, 0, 0, EnemyAttack);
        Art(orb, "orb");
        Box(orb, 0.5f, 0.5f, true);
        orb.AddComponent<Projectile>();
        return orb;
    }

    // An effect that vanishes after its lifetime: an attack trigger of the given size, or a blank particle burst.
    private static GameObject Effect(GameObject prefabs, string name, int layer, float size, float lifetime)
    {
        GameObject effect = Make(name, prefabs.transform, 0, 0, layer);
        // A size of 0, which every particle effect here uses, leaves the object with no sprite and
        // no collider, only the DestroyAfterTime timer.
        if (size > 0)
        {
            Art(effect, name.ToLower());
            Box(effect, size, size, true);
        }
        Add<DestroyAfterTime>(effect, ("lifetime", lifetime));
        return effect;
    }

    /// <summary>
    /// Column c becomes x = c and row r becomes y = -r, so in a 15-row chunk the top row sits at y
    /// 0 and the last at y -14.
    /// </summary>
    private static GameObject BuildChunk(Transform prefabs, string name, string[] rows, Sprite wall, Sprite sand, Sprite stone)
    {
        GameObject chunk = Make(name, prefabs);
        for (int r = 0; r < rows.Length; r++)
        {
            for (int c = 0; c < rows[r].Length; c++)
            {
                char cell = rows[r][c];
                // For example, chunk 0's row 4, "W.e......W", puts a spawn point at (2, -4). The
                // character '.' and any unlisted character make nothing.
                if (cell == 'e') Make("Spawn point", chunk.transform, c, -r).AddComponent<SpawnPoint>();
                // PlaceTile leaves the renderer's sprite empty, so each tile's sprite is set right
                // after the tile is placed.
                if (cell == 'W') PlaceTile(chunk.transform, Tile.TileType.Wall, c, -r).GetComponent<SpriteRenderer>().sprite = wall;
                if (cell == 'S') PlaceTile(chunk.transform, Tile.TileType.Sand, c, -r).GetComponent<SpriteRenderer>().sprite = sand;
                if (cell == 'R') PlaceTile(chunk.transform, Tile.TileType.Stone, c, -r).GetComponent<SpriteRenderer>().sprite = stone;
            }
        }
        chunk.AddComponent<WorldChunk>();
        return chunk;
    }

    // A tile of a type, named so that each type has its own letter: Wall, Sand, Rock.
    public static GameObject PlaceTile(Transform chunk, Tile.TileType type, float x, float y)
    {
        // Program's text screen marks each SpriteRenderer by the first character of its object's
        // name, so this name decides the letter a tile shows as.
        GameObject tile = Make(type == Tile.TileType.Stone ? "Rock" : type.ToString(), chunk, x, y, Ground);
        tile.AddComponent<SpriteRenderer>();
        Box(tile, 1f, 1f, false);
        Add<Tile>(tile, ("tileType", type));
        tile.AddComponent<TileSnapper>();
        return tile;
    }

    /// <summary>
    /// Builds the canvas groups with their texts and buttons, then hands every one of them to a
    /// single UIManager on the UI object.
    /// </summary>
    private static void BuildUI(Transform root, Transform prefabs)
    {
        GameObject ui = Make("UI", root);
        CanvasGroup Group(string name) => Make(name, ui.transform).AddComponent<CanvasGroup>();
        Text Label(Transform parent, string name, string text = "")
        {
            Text label = Make(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }
        // manager stays null until the UIManager is added at the end. Each button's listener reads
        // this variable when clicked, not when made, so clicks reach the manager once BuildUI has
        // returned.
        UIManager manager = null;
        Button Press(Transform parent, string name, Action<UIManager> click)
        {
            Button button = Make(name, parent).AddComponent<Button>();
            button.onClick.AddListener(() => click(manager));
            return button;
        }

        CanvasGroup controls = Group("Controls panel");
        Label(controls.transform, "Controls text", "Move: A D or arrows\nJump: Space\nAttack: J, hold W or S to aim");
        CanvasGroup hud = Group("HUD");
        GameObject hearts = Make("Hearts", hud.transform);
        CanvasGroup gameOver = Group("Game over");
        Press(gameOver.transform, "Continue", m => m.GameOverContinueButtonClicked());
        CanvasGroup shop = Group("Shop");
        Press(shop.transform, "Start", m => m.StartGameButtonClicked());
        Press(shop.transform, "Controls", m => m.ShowControlsClicked());

        List<(string, object)> fields = new List<(string, object)>
        {
            ("controlsCanvasGroup", controls), ("gameplayHUDCanvasGroup", hud), ("gameOverCanvasGroup", gameOver), ("shopCanvasGroup", shop),
            ("heartContainer", hearts.transform), ("heartFilled", Art<Sprite>("heart")), ("heartEmpty", Art<Sprite>("heart empty")),
            ("depthText", Label(hud.transform, "Depth")), ("goldText", Label(hud.transform, "Gold")),
            ("killedByText", Label(gameOver.transform, "Killed by")),
            ("shopGoldText", Label(shop.transform, "Shop gold")), ("maxDepthText", Label(shop.transform, "Max depth")),
        };
        GameObject heart = Make("Heart", prefabs);
        heart.AddComponent<Image>();
        fields.Add(("heartPrefab", heart));
        fields.Add(("upgradeParticles", Make("Upgrade particles", shop.transform).AddComponent<ParticleSystem>()));
        (string, string, Action<UIManager>)[] upgrades =
        {
            ("Health", "health", m => m.UpgradeHealthClicked()), ("BonusGold", "bonusGold", m => m.UpgradeBonusGoldClicked()),
            ("Damage", "damage", m => m.UpgradeDamageClicked()), ("MoveSpeed", "moveSpeed", m => m.UpgradeMoveSpeedClicked()),
            ("DoubleJump", "doubleJump", m => m.UpgradeDoubleJumpClicked()), ("JumpHeight", "jumpHeight", m => m.UpgradeJumpHeightClicked()),
        };
        // For ("Health", "health"), this adds a text "Health progress" as healthUpgradeProgress.
        // It also adds a button "Health" whose child text "Health cost" becomes
        // healthUpgradeButtonText. Program's click command finds buttons by these names.
        foreach ((string name, string field, Action<UIManager> click) in upgrades)
        {
            fields.Add((field + "UpgradeProgress", Label(shop.transform, name + " progress")));
            fields.Add((field + "UpgradeButtonText", Label(Press(shop.transform, name, click).transform, name + " cost")));
        }
        manager = Add<UIManager>(ui, fields.ToArray());
    }

    public static GameObject Make(string name, Transform parent, float x = 0, float y = 0, int layer = 0)
    {
        // The layer is 0 unless given. The position is set after parenting, so x and y are
        // relative to the parent, or world coordinates when parent is null.
        GameObject go = new GameObject(name) { layer = layer };
        go.transform.SetParent(parent);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    public static T Art<T>(string name) where T : UnityEngine.Object, new()
    {
        // Each call makes a new blank object that carries only a name, so two calls with the same
        // name give two distinct objects.
        return new T { name = name };
    }

    private static SpriteRenderer Art(GameObject owner, string sprite)
    {
        SpriteRenderer renderer = owner.AddComponent<SpriteRenderer>();
        renderer.sprite = Art<Sprite>(sprite);
        return renderer;
    }

    private static BoxCollider2D Box(GameObject owner, float width, float height, bool trigger)
    {
        BoxCollider2D box = owner.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return box;
    }

    // Adds a component and sets its serialized fields, as the scene file would.
    private static T Add<T>(GameObject owner, params (string, object)[] fields) where T : Component
    {
        // AddComponent on an active object wakes the component at once, before Fields runs, so its
        // Awake and OnEnable would see the fields unset. Build keeps clear of this by adding
        // everything under the inactive Root or Prefabs objects.
        return Fields(owner.AddComponent<T>(), fields);
    }

    private static T Fields<T>(T target, params (string name, object value)[] fields)
    {
        foreach ((string name, object value) in fields)
        {
            FieldInfo field = null;
            // Searches from the object's own type up through its base types with DeclaredOnly, so
            // private fields of a base class are found and the most derived match wins. A name
            // that no type declares runs past object to a null type and throws
            // NullReferenceException.
            for (Type t = target.GetType(); field == null; t = t.BaseType)
                field = t.GetField(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // A value whose type doesn't fit the field makes SetValue throw ArgumentException.
            field.SetValue(target, value);
        }
        return target;
    }
}
