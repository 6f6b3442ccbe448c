/*
 * Tracks the player's soft and hard currency and turns round progress into currency drops.
 * StartRound picks a random guaranteed amount and builds a distribution for it. HandleKill then
 * gives out slices of that distribution as waves are completed, by spawning drops through
 * CurrencyDrops. A drop credits its amount either at once or through KillDrop when it finishes,
 * depending on its cutForCash flag. The balances and deduction are saved and loaded through the
 * GameFile overrides.
 */
using UnityEngine;
using static GameFile;
using MTools;

public class Economy : GameFileBase
{
    #region Data
    private const int DEFAULT_SOFT_CURRENCY = 0;
    private const int DEFAULT_HARD_CURRENCY = 8;
    /// <summary>
    /// Starting balances used when "FreemiumVersion" is off and "PromoEnabled" is on.
    /// </summary>
    private const int ZALNOTIA_SOFT_CURRENCY = 1000000;
    private const int ZALNOTIA_HARD_CURRENCY = 10000;

    private const int FREE_SOFT_CURRENCY = 0;
    private const int FREE_HARD_CURRENCY = 4;
    #endregion


    #region Variables
    private int softCurrency;
    private int hardCurrency;

    private int guaranteedCurrency;         //when a target is killed, currency is awarded to the player.  a portion of that currency will go towards this amount.
    private int guaranteedCurrencyObtained;     //this is the currency that has been earned that towards the guaranteedCurrency
    private int guaranteedCurrencyDeduction;            //when the player leaves a round before the round finished, currency that was earned is not added to the economy, and this variable is changes accordingly.

    private int gaugeCurrencyPeak;      //any currency earned from cutting targets in a combo
    private int gaugeCurrencyObtained;      //this is the currency that has been earned if the target was killed during a combo.

    /// <summary>
    /// Built by StartRound. totalWaves stays 0 until then, so HandleKill returns early and never
    /// reaches this null distribution before a round starts.
    /// </summary>
    private RandomDistribution.DistributionData guaranteedCurrencyDistribution;

    private int totalWaves;     //this is the total number of waves for this game.
    private int currentWave;    //this is the wave that the user is currently on.

    private CurrencyDrops currencyDrops;
    /// <summary>
    /// Static, so it affects every Economy instance; while it is false, HandleKill gives out
    /// nothing.
    /// </summary>
    public static bool CurrencyDropsEnabled = true;
    #endregion
    
    #region Properties
    public int SoftCurrency
    {
        get
        {
            return softCurrency;
        }
    }
    public int HardCurrency
    {
        get
        {
            return hardCurrency;
        }
    }

    /// <summary>
    /// A per-round total, because StartRound resets both parts. Since AddCurrency zeroes the gauge
    /// part, this equals the guaranteed part.
    /// </summary>
    public int currencyEarned
    {
        get
        {
            return gaugeCurrencyObtained + guaranteedCurrencyObtained;
        }
    }
    #endregion

    #region Game Logic
    /// <summary>
    /// "FreemiumVersion" is checked first and wins over "PromoEnabled"; if neither is on, the
    /// default balances apply.
    /// </summary>
    public Economy() 
    {
	    hardCurrency = softCurrency = guaranteedCurrency = guaranteedCurrencyObtained = guaranteedCurrencyDeduction = gaugeCurrencyPeak = gaugeCurrencyObtained = totalWaves = currentWave = 0;
        guaranteedCurrencyDistribution = null;
        // KillDrop is handed to every drop as its completion callback, so drops flagged cutForCash
        // credit the balance when they finish.
        currencyDrops = new CurrencyDrops(new CurrencyDrop.DropDone(KillDrop));

        if (ApplicationSettings.Instance.BoolWithKey("FreemiumVersion"))
        {
            softCurrency = FREE_SOFT_CURRENCY;
            hardCurrency = FREE_HARD_CURRENCY;
        }
        else if (!ApplicationSettings.Instance.BoolWithKey("PromoEnabled"))
        {
            softCurrency = DEFAULT_SOFT_CURRENCY;
            hardCurrency = DEFAULT_HARD_CURRENCY;
        }
        else
        {

            softCurrency = ZALNOTIA_SOFT_CURRENCY;
            hardCurrency = ZALNOTIA_HARD_CURRENCY;
        }
    }

    public void StartRound()
    {
        gaugeCurrencyPeak = guaranteedCurrencyDeduction = 0;
        // A 50/50 roll makes the round's guaranteed total either 1 or 0.
        if (Random.Range(0.0f, 1.0f) < 0.5f)
        {
            guaranteedCurrency = 1;
        }
        else
        {
            guaranteedCurrency = 0;
        }
        currentWave = guaranteedCurrencyObtained = gaugeCurrencyObtained = 0;
        totalWaves = Game.Instance.gameMode.TotalWaves;
        // HandleKill reads slices of this distribution by wave progress, so the round's whole
        // guaranteed amount is given out by the last wave.
        guaranteedCurrencyDistribution = RandomDistribution.Distribute(guaranteedCurrency,100);
    }

