/*
 * Checks the rules the job tests rely on: upgrade costs and the gold they need, how many coins
 * SpawnCoins drops by depth and bonus level, which attack type each key and air state picks, and
 * that a basic enemy walks back and forth within a bounded stretch. Each test starts from
 * Play.Load, so the upgrades begin at their start values.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

// The rules that the jobs rest on.
public class RuleTests
{
    [Fact]
    public void UpgradesCostByTheirCurveAndStopAtTheirMax()
    {
        Load();
        Assert.Equal(9, GameStatsManager.PlayerHealth.GetCostOfNext());
        Assert.Equal(49, GameStatsManager.BonusGold.GetCostOfNext());
        // Setting upgradeCount by hand moves the cost one step along its curve, from 9 at count 0
        // to 20 at count 1.
        GameStatsManager.PlayerHealth.upgradeCount = 1;
        Assert.Equal(20, GameStatsManager.PlayerHealth.GetCostOfNext());

        GameManager.Instance.Gold = 49;
        Assert.False(GameStatsManager.DoubleJump.CanUpgrade());
        GameManager.Instance.Gold = 50;
        Assert.True(GameStatsManager.DoubleJump.CanUpgrade());
        // With exactly 50 gold the purchase uses all of it, leaving 0; afterwards even 1000 gold
        // can't buy another, so one purchase reaches the maximum.
        GameStatsManager.DoubleJump.Upgrade();
        Assert.Equal(0, GameManager.Instance.Gold);
        GameManager.Instance.Gold = 1000;
        Assert.False(GameStatsManager.DoubleJump.CanUpgrade());
    }

    [Fact]
    public void CoinsComeByDepthAndBonusFromChestsAndOneToThreeFromEnemies()
    {
        Load();
        Run();
        // Counts only the coins this call adds by comparing the totals before and after, since
        // earlier drops stay in the container.
        int Drop(bool fromChest)
        {
            int before = Entities<Coin>().Length;
            GameManager.Instance.SpawnCoins(At(Player), fromChest);
            return Entities<Coin>().Length - before;
        }
        Assert.Equal(4, Drop(true));
        // The player moves deep and a frame passes before the next drop; a chest there drops 6
        // instead of 4, and one BonusGold level raises that to 7.
        Player.transform.position = new Vector3(0, -31 * 15, 0);
        Keys("-", 1);
        Assert.Equal(6, Drop(true));
        GameStatsManager.BonusGold.Upgrade();
        Assert.Equal(7, Drop(true));
        // Thirty enemy drops with seed 1 must reach both ends of the range, 1 and 3.
        int[] fromEnemies = Enumerable.Range(0, 30).Select(i => Drop(false)).ToArray();
        Assert.Equal(1, fromEnemies.Min());
        Assert.Equal(3, fromEnemies.Max());
    }

    [Fact]
    public void AttackFollowsDirectionAirAndFacing()
    {
        Load();
        Run();
        string Attack(string keys, bool inAir)
        {
            // Each call waits 40 frames, holds space for 8 frames when inAir, then reads the
            // private attacking and attackType fields; Equals(true) tests the boxed bool, and
            // ToString gives the attack type's name.
            Keys("-", 40);
            if (inAir) Keys("space", 8);
            Keys(keys, 1);
            return Get<object>(Player, "attacking").Equals(true) ? Get<object>(Player, "attackType").ToString() : "none";
        }
        Assert.Equal("RightGround", Attack("j", false));
        Keys("a", 2);
        Assert.Equal("LeftGround", Attack("j", false));
        Assert.Equal("DownGround", Attack("s+j", false));
        Assert.Equal("Up", Attack("w+j", false));
        Keys("d", 2);
        Assert.Equal("RightGround", Attack("d+j", false));
        Assert.Equal("RightAir", Attack("d+j", true));
        Assert.Equal("DownAir", Attack("s+j", true));
        // A plain attack in the air must start no attack at all.
        Assert.Equal("none", Attack("j", true));
        Assert.True(Get<GameObject>(Player, "slashDown").activeSelf == false);
    }

    [Fact]
    public void EnemiesWanderBetweenTheWalls()
    {
        Load();
        Run();
        EnemyControl enemy = Spawn(WorldGenerator.Instance.EnemyPrefabLibrary.basicEnemy, 0, -3.5f).GetComponent<EnemyControl>();
        int turns = 0;
        // Both left and right start at 0, the spawn x, and track the furthest positions reached.
        float left = 0, right = 0, last = At(enemy).x, direction = 0;
        for (int i = 0; i < 300; i++)
        {
            Keys("-", 1);
            float dx = At(enemy).x - last;
            last = At(enemy).x;
            left = System.Math.Min(left, last);
            right = System.Math.Max(right, last);
            // Frames that move less than 0.01 are skipped so pauses don't count; a turn is a
            // change of sign from the last moving direction.
            if (System.Math.Abs(dx) < 0.01f) continue;
            if (direction != 0 && System.Math.Sign(dx) != direction) turns++;
            direction = System.Math.Sign(dx);
        }
        Assert.True(turns >= 2);
        // The enemy must stay inside -3.5 to 4.5 and also get past -2 and 3, so it covers most of
        // the stretch in both directions.
        Assert.True(left > -3.5f && left < -2f && right < 4.5f && right > 3f);
    }
}
