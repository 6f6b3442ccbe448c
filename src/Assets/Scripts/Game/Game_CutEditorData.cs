/*
 * Stores the cut-editor tuning for one named data set: combo tiers, force-gauge rules and rewards,
 * force-multiplier ranges, saber width and the combo cut window. Save streams every field to a
 * ".bytes" file in a fixed order, led by a version number. Load reads that same order back. For
 * each field added in a later format, Load checks the file's version and either reads the field or
 * gives it a default, so older files still load.
 */
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;

public class CutEditorData {
    /// <summary>
    /// Save writes under the project's asset folder, and Load looks in the same "Data/CutDatas"
    /// folder through ResourceUtils, so a file is found again by the Name it was saved under.
    /// </summary>
    private string DirectoryName = Application.dataPath+"/Resources/Data/CutDatas/";
    public string Name = string.Empty;

    /// <summary>
    /// Only Load sets this, from the stored count; Save writes cutComboEditorDatas.Length instead,
    /// so after the array is edited this can lag behind it.
    /// </summary>
    public int cutComboEditorDatasCount;
    public CutComboEditorData[] cutComboEditorDatas = new CutComboEditorData[0];

    public ForceGaugeEditorData forceGaugeEditorData = new ForceGaugeEditorData();
    
    /// <summary>
    /// Load only overwrites this for files at CUT_UPDATE_VERSION_6 or later; older files leave the
    /// value the instance already holds.
    /// </summary>
    public float ComboMaxTimeBetweenCuts = 0.25f;

    /// <summary>
    /// Files older than CUT_UPDATE_VERSION_3 store only the Min of each pair, and Load then copies
    /// it into the Max.
    /// </summary>
    public float rotationForceMultiplierMin = 1.0f ;
    public float rotationForceMultiplierMax = 1.0f ;


    public float splitForceMultiplierMin = 1.0f ;
    public float splitForceMultiplierMax = 1.0f ;


    public float saberForceMultiplierMin = 1.0f ;
    public float saberForceMultiplierMax = 1.0f ;
    /// <summary>
    /// Read only from CUT_UPDATE_VERSION_1 on; earlier files keep whatever width the instance
    /// already has.
    /// </summary>
    public float saberWidth = 0.05f;

    /// <summary>
    /// One entry per combo tier. Save and Load stream its fields as numKillsForCombo,
    /// additionPoints, pfxName, forceCharge, which is not the declaration order.
    /// </summary>
    public class CutComboEditorData
    {
        public int numKillsForCombo;
        public int additionPoints;
        public float forceCharge;
        public string pfxName;

        public CutComboEditorData() {
            numKillsForCombo = 0;
            additionPoints = 0;
            forceCharge = 0;
            pfxName = string.Empty;
        }
    }
    
    public class ForceGaugeEditorData
    {
        public float emptyOnMissCharge; 
        public float emptyOnFriendlyKillCharge;
        public float emptyOnNonComboKillCharge; 

        public float emptyGaugeLifeTimeLimit;        
        public float emptyGaugeLifeTimeCharge;

        public float slowTime;
        public float easeInTime;
        public float easeOutTime;
        
        /// <summary>
        /// gaugeRewardsCount is set by Load from the stored count, while Save writes
        /// gaugeRewards.Length.
        /// </summary>
        public ForceGauge.GaugeReward[] gaugeRewards;
        public int gaugeRewardsCount;

