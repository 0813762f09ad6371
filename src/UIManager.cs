/*
 * Drives the game's screens through four canvas groups that are shown or hidden by setting alpha,
 * interactability and raycast blocking together. Each frame, Update writes depth and gold from
 * GameManager. Reset hides every group and rebuilds one heart image per point of the player's max
 * health, and UpdateHealth then fills or empties those hearts. The shop shows gold, max depth and
 * each upgrade's progress and cost, and refreshes after every purchase. A jump-button handler with
 * a cooldown moves the player on from the game-over or shop screen.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance; any later instance destroys its own GameObject.
    /// </summary>
    public static UIManager Instance = null;

    [SerializeField]
    private CanvasGroup controlsCanvasGroup;
    [SerializeField]
    private CanvasGroup gameplayHUDCanvasGroup;
    [SerializeField]
    private CanvasGroup gameOverCanvasGroup; 
    [SerializeField]
    private CanvasGroup shopCanvasGroup;

    [SerializeField]
    private Transform heartContainer; //Used to hold the heart images in screen space so we can update the player's health visually
    [SerializeField]
    private GameObject heartPrefab;
    [SerializeField]
    private Sprite heartFilled;
    [SerializeField]
    private Sprite heartEmpty;

    [SerializeField]
    private Text depthText;
    [SerializeField]
    private Text goldText;
    [SerializeField]
    private Text shopGoldText;
    [SerializeField]
    private Text killedByText;
    [SerializeField]
    private Text maxDepthText;

    [SerializeField]
    private ParticleSystem upgradeParticles;

    [Header ("Upgrade Screen")]
    [SerializeField]
    private Text healthUpgradeProgress;
    [SerializeField]
    private Text bonusGoldUpgradeProgress;
    [SerializeField]
    private Text damageUpgradeProgress;
    [SerializeField]
    private Text moveSpeedUpgradeProgress;
    [SerializeField]
    private Text doubleJumpUpgradeProgress;
    [SerializeField]
    private Text jumpHeightUpgradeProgress;


    [SerializeField]
    private Text healthUpgradeButtonText;
    [SerializeField]
    private Text bonusGoldUpgradeButtonText;
    [SerializeField]
    private Text damageUpgradeButtonText;
    [SerializeField]
    private Text moveSpeedUpgradeButtonText;
    [SerializeField]
    private Text doubleJumpUpgradeButtonText;
    [SerializeField]
    private Text jumpHeightUpgradeButtonText;


    /// <summary>
    /// Built by Reset, so UpdateHealth depends on Reset having run first.
    /// </summary>
    private List<Image> heartList;

    /// <summary>
    /// Counts down every frame in Update; while it is above zero, JumpButtonPressed does nothing.
    /// </summary>
    private float jumpButtonCooldown = 0;

    /// <summary>
    /// ShowGameOverScreen picks one of these lines at random.
    /// </summary>
    private List<string> killedByReasons = new List<string> {
        "Not paying attention",
        "Badly drawn enemies. Lol",
        "Bad Graphics",
        "A very easy enemy",
        "Being bad at games",
        "time constraints",
        "a boss! JK, get good.",
        "not clicking fast enough",
        "pretending you were good",
        "me. I won.",
        "The easiest enemy",
        "basically level 1",
        "the old gods",
        "the deep ones",
        "a rookie assassin"
    };

    void Awake ()
    {
        if (Instance != null) {
            Destroy (this.gameObject);
            return;
        }
        Instance = this;
    }

    // Start is called before the first frame update
    void Start ()
    {
    }

    //Update is called once per frame
    void Update ()
    {
        // Rewritten every frame, so these labels always match GameManager's current values.
        depthText.text = "Depth: " + GameManager.Instance.CurrentDepth;
        goldText.text = "Gold: " + GameManager.Instance.Gold;

        jumpButtonCooldown -= Time.deltaTime;
    }

    /// <summary>
    /// Hides all screens, then replaces the hearts to match the player's current max health.
    /// </summary>
    public void Reset() {
        SetCanvasGroupNotVisible(gameOverCanvasGroup);
        SetCanvasGroupNotVisible(shopCanvasGroup);
        SetCanvasGroupNotVisible(gameplayHUDCanvasGroup);
        SetCanvasGroupNotVisible(controlsCanvasGroup);

        // Indexes run from the last child down to zero; Destroy takes effect at the end of the
        // frame, so the old hearts stay children until then.
        for(int i = heartContainer.childCount-1; i>=0; i--) {
            Destroy(heartContainer.GetChild (i).transform.gameObject);
        }

        heartList = new List<Image>();
        // Read only here, so a change to max health appears only after the next Reset.
        int numHearts = GameManager.Instance.player.MaxHealth;

        for(int i=0; i<numHearts; i++) {
            GameObject heartObject = Instantiate (heartPrefab, heartContainer);
            Image heartImage = heartObject.GetComponent<Image> ();
            heartList.Add (heartImage);
        }
    }

    // Update the UI to represent the player's health
    public void UpdateHealth() {
        int health = GameManager.Instance.player.Health; //Get player's current health
        for(int i=0; i<heartList.Count; i++) {
            // Hearts fill from the first: with health 2 and three hearts, indices 0 and 1 are
            // filled and index 2 is empty.
            if (health <= i) {
                heartList [i].sprite = heartEmpty;
            } else {
                heartList [i].sprite = heartFilled;
            }
        }
    }

    //Show game over screen with text indicating what killed the player
    public void ShowGameOverScreen() {
        killedByText.text = "You were killed by\n";
        // The integer overload of Random.Range excludes its upper bound, so any index from 0 to
        // Count - 1 can be chosen.
        killedByText.text += killedByReasons [Random.Range (0, killedByReasons.Count)];
        SetCanvasGroupVisible (gameOverCanvasGroup);
    }

    //Shows the gameplay HUD
    public void ShowGameHUD() {
        SetCanvasGroupVisible (gameplayHUDCanvasGroup);
    }

    public void OpenShop() {
        // Refreshed before being shown, so gold, costs and button states are current when the shop
        // opens.
        UpdateShop ();
        SetCanvasGroupVisible (shopCanvasGroup);
        SetCanvasGroupNotVisible (gameplayHUDCanvasGroup);
    }

    //Game over continue button in editor
    public void GameOverContinueButtonClicked() {
        SetCanvasGroupNotVisible (gameOverCanvasGroup);
        GameManager.Instance.Reset ();
    }

    private void SetCanvasGroupVisible(CanvasGroup group) {
        // Visible groups use alpha 0.9 and hidden ones exactly 0; ShowControlsClicked and
        // JumpButtonPressed read alpha to tell which screen is up.
        group.alpha = 0.9f;
        group.interactable = true;
        group.blocksRaycasts = true;
    }

    private void SetCanvasGroupNotVisible(CanvasGroup group) {
        group.alpha = 0f;
        group.interactable = false;
        group.blocksRaycasts = false;
    }

    private void EmitUpgradeParticles() {
        // Emits 75 particles at once and plays a random pickup clip as feedback for a purchase.
        upgradeParticles.Emit (75);
        AudioManager.Instance.PlayRandomClip (AudioManager.Instance.pickupClips);
    }

    /// <summary>
    /// Every upgrade handler follows the same steps: check CanUpgrade, upgrade, play the feedback,
    /// then refresh the shop so the new gold, costs and progress are shown.
    /// </summary>
    public void UpgradeHealthClicked() {
        if (GameStatsManager.PlayerHealth.CanUpgrade ()) {
            GameStatsManager.PlayerHealth.Upgrade ();
            EmitUpgradeParticles ();
            UpdateShop ();
        }
    }

    public void UpgradeBonusGoldClicked() {
        if (GameStatsManager.BonusGold.CanUpgrade ()) {
            GameStatsManager.BonusGold.Upgrade ();
            EmitUpgradeParticles ();
            UpdateShop ();
        }
    }

    public void UpgradeDamageClicked() {
        if (GameStatsManager.Damage.CanUpgrade ()) {
            GameStatsManager.Damage.Upgrade ();
            EmitUpgradeParticles ();
            UpdateShop ();
        }
    }

    public void UpgradeMoveSpeedClicked() {
        if (GameStatsManager.MoveSpeed.CanUpgrade ()) {
            GameStatsManager.MoveSpeed.Upgrade ();
            EmitUpgradeParticles ();
            UpdateShop ();
        }
    }

    public void UpgradeDoubleJumpClicked() {
        if (GameStatsManager.DoubleJump.CanUpgrade ()) {
            GameStatsManager.DoubleJump.Upgrade ();
            EmitUpgradeParticles ();
            UpdateShop ();
        }
    }

    public void UpgradeJumpHeightClicked() {
        if (GameStatsManager.JumpHeight.CanUpgrade ()) {
            GameStatsManager.JumpHeight.Upgrade ();
            EmitUpgradeParticles ();
            UpdateShop ();
        }
    }

    public void StartGameButtonClicked() {
        // Swaps the shop for the HUD before GameManager starts the game.
        SetCanvasGroupNotVisible (shopCanvasGroup);
        SetCanvasGroupVisible (gameplayHUDCanvasGroup);
        GameManager.Instance.StartGame ();
    }
    
    /// <summary>
    /// Writes gold and max depth, then refreshes the progress label and button for each of the six
    /// upgrades.
    /// </summary>
    private void UpdateShop() {
        shopGoldText.text = "GOLD: " + GameManager.Instance.Gold.ToString();
        maxDepthText.text = "Max Depth : " + GameManager.Instance.MaxDepth.ToString ();

        UpdateUpgradeButton (healthUpgradeProgress, healthUpgradeButtonText, GameStatsManager.PlayerHealth);
        UpdateUpgradeButton (bonusGoldUpgradeProgress, bonusGoldUpgradeButtonText, GameStatsManager.BonusGold);
        UpdateUpgradeButton (damageUpgradeProgress, damageUpgradeButtonText, GameStatsManager.Damage);
        UpdateUpgradeButton (moveSpeedUpgradeProgress, moveSpeedUpgradeButtonText, GameStatsManager.MoveSpeed);
        UpdateUpgradeButton (doubleJumpUpgradeProgress, doubleJumpUpgradeButtonText, GameStatsManager.DoubleJump);
        UpdateUpgradeButton (jumpHeightUpgradeProgress, jumpHeightUpgradeButtonText, GameStatsManager.JumpHeight);
    }

    private void UpdateUpgradeButton(Text progressText, Text buttonText, GameStatsManager.UpgradeData upgradeData) {
        progressText.text = GetUpgradeProgressString (upgradeData.upgradeMin, upgradeData.upgradeMax, upgradeData.upgradeCount);
        buttonText.text = GetUpgradeButtonString (upgradeData.GetCostOfNext(), upgradeData.upgradeCount, upgradeData.upgradeMax);

        // The button is enabled when current gold covers GetCostOfNext; the click handlers still
        // call CanUpgrade before upgrading.
        buttonText.GetComponentInParent<Button>().interactable = GameManager.Instance.Gold >= upgradeData.GetCostOfNext();
    }

    private string GetUpgradeProgressString(int min, int max, int progress) {
        // Shows the raw count against the span: with min 0, max 5 and count 2 this gives "2 / 5".
        int range = max - min;
        return string.Format ("{0} / {1}", progress, range);
    }

    private string GetUpgradeButtonString(int cost, int count, int max) {
        // At or above the max count the label reads MAX; otherwise, with a cost of 50, it reads
        // "Upgrade" then "(50 Gold)" on a second line.
        if (count >= max) {
            return "MAX";
        } else {
            return string.Format ("Upgrade\n({0} Gold)", cost);
        }
    }

    public void ShowControlsClicked() {
        // Hidden groups have alpha exactly 0, so this toggles the controls panel on each click.
        if (controlsCanvasGroup.alpha == 0) {
            SetCanvasGroupVisible (controlsCanvasGroup);
        } else {
            SetCanvasGroupNotVisible (controlsCanvasGroup);
        }
    }

    public void JumpButtonPressed() {
        //There's a cooldown so that we don't get double clicks
        if(jumpButtonCooldown > 0) {
            return;
        }
        
        // Any further presses in the next 1.5 seconds are ignored.
        jumpButtonCooldown = 1.5f;

        //If game over is visible, continue
        //else if shop is visible, start the game

        if (gameOverCanvasGroup.alpha > 0.5f && gameOverCanvasGroup.interactable) {
            Debug.Log ("JumpButtonPressed, game over completed");
            
            GameOverContinueButtonClicked();
        } else if (shopCanvasGroup.alpha > 0.5f && shopCanvasGroup.interactable) {
            Debug.Log ("JumpButtonPressed, leaving shop");
            
            StartGameButtonClicked();
        }
    }
}
