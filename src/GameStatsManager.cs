/*
 * Keeps upgrade levels in static UpgradeData objects, so the values persist and other classes read
 * them directly without going through Instance. Each upgrade prices its next level with a
 * quadratic in the level number. Upgrade takes the gold and raises currentValue by
 * amountPerUpgrade, but checks neither the limit nor the gold, so CanUpgrade must be called first.
 */
using UnityEngine;

public class GameStatsManager : MonoBehaviour
{
    public static GameStatsManager Instance = null;

    public enum UpgradeType { Health, BonusGold, Damage, MoveSpeed, DoubleJump, JumpHeight }
    public class UpgradeData
    {
        public int upgradeMax = 4;
        public int upgradeMin = 0;
        public int amountPerUpgrade = 1;
        public int upgradeCount = 0;
        public int currentValue = 0;
        public UpgradeType upgradeType;

        public float a = 2f, b = 15f, c = 35f;

        public int GetCostOfNext()
        {
            // The cost is a tenth of a*x^2 + b*x + c for the next level x, rounded. For example,
            // the first MoveSpeed level costs (12.8236 + 73.7985 + 39.7934) * 0.1 = 12.64, so 13
            // gold.
            float x = upgradeCount + 1;
            // a * x^2 + bx + c
            return Mathf.RoundToInt(((a * Mathf.Pow(x, 2f)) + (b * x) + c) * 0.1f);
        }

        public bool CanUpgrade()
        {
            // Returns false once upgradeMax levels are bought, even with enough gold. For example,
            // DoubleJump refuses after its single level.
            if (upgradeCount >= upgradeMax) { return false; }
            if (GameManager.Instance.Gold >= GetCostOfNext()) { return true; }
            return false;
        }

        public void Upgrade()
        {
            // The cost is read before upgradeCount increases, so the price paid is the same one
            // CanUpgrade checked.
            GameManager.Instance.Gold -= GetCostOfNext();
            upgradeCount++;
            currentValue += amountPerUpgrade;
        }
    }

    // Public Variables Data
    public static UpgradeData PlayerHealth = new UpgradeData() { upgradeMin = 3, upgradeMax = 16, currentValue = 3, upgradeType = UpgradeType.Health
                                                    , a = 9.6180f, b = 86.0370f, c = -9.4940f};
    public static UpgradeData BonusGold = new UpgradeData() { upgradeMin = 0, upgradeMax = 5, currentValue = 0, upgradeType = UpgradeType.BonusGold
                                                    , a = 18.8116f, b = 180.2590f, c = 292.2460f};
    public static UpgradeData Damage = new UpgradeData() { upgradeMin = 0, upgradeMax = 1, currentValue = 1, upgradeType = UpgradeType.Damage
                                                    , a = 20.3909f, b = 381.2120f, c = 1615.45f};
    public static UpgradeData MoveSpeed = new UpgradeData() { upgradeMin = 0, upgradeMax = 3, currentValue = 40, amountPerUpgrade = 10, upgradeType = UpgradeType.MoveSpeed
                                                    , a = 12.8236f, b = 73.7985f, c = 39.7934f};
    public static UpgradeData DoubleJump = new UpgradeData() { upgradeMin = 0, upgradeMax = 1, currentValue = 0, upgradeType = UpgradeType.DoubleJump
                                                    , a = -1.06099f, b = 126.0670f, c = 374.8530f};
    public static UpgradeData JumpHeight = new UpgradeData() { upgradeMin = 0, upgradeMax = 3, currentValue = 2500, amountPerUpgrade = 166, upgradeType = UpgradeType.JumpHeight
                                                    , a = 5.93149f, b = 88.8286f, c = 108.4850f};

    void Awake()
    {
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }
}