        public ForceGaugeEditorData() {
           
            emptyOnMissCharge = emptyOnFriendlyKillCharge = emptyOnNonComboKillCharge = emptyGaugeLifeTimeLimit = slowTime = easeInTime = easeOutTime = emptyGaugeLifeTimeCharge = 0;

            gaugeRewards = new ForceGauge.GaugeReward[0];
        }

    }
    /// <summary>
    /// Needs a non-empty Name and logs and returns without writing otherwise. Layout: version,
    /// name, combo count and entries, gauge values, reward count and rewards, the three Min
    /// multipliers, the three Max multipliers, saberWidth, ComboMaxTimeBetweenCuts. Load reads
    /// exactly this order, so any new field must be added in both places.
    /// </summary>
    public void Save()
    {
        if (Name.Equals(string.Empty))
        {
            Debug.Log("Cut Editor Data: Save failed because target has no name.");
            return;
        }
        MTools.MBinaryWriter file = new MTools.MBinaryWriter( DirectoryName + Name + ".bytes" );
        if (!file.isOpen())
        {
            Debug.Log("Cut Editor Data: failed to create save file for target " + Name + ".");
            return;
        }

        // The version comes first because Load reads it before anything else to decide which later
        // fields are present.
        GameEditorVersions.WriteVersion( file );
        file.Write(Name);
        
        file.Write(cutComboEditorDatas.Length);
        for (int i = 0; i < cutComboEditorDatas.Length; i++)
        {
            file.Write(cutComboEditorDatas[i].numKillsForCombo);
            file.Write(cutComboEditorDatas[i].additionPoints);
            file.Write(cutComboEditorDatas[i].pfxName);
            file.Write(cutComboEditorDatas[i].forceCharge);
        }

        file.Write(forceGaugeEditorData.emptyOnMissCharge);
        file.Write(forceGaugeEditorData.emptyOnFriendlyKillCharge);
        file.Write(forceGaugeEditorData.emptyOnNonComboKillCharge);
        file.Write(forceGaugeEditorData.emptyGaugeLifeTimeLimit);
        file.Write(forceGaugeEditorData.emptyGaugeLifeTimeCharge);
        file.Write(forceGaugeEditorData.slowTime);
        file.Write(forceGaugeEditorData.easeInTime);
        file.Write(forceGaugeEditorData.easeOutTime);
        file.Write(forceGaugeEditorData.gaugeRewards.Length);
        for (int i = 0; i < forceGaugeEditorData.gaugeRewards.Length; i++)
        {
            file.Write(forceGaugeEditorData.gaugeRewards[i].chargeRequired);
            file.Write(forceGaugeEditorData.gaugeRewards[i].chargeToUse);
            file.Write(forceGaugeEditorData.gaugeRewards[i].smartBombName);
            file.Write(forceGaugeEditorData.gaugeRewards[i].bonusMultiplier);
        }
        file.Write(rotationForceMultiplierMin);
        file.Write(saberForceMultiplierMin);
        file.Write(splitForceMultiplierMin);

        file.Write(rotationForceMultiplierMax);
        file.Write(saberForceMultiplierMax);
        file.Write(splitForceMultiplierMax);
        file.Write(saberWidth);

        file.Write(ComboMaxTimeBetweenCuts);
        file.Close();
    }