    public void EndRound()
    {
        guaranteedCurrencyDeduction = 0;
        currencyDrops.ReturnAllDrops();
    }
    
    
    /// <summary>
    /// Does nothing until a wave boundary has been crossed since the last payout, so several kills
    /// within one wave trigger at most one drop.
    /// </summary>
    public void HandleKill(Vector3 pos, int gaugeCurrencyAddition)
    {
        if (totalWaves == 0 || !CurrencyDropsEnabled)
        {
            return;
        }
        int previousWave = currentWave;
        // Max keeps the wave from moving backwards. With TotalWaves 5 and RemainingWaves 3 this
        // gives 2.
        currentWave = Mathf.Max(previousWave, Game.Instance.gameMode.TotalWaves - Game.Instance.RemainingWaves);
        if (currentWave == previousWave)        //make sure something has changed before adding currency drops.
        {
            return;
        }
        // Going from wave 1 to wave 2 of 5 passes the fractions 0.2 and 0.4, and the amount
        // GetValueDifference returns for that span becomes the drop.
        AddCurrency(pos,guaranteedCurrencyDistribution.GetValueDifference((float)previousWave/(float)totalWaves, (float)currentWave /(float)totalWaves), gaugeCurrencyAddition);
    }



    private void AddCurrency(Vector3 pos, int currencyAddition, int gaugeCurrencyAddition)
    {
        gaugeCurrencyAddition = 0;              //we are no longer giving gauge currency, we are giving guaranteedcurrency currency for energy.. and the value is set at random.
        int currencyToAdd = currencyAddition + gaugeCurrencyAddition;
        if (currencyToAdd <= 0)
        {
            return;
        }
        // CreateDrop can return null when no drop prefab is available. The amount is still added
        // to guaranteedCurrencyObtained below, but it does not reach the balances.
        CurrencyDrop currencyDrop = currencyDrops.CreateDrop(pos, currencyToAdd);
        // Drops not flagged cutForCash pay out here; flagged drops pay in KillDrop, so each drop
        // is credited in only one place.
        if (currencyDrop != null && !currencyDrop.cutForCash)
        {
            if (currencyDrop.isHardCurrency)
            {
                hardCurrency+= currencyDrop.currencyAmount;
            }
            else
            {
                softCurrency += currencyDrop.currencyAmount;
            }
        }
        gaugeCurrencyObtained += gaugeCurrencyAddition;
        guaranteedCurrencyObtained += currencyAddition;
    }

    private void KillDrop(CurrencyDrop drop)
    {
        if (drop.cutForCash)
        {
            if (drop.isHardCurrency)
            {
                hardCurrency += drop.currencyAmount;
            }
            else
            {
                softCurrency += drop.currencyAmount;
            }
        }

        // The floating text always reads "+1", whatever the drop's amount.
        Game.Instance.cutManager.CreateKillText(drop.transform.position, "+1", "TOOTH", 0, false, false, 0, "icon_tooth");
        // This removes the drop from tracking and sends it back to the factory, so it must not be
        // used after this line.
        currencyDrops.ReturnDrop(drop);
    }

    #endregion

    #region GameFile Implementation
    public override string FileID()
    {
        return "ECO";
    }

    /// <summary>
    /// Must read in the same order Write uses: soft, hard, then deduction. The per-round fields are
    /// not persisted.
    /// </summary>
    public override void Read(GameFileReader file)
    {
        softCurrency = file.ReadInt();
        hardCurrency = file.ReadInt();
        guaranteedCurrencyDeduction = file.ReadInt();
    }

    public override void Write(GameFileWriter file)
    {
        file.Write(softCurrency);
        file.Write(hardCurrency);
        file.Write(guaranteedCurrencyDeduction);
    }

    public override short FileVersion()
    {
        return 0;
    }
    #endregion

    #region Access to Currency
    /// <summary>
    /// Adjust the soft currency amount
    /// </summary>
    /// <param name="adjust">Amount</param>
    public void AdjustSoftCurrency(int adjust)
    {
	    // Clamps at zero: a balance of 3 adjusted by -5 ends at 0, not -2.
	    softCurrency += adjust;
	    if (softCurrency < 0)
	    {
		    softCurrency = 0;
	    }
    }
    /// <summary>
    /// Adjust the hard currency amount
    /// </summary>
    /// <param name="adjust">Amount</param>
    public void AdjustHardCurrency(int adjust)
    {
	    // Same zero clamp as soft currency.
	    hardCurrency += adjust;
	    if (hardCurrency < 0)
	    {
		    hardCurrency = 0;
	    }
    }
    #endregion
    /// <summary>
    /// Holds one descriptor for each drop prefab in the "CurrencyDrops" bundle, plus the drops
    /// currently in play.
    /// </summary>
    private class CurrencyDrops
    {
        
