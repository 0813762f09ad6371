/*
 * Plays each job through the scene that Play.Load builds and checks the results. Input goes
 * through Play's Keys and Program.Click, and the assertions read UI text, CanvasGroup visibility,
 * positions, components and recorded audio clips. Every test except Job19 calls Load first, which
 * rebuilds the scene and resets the upgrades, and most then call Run to start a run and let the
 * player land. The frame counts passed to Keys decide how long play advances before each
 * assertion, so the timing checks depend on them. Job19 instead runs Program.Main with "--edit"
 * against redirected console input and output.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

// One test a job of ../shared/jobs.md, played through the example's scene.
public class JobTests
{
    [Fact]
    public void Job01_LoadsIntoTheShop()
    {
        Load();
        // After 30 frames in the shop, the shop labels must show start values: no gold, best depth
        // 0, and upgrade progress at 0.
        Keys("-", 30);
        Assert.True(Visible("Shop"));
        Assert.False(Visible("HUD"));
        Assert.Equal("GOLD: 0", Text("Shop gold"));
        Assert.Equal("Max Depth : 0", Text("Max depth"));
        Assert.Equal("0 / 13", Text("Health progress"));
        Assert.Equal("Upgrade\n(9 Gold)", Text("Health cost"));
        Assert.Equal("0 / 3", Text("JumpHeight progress"));
        Assert.Equal(Vector3.zero, At(Player));
        Assert.NotNull(Object.FindObjectOfType<WorldChunk>());
        // A second manager that awakes, as on a reload, leaves the first in place.
        AudioManager audio = AudioManager.Instance;
        UIManager ui = UIManager.Instance;
        WorldGenerator world = WorldGenerator.Instance;
        GameObject second = new GameObject("Second");
        second.AddComponent<AudioManager>();
        second.AddComponent<UIManager>();
        second.AddComponent<WorldGenerator>();
        // Assert.Same compares references, so an equal but new instance taking over Instance would
        // fail.
        Assert.Same(audio, AudioManager.Instance);
        Assert.Same(ui, UIManager.Instance);
        Assert.Same(world, WorldGenerator.Instance);
    }

    [Fact]
    public void Job02_JumpKeyStartsARun()
    {
        Load();
        // Gold set in the shop must read 0 once the jump key starts the run.
        GameManager.Instance.Gold = 7;
        Keys("space", 1);
        Assert.False(Visible("Shop"));
        Assert.True(Visible("HUD"));
        Assert.Equal(0, GameManager.Instance.Gold);
        Assert.True(GameManager.Instance.IsPlaying);
        // Three Image components sit under the root at the start of a run; Job13 reads them as
        // hearts, and Job16 expects four after a Health upgrade.
        Assert.Equal(3, GameScene.Root.GetComponentsInChildren<Image>().Length);
        Keys("-", 30);
        Assert.NotEqual(Vector3.zero, At(Player));
    }

    [Fact]
    public void Job03_MovesAndTurns()
    {
        Load();
        Run();
        SpriteRenderer sprite = Player.GetComponent<SpriteRenderer>();
        Animator animator = Player.GetComponent<Animator>();
        float x = At(Player).x;
        // Ten frames of a must move the player more than one unit left, flip the sprite and set
        // the animator's moving bool.
        Keys("a", 10);
        Assert.True(At(Player).x < x - 1);
        Assert.True(sprite.flipX);
        Assert.True(animator.GetBool("moving"));
        x = At(Player).x;
        Keys("d", 10);
        Assert.True(At(Player).x > x + 1);
        Assert.False(sprite.flipX);
        // After a jump, five frames of d must leave moving false.
        Keys("space", 1);
        Keys("d", 5);
        Assert.False(animator.GetBool("moving"));
    }

    [Fact]
    public void Job04_JumpsOnceUntilLanding()
    {
        Load();
        Run();
        int landings = 0;
        // The listener counts OnLandEvent calls, so landing is checked apart from the position.
        Player.GetComponent<CharacterController2D>().OnLandEvent.AddListener(() => landings++);
        Rigidbody2D body = Player.GetComponent<Rigidbody2D>();
        float ground = At(Player).y;
        Keys("space", 1);
        Keys("-", 15);
        // Fifteen frames after the jump, the player must be more than two units above the ground y
        // taken before the jump.
        Assert.True(At(Player).y > ground + 2);
        Keys("-", 15);
        // Thirty frames in, the player is falling; a second press must leave the vertical velocity
        // negative, so no jump is taken in the air.
        Keys("space", 1);
        Assert.True(body.velocity.y < 0);
        Keys("-", 60);
        // The precision argument 2 compares to two decimal places, so the player must land back at
        // the starting height.
        Assert.Equal(ground, At(Player).y, 2);
        Assert.True(landings > 0);
        Assert.True(Played("land"));
        Keys("space", 1);
        Keys("-", 15);
        Assert.True(At(Player).y > ground + 2);
        // A deactivated player takes no jump; active again, it does.
        Keys("-", 60);
        Player.gameObject.SetActive(false);
        Keys("space", 1);
        Player.gameObject.SetActive(true);
        Keys("-", 15);
        // Still at ground height 15 frames after reactivation shows that the press made while
        // inactive was not kept for later.
        Assert.Equal(ground, At(Player).y, 2);
        Keys("space", 1);
        Keys("-", 15);
        Assert.True(At(Player).y > ground + 2);
    }

    [Fact]
    public void Job05_AttackShowsItsSlashThenHidesIt()
    {
        Load();
        Run();
        // Get reads the private slashRight object by reflection; a plain j attack while facing
        // right must show it and not slashDown.
        GameObject right = Get<GameObject>(Player, "slashRight");
        float x = At(Player).x;
        Keys("j", 1);
        Assert.True(right.activeSelf);
        Assert.False(Get<GameObject>(Player, "slashDown").activeSelf);
        Keys("-", 20);
        Assert.False(right.activeSelf);
        // Within 20 frames the attack must also carry the player at least 0.2 units right.
        Assert.True(At(Player).x > x + 0.2f);
        Assert.True(Played("slash"));
    }

    [Fact]
    public void Job06_DigsSandAtOnceStoneAtTheSecondHitNeverAWall()
    {
        Load();
        Run();
        // With the default seed, the tile at (0, -1) under the start position must be sand.
        Tile sand = TileAt(0, -1);
        Assert.Equal(Tile.TileType.Sand, sand.tileType);
        Keys("s+j", 1);
        Keys("-", 1);
        // Unity's overloaded == reports a destroyed object as null, so this checks that the sand
        // is gone one frame after s+j.
        Assert.True(sand == null);
        Assert.Contains(Object.FindObjectOfType<DestroyAfterTime>().name, new[] { "sand particles(Clone)" });
        Keys("-", 60);
        // The test expects a second down dig plus 60 frames to bring the player down to the stone
        // at (0, -9).
        Keys("s+j", 1);
        Keys("-", 60);
        Tile stone = TileAt(0, -9);
        Assert.Equal(Tile.TileType.Stone, stone.tileType);
        Keys("s+j", 1);
        Keys("-", 30);
        // The first hit leaves the stone in place with its damaged sprite; the second hit removes
        // it.
        Assert.True(stone != null);
        Assert.Equal("stone damaged", stone.GetComponent<SpriteRenderer>().sprite.name);
        Keys("s+j", 1);
        Keys("-", 1);
        Assert.True(stone == null);
        Keys("-", 60);
        // Forty frames of a must bring the player beside the wall at x -4; rounding y picks the
        // tile row the player stands in.
        Keys("a", 40);
        Tile wall = TileAt(-4, Mathf.Round(At(Player).y));
        Assert.Equal(Tile.TileType.Wall, wall.tileType);
        Keys("j", 1);
        Keys("-", 30);
        Assert.True(wall != null);
    }

    [Fact]
    public void Job07_GoingDownLoadsMirroredChunksAndDropsOldOnes()
    {
        Load();
        Run();
        WorldChunk first = Object.FindObjectOfType<WorldChunk>();
        Transform container = first.transform.parent;
        // Moving the player to y -60 and waiting 180 frames must unload the first chunk, keep the
        // lowest loaded chunk within the bound against the camera's y, include both mirrored
        // (negative x scale) and normal chunks, and spawn enemies.
        Player.transform.position = new Vector3(0, -60, 0);
        Keys("-", 180);
        WorldChunk[] chunks = container.GetComponentsInChildren<WorldChunk>();
        Assert.True(first == null);
        Assert.True(chunks.Min(c => At(c).y) - 14 < GameCamera.Instance.transform.position.y - 9);
        Assert.Contains(chunks, c => c.transform.localScale.x < 0);
        Assert.Contains(chunks, c => c.transform.localScale.x > 0);
        Assert.NotEmpty(Entities<EnemyControl>());
    }

    [Fact]
    public void Job08_DepthInTheHudAndBestDepthInTheShop()
    {
        Load();
        Run();
        Assert.Equal("Depth: 0", Text("Depth"));
        // At y -31 the HUD must read depth 2, and at y 20 it must read 0.
        Player.transform.position = new Vector3(0, -31, 0);
        Keys("-", 2);
        Assert.Equal("Depth: 2", Text("Depth"));
        Player.transform.position = new Vector3(0, 20, 0);
        Keys("-", 1);
        Assert.Equal("Depth: 0", Text("Depth"));
        // Putting the player on the death spikes ends the run; after Continue, the best depth must
        // keep the 2 reached earlier rather than the later 0.
        Player.transform.position = Get<GameObject>(WorldGenerator.Instance, "deathSpikes").transform.position;
        Keys("-", 70);
        Program.Click("Continue");
        Assert.Equal("Max Depth : 2", Text("Max depth"));
    }

    [Fact]
    public void Job09_EnemiesFollowSlashExplodeAndVanish()
    {
        Load();
        Run();
        WorldGenerator.EnemyPrefabs prefabs = WorldGenerator.Instance.EnemyPrefabLibrary;
        EnemyControl basic = Spawn(prefabs.basicEnemy, 4, 0).GetComponent<EnemyControl>();
        GameObject slash = Get<GameObject>(basic, "slashLeft");
        bool slashed = false;
        // Polls for up to 120 frames and stops as soon as the basic enemy's slashLeft object is
        // active.
        for (int i = 0; i < 120 && !slashed; i++)
        {
            Keys("-", 1);
            slashed = slash.activeSelf;
        }
        Assert.True(slashed);
        // The basic enemy is removed so it can't act during the floater check.
        Object.Destroy(basic.gameObject);
        EnemyControl floater = Spawn(prefabs.floatingExplodeyEnemy, 2, 1).GetComponent<EnemyControl>();
        Keys("-", 80);
        // At 80 frames the floater must be tinted away from white; 30 frames later it must be
        // gone, leaving a Blast clone behind.
        Assert.NotEqual(Color.white, floater.GetComponent<SpriteRenderer>().color);
        Keys("-", 30);
        Assert.True(floater == null);
        Assert.Contains(Entities<DestroyAfterTime>(), e => e.name == "Blast(Clone)");
        // A shooter spawned at y -60, far below the player, must be destroyed one frame later.
        EnemyControl far = Spawn(prefabs.shooterEnemy, 0, -60).GetComponent<EnemyControl>();
        Keys("-", 1);
        Assert.True(far == null);
    }

    [Fact]
    public void Job10_SlashesKillAnEnemyThatDropsCoins()
    {
        Load();
        Run();
        // The enemy is spawned 1.2 units right, within reach of a right-facing slash; 4 frames
        // after the slash its health must read 2 and it must be tinted.
        EnemyControl enemy = Spawn(WorldGenerator.Instance.EnemyPrefabLibrary.basicEnemy, 1.2f, 0).GetComponent<EnemyControl>();
        Keys("j", 1);
        Keys("-", 4);
        Assert.Equal(2, enemy.Health);
        Assert.NotEqual(Color.white, enemy.GetComponent<SpriteRenderer>().color);
        Keys("-", 8);
        // Within the next 8 frames it must be knocked past x 2, and a kapow effect must exist.
        Assert.True(At(enemy).x > 2f);
        Assert.Contains(Object.FindObjectOfType<DestroyAfterTime>().name, new[] { "kapow(Clone)" });
        Assert.True(Played("enemy hurt"));
        // Each round faces the enemy by pressing toward it, attacks, then waits 18 frames; Unity's
        // null check ends the loop once the enemy is destroyed.
        for (int i = 0; i < 30 && enemy != null; i++)
        {
            Keys(At(enemy).x < At(Player).x ? "a" : "d", 1);
            Keys("j", 1);
            Keys("-", 18);
        }
        Assert.True(enemy == null);
        Assert.True(Played("enemy death"));
        // The kill drops one to three coins, the same range RuleTests checks with
        // SpawnCoins(false).
        Assert.InRange(Entities<Coin>().Length, 1, 3);
    }

    [Fact]
    public void Job11_TreasureChestBreaksIntoCoins()
    {
        Load();
        Run();
        // The player walks right first so the chest fits one unit to its left; pressing a turns
        // the player toward it before each slash.
        Keys("d", 40);
        TreasureChest chest = Spawn(WorldGenerator.Instance.TreasurePrefab, At(Player).x - 1, 0).GetComponent<TreasureChest>();
        Keys("a", 1);
        Keys("j", 1);
        Keys("-", 2);
        // One slash must bring health to 4, and a green channel strictly between 0.01 and 0.99
        // catches the color partway through its change.
        Assert.Equal(4f, Get<float>(chest, "health"));
        Assert.InRange(chest.GetComponent<SpriteRenderer>().color.g, 0.01f, 0.99f); // the red flash fades
        Keys("-", 20);
        Assert.Equal(Color.white, chest.GetComponent<SpriteRenderer>().color);
        // Four more rounds of stepping right, turning left and slashing must break the chest into
        // 4 coins, the count RuleTests expects from a chest at the start depth.
        for (int i = 0; i < 4; i++)
        {
            Keys("d", 10);
            Keys("a", 1);
            Keys("j", 1);
            Keys("-", 20);
        }
        Assert.True(chest == null);
        Assert.Equal(4, Entities<Coin>().Length);
    }

    [Fact]
    public void Job12_CoinsBecomeCollectibleAndAddGold()
    {
        Load();
        Run();
        // Chest coins spawn at the player with their trigger colliders off and some of them
        // moving; 60 frames later, every coin still present must have its trigger on.
        GameManager.Instance.SpawnCoins(At(Player), true);
        Coin[] coins = Entities<Coin>();
        Keys("-", 1);
        Assert.All(coins, c => Assert.False(c.triggerCollider.enabled));
        Assert.Contains(coins, c => c.GetComponent<Rigidbody2D>().velocity != Vector2.zero);
        Keys("-", 60);
        Assert.All(coins, c => Assert.True(c == null || c.triggerCollider.enabled));
        // Walking left and then right sweeps the player over the coins; each destroyed coin must
        // add exactly one gold, and the HUD must show the total.
        Keys("a", 40);
        Keys("d", 60);
        int gold = GameManager.Instance.Gold;
        Assert.True(gold >= 1);
        Assert.Equal(coins.Count(c => c == null), gold);
        Assert.Equal("Gold: " + gold, Text("Gold"));
        Assert.True(Played("pickup 1") || Played("pickup 2"));
    }

    [Fact]
    public void Job13_ProjectileTakesAHeart()
    {
        Load();
        Run();
        Spawn(WorldGenerator.Instance.EnemyPrefabLibrary.shooterEnemy, 4, 0);
        Projectile shot = null;
        // Polls for up to 300 frames while health is still 3 and keeps the first projectile seen;
        // that projectile must be gone once it has hit.
        for (int i = 0; i < 300 && Player.Health == 3; i++)
        {
            Keys("-", 1);
            shot = shot ?? Entities<Projectile>().FirstOrDefault();
        }
        Assert.Equal(2, Player.Health);
        Assert.True(shot == null);
        Assert.True(Played("player hurt"));
        Image[] hearts = GameScene.Root.GetComponentsInChildren<Image>();
        // For health 2 of 3, the heart sprites must read full, full, empty.
        Assert.Equal(new[] { "heart", "heart", "heart empty" }, hearts.Select(h => h.sprite.name));
    }

    [Fact]
    public void Job14_DeathSpikesSinkFollowAndKill()
    {
        Load();
        // Before the run starts, the spikes must hold at y 10 after 60 frames.
        Transform spikes = Get<GameObject>(WorldGenerator.Instance, "deathSpikes").transform;
        Keys("-", 60);
        Assert.Equal(10f, spikes.position.y, 2);
        Run();
        Keys("-", 120);
        // After 120 frames of a run, the spikes must have sunk to between 7.2 and 7.6.
        Assert.InRange(spikes.position.y, 7.2f, 7.6f);
        // With the player moved to y -4, the spikes must sit no more than 10 above the player one
        // frame later, and the player must be dead 600 frames after that.
        Player.transform.position = new Vector3(0, -4, 0);
        Keys("-", 1);
        Assert.True(spikes.position.y <= At(Player).y + 10);
        Keys("-", 600);
        Assert.True(Player.Health <= 0);
    }

    [Fact]
    public void Job15_DeathShowsGameOverAndJumpKeyReturnsToTheShop()
    {
        Load();
        Run();
        // At y 9 the player dies; the music must drop to volume 0.2 and the time scale to 0.1, and
        // Game over must appear only after 60 more frames.
        Player.transform.position = new Vector3(0, 9, 0);
        Keys("-", 2);
        Assert.True(Played("player death"));
        Assert.Equal(0.2f, AudioManager.Instance.backgroundMusic.volume);
        Assert.Equal(0.1f, Time.timeScale);
        Assert.False(Visible("Game over"));
        Keys("-", 60);
        Assert.True(Visible("Game over"));
        Assert.StartsWith("You were killed by\n", Text("Killed by"));
        // The jump key must then return to the shop and restore the volume, the time scale, health
        // 3 and the start position.
        Keys("space", 1);
        Assert.True(Visible("Shop"));
        Assert.False(Visible("Game over"));
        Assert.Equal(1f, AudioManager.Instance.backgroundMusic.volume);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(3, Player.Health);
        Assert.Equal(Vector3.zero, At(Player));
    }

    [Fact]
    public void Job16_ShopSellsUpgradesThatTheNextRunUses()
    {
        Load();
        // With 60 gold, Damage is not interactable and clicking it buys nothing; Health costs 9,
        // leaving 51, and its next step costs 20.
        GameManager.Instance.Gold = 60;
        UIManager.Instance.OpenShop();
        Assert.True(Interactable("Health"));
        Assert.False(Interactable("Damage"));
        Program.Click("Damage");
        Assert.Equal(0, GameStatsManager.Damage.upgradeCount);
        Program.Click("Health");
        Assert.Equal(51, GameManager.Instance.Gold);
        Assert.Equal("1 / 13", Text("Health progress"));
        Assert.Equal("Upgrade\n(20 Gold)", Text("Health cost"));
        // The purchase must make the first particle system under the root emit 75 particles.
        Assert.Equal(75, GameScene.Root.GetComponentsInChildren<ParticleSystem>()[0].emitted);
        Assert.True(Played("pickup 1") || Played("pickup 2"));
        // DoubleJump, which RuleTests shows costs 50, leaves 1 gold and must show MAX; JumpHeight
        // must then not be interactable.
        Program.Click("DoubleJump");
        Assert.Equal("MAX", Text("DoubleJump cost"));
        Assert.False(Interactable("JumpHeight"));
        Program.Click("Start");
        Keys("-", 1);
        // The Health upgrade must give the next run 4 max health and four heart images.
        Assert.Equal(4, Player.MaxHealth);
        Assert.Equal(4, GameScene.Root.GetComponentsInChildren<Image>().Length);
        Keys("-", 40);
        // Jump, wait 25 frames in the air, then press again: upward velocity one frame later shows
        // the double jump that Job04 saw refused.
        Keys("space", 1);
        Keys("-", 25);
        Keys("space", 1);
        Keys("-", 1);
        Assert.True(Player.GetComponent<Rigidbody2D>().velocity.y > 0);
    }

    [Fact]
    public void Job17_ControlsButtonShowsAndHidesThePanel()
    {
        Load();
        // The same button toggles the panel: the first click shows it and the second hides it.
        Program.Click("Controls");
        Assert.True(Visible("Controls panel"));
        Program.Click("Controls");
        Assert.False(Visible("Controls panel"));
    }

    [Fact]
    public void Job18_CameraFollowsWithTheShopOffsetThenThePlayOffset()
    {
        Load();
        GameCamera camera = GameCamera.Instance;
        Keys("-", 120);
        // In the shop, 120 frames let the camera settle within 0.05 of the player position plus
        // cameraShopOffset.
        Assert.True(Vector3.Distance(camera.transform.position, At(Player) + camera.cameraShopOffset) < 0.05f);
        Run();
        Player.transform.position = new Vector3(2, -3, 0);
        Keys("-", 120);
        Vector3 target = At(Player) + camera.cameraOffset;
        // During a run, the camera's x stays at 0 whatever the player's x is; only y follows with
        // cameraOffset.
        target.x = 0;
        Assert.True(Vector3.Distance(camera.transform.position, target) < 0.05f);
        BackgroundParallax background = Object.FindObjectOfType<BackgroundParallax>();
        // The background sits at half the camera's y plus 1, to three decimals; for example, a
        // camera at y -10 puts it at -4.
        Assert.Equal(camera.transform.position.y * 0.5f + 1f, background.transform.position.y, 3);
    }

    [Fact]
    public void Job19_EditorShowsEachTypesSpriteAndSnapsToTheGrid()
    {
        // Only Host.Clear is called, not Load, so no scene is built before Program.Main runs.
        Host.Clear();
        StringWriter output = new StringWriter();
        TextWriter console = System.Console.Out;
        // Each input line gives a type and a point; the expected output turns (2.4, -3.2) into (2,
        // -3) and (-1.6, 0.3) into (-2, 0), rounding each coordinate to the nearest whole unit.
        System.Console.SetIn(new StringReader("Stone 2.4 -3.2\nWall -1.6 0.3\n"));
        System.Console.SetOut(output);
        // The finally block puts the original Console.Out back even if Main throws, so later
        // output reaches the real console.
        try { Program.Main(new[] { "--edit" }); }
        finally { System.Console.SetOut(console); }
        string[] lines = output.ToString().Trim().Split('\n');
        // Indexing from the end with ^2 and ^1 reads only the last two output lines and ignores
        // anything Main printed before them; Trim also drops a trailing carriage return.
        Assert.Equal("Stone sprite stone at (2.00, -3.00)", lines[^2].Trim());
        Assert.Equal("Wall sprite wall at (-2.00, 0.00)", lines[^1].Trim());
    }

    [Fact]
    public void Job20_EffectsAndProjectilesVanishAfterTheirLifetime()
    {
        Load();
        Run();
        GameObject kapow = Object.Instantiate(PrefabLibrary.Instance.kapowPrefab, Vector3.zero, Quaternion.identity);
        Projectile shot = Spawn(PrefabLibrary.Instance.enemyProjectilePrefab, 0, 30).GetComponent<Projectile>();
        // A kapow must survive 15 frames and be gone by 20; the projectile spawned at y 30 must
        // still exist at 230 frames (20 + 210) and be gone by 242.
        Keys("-", 15);
        Assert.True(kapow != null);
        Keys("-", 5);
        Assert.True(kapow == null);
        Keys("-", 210);
        Assert.True(shot != null);
        Keys("-", 12);
        Assert.True(shot == null);
    }
}