    /// <summary>
    /// Returns false when the file can't be opened or its version is above CURRENT_VERSION.
    /// Otherwise it fills every field and returns true. Both arrays are replaced with new ones
    /// sized from the stored counts.
    /// </summary>
    public bool Load(string LoadFileName)
    {        
        MTools.MBinaryReader file = ResourceUtils.GetVersionedFileStream(LoadFileName, "Data/CutDatas", "bytes");
        if (file == null)
        {
            Debug.Log("Cut Editor Data: file could not be open " + LoadFileName + ".");
            return false;
        }

        // Any version up to CURRENT_VERSION is accepted; the checks below decide, field by field,
        // whether that field is in the stream.
        int Version = file.ReadInt();
        if (Version > GameEditorVersions.CURRENT_VERSION)
        {
            Debug.Log("Cut Editor Data: file could not be open " + LoadFileName + " because this file version is not supported by the current system.  Do you have latest?");
            file.Close();
            return false;
        }
        Name = file.ReadString();
        
        cutComboEditorDatasCount = file.ReadInt();
        cutComboEditorDatas = new CutComboEditorData[cutComboEditorDatasCount];
        for (int i = 0; i < cutComboEditorDatas.Length; i++)
		{
            cutComboEditorDatas[i] = new CutComboEditorData();
            cutComboEditorDatas[i].numKillsForCombo = file.ReadInt();
            cutComboEditorDatas[i].additionPoints = file.ReadInt();
            cutComboEditorDatas[i].pfxName = file.ReadString();
            // Entries written before CUT_UPDATE_VERSION_2 carry no forceCharge, so nothing is read
            // and the charge is set to 0.
            if (Version >= GameEditorVersions.CUT_UPDATE_VERSION_2)
            {
                cutComboEditorDatas[i].forceCharge = file.ReadSingle();
            }
            else
            {
                cutComboEditorDatas[i].forceCharge = 0;
            }
        }

        if (Version >= GameEditorVersions.CUT_UPDATE_VERSION_5)
        {
            forceGaugeEditorData.emptyOnMissCharge = file.ReadSingle();
            forceGaugeEditorData.emptyOnFriendlyKillCharge = file.ReadSingle();
            forceGaugeEditorData.emptyOnNonComboKillCharge = file.ReadSingle();
        }
        else  //older files: read past the extra data.
        {
            // These are read as ints only to keep the stream position aligned; the three charges
            // are zeroed instead of being taken from them.
            file.ReadInt();
            file.ReadInt();
            file.ReadInt();
            forceGaugeEditorData.emptyOnMissCharge = forceGaugeEditorData.emptyOnFriendlyKillCharge = forceGaugeEditorData.emptyOnNonComboKillCharge = 0;
        }
        // No version check here: every accepted version stores this value at this spot.
        forceGaugeEditorData.emptyGaugeLifeTimeLimit = file.ReadSingle();
        if (Version >= GameEditorVersions.CUT_UPDATE_VERSION_4)
        {
            forceGaugeEditorData.emptyGaugeLifeTimeCharge = file.ReadSingle();
        }
        else
        {
            forceGaugeEditorData.emptyGaugeLifeTimeCharge = 0;
        }
        forceGaugeEditorData.slowTime = file.ReadSingle();
        forceGaugeEditorData.easeInTime = file.ReadSingle();
        forceGaugeEditorData.easeOutTime = file.ReadSingle();
        forceGaugeEditorData.gaugeRewardsCount = file.ReadInt();
        forceGaugeEditorData.gaugeRewards = new ForceGauge.GaugeReward[forceGaugeEditorData.gaugeRewardsCount];
        for (int i = 0; i < forceGaugeEditorData.gaugeRewards.Length; i++)
        {
            forceGaugeEditorData.gaugeRewards[i] = new ForceGauge.GaugeReward();

            if (Version >= GameEditorVersions.CUT_UPDATE_VERSION_2)
            {
                forceGaugeEditorData.gaugeRewards[i].chargeRequired = file.ReadSingle();
            }
            else
            {
                // Older files stored chargeRequired as an int, which is cast, so a stored 50
                // becomes 50.0f.
                forceGaugeEditorData.gaugeRewards[i].chargeRequired = (float)file.ReadInt();
            }

            if (Version >= GameEditorVersions.CUT_UPDATE_VERSION_5)
            {
                forceGaugeEditorData.gaugeRewards[i].chargeToUse = file.ReadSingle();
            }
            else
            {
                // chargeToUse is missing before CUT_UPDATE_VERSION_5, so no bytes are read and the
                // reward gets 0.
                forceGaugeEditorData.gaugeRewards[i].chargeToUse = 0;
            }

            forceGaugeEditorData.gaugeRewards[i].smartBombName = file.ReadString();
            forceGaugeEditorData.gaugeRewards[i].bonusMultiplier = file.ReadSingle();
        }
        rotationForceMultiplierMin = file.ReadSingle();
        saberForceMultiplierMin = file.ReadSingle();
        splitForceMultiplierMin = file.ReadSingle();

        if (Version >= GameEditorVersions.CUT_UPDATE_VERSION_3)
        {
            rotationForceMultiplierMax = file.ReadSingle();
            saberForceMultiplierMax = file.ReadSingle();
            splitForceMultiplierMax = file.ReadSingle();
        }
        else
        {
            // The range collapses to a single value; a stored rotation Min of 1.5 gives 1.5 to
            // 1.5.
            rotationForceMultiplierMax = rotationForceMultiplierMin;
            saberForceMultiplierMax = saberForceMultiplierMin;
            splitForceMultiplierMax = splitForceMultiplierMin;
        }
        if( Version >= GameEditorVersions.CUT_UPDATE_VERSION_1 )
        {
            saberWidth = file.ReadSingle();
        }

        if (Version >= GameEditorVersions.CUT_UPDATE_VERSION_6)
        {
            ComboMaxTimeBetweenCuts = file.ReadSingle();
        }
        
        // Closed only on the success path here; the version-rejection branch closes the file
        // itself before returning.
        file.Close();

        return true;

    }
}