        private class Data
        {
            public int minCurrency;
            public string id;
            public Data(string inID, int inMinCurrency)
            {
                id = inID;
                minCurrency = inMinCurrency;
            }
        }

        /// <summary>
        /// One slot per bundle asset, left null where the factory produced no drop. The array stays
        /// null if the bundle or its component is missing, and CreateDrop then returns null.
        /// </summary>
        private Data[] data;
        private CurrencyDrop.DropDone killDropDelegate;
        private MArray<CurrencyDrop> currencyDrops;


        public CurrencyDrops(CurrencyDrop.DropDone inKillDropDelegate)
        {
            currencyDrops = new MArray<CurrencyDrop>();
            killDropDelegate = inKillDropDelegate;
            
            
            GameObject currencyDropsBundle = AssetManager.Instance.FindPrefab("CurrencyDrops");
            if (currencyDropsBundle == null)
            {
                return;
            }
            AssetBundleBase assetBundle = currencyDropsBundle.gameObject.GetComponent<AssetBundleBase>() as AssetBundleBase;
            if (assetBundle == null)
            {
                return;
            }
            int numDropTypes = assetBundle.assets.Count;
            data = new Data[numDropTypes];
            string id = null;
            CurrencyDrop drop = null;
            for (int i = 0; i < numDropTypes; i++)
            {
                data[i] = null;
                id = assetBundle.assets[i].name;
                // A drop is fetched only to read its minCurrency and is returned to the factory at
                // once.
                drop = (CurrencyDrop)GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eCurrencyDrop, id);
                if (drop == null)
                {
                    continue;
                }
                data[i] = new Data(id, drop.minCurrency);
                GameFactory.Instance.ReturnObject(drop, GameFactoryBaseObj.GameFactoryObjIDs.eCurrencyDrop, id);
            }
        }


        /// <summary>
        /// Chooses a drop type from the amount, spawns it at pos with that amount, and tracks it
        /// until it is returned.
        /// </summary>
        public CurrencyDrop CreateDrop(Vector3 pos, int currencyAmount)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            int index = data.Length - 1;

            // Scans from the last slot down and stops at the first non-null entry whose
            // minCurrency is at most the amount. With minimums 1, 5, 20 and amount 7, it skips 20
            // and picks 5.
            while (index >=0 && (data[index] == null || currencyAmount < data[index].minCurrency))
            {
                index--;
            }
            // Reached only when no entry qualified, for example an amount below every minimum.
            // Slot 0 is then tried first.
            if (index < 0)
            {
                index = 0;
            }
            if (data[index] == null)
            {
                while (data[index] == null)
                {
                    if (index == 0)
                    {
                        break;
                    }
                    index--;
                }
                // If slot 0 is empty too, the search moves upward to the first non-null slot; it
                // returns null only when every slot is null.
                if (data[index] == null)
                {
                    while (data[index] == null)
                    {
                        if (index == data.Length-1)
                        {
                            break;
                        }
                        index++;
                    }
                }
            }
            if (data[index] == null)
            {
                return null;
            }

            CurrencyDrop drop = (CurrencyDrop)GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eCurrencyDrop, data[index].id);
            if (drop == null)
            {
                return null;
            }
            drop.Init(killDropDelegate);
            drop.transform.position = pos;
            drop.currencyAmount = currencyAmount;
            // Tracked so that EndRound's ReturnAllDrops can recall drops still on screen.
            currencyDrops.addObject(drop);
            return drop;
        }

        public void ReturnAllDrops()
        {
            int num = currencyDrops.count();
            CurrencyDrop drop;
            for (int i = 0; i < num; i++)
            {
                drop = currencyDrops.objectAtIndex(i);
                // The drop's object name is used as its factory id when it is returned.
                GameFactory.Instance.ReturnObject(drop, GameFactoryBaseObj.GameFactoryObjIDs.eCurrencyDrop, drop.name);
            }
            currencyDrops.clear();
        }

        public void ReturnDrop(CurrencyDrop drop)
        {
            int num = currencyDrops.count();
            for (int i = 0; i < num; i++)
            {
                // Only the first match is removed. A drop not in the list is still returned to the
                // factory below.
                if (drop == currencyDrops.objectAtIndex(i))
                {
                    currencyDrops.removeObjectAtIndex(i);
                    break;
                }
            }
            GameFactory.Instance.ReturnObject(drop, GameFactoryBaseObj.GameFactoryObjIDs.eCurrencyDrop, drop.name);
            
            // Fires once the factory reports no active drops left, that is, when the last drop
            // leaves the screen.
            if( GameFactory.Instance.activeCurrencyDrops.Count == 0 )
            {
                ZombieTossTutorial.Instance.Trigger( ZombieTossTutorial.Instance.LastCurrencyIconGoneTrigger );
            }
        }
    }
}
