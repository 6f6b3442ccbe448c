/*
 * Runs one wave as an ordered list of subwaves, where each subwave spawns pooled targets and
 * reports done once all of them have finished. Init must be called before Update. Init initialises
 * every subwave up front and counts the first group, which is the first subwave plus each directly
 * following subwave marked eWithPrev. Update advances only the active group and retires subwaves
 * from its front. When the group is empty, Update opens the next group and chains start delays
 * across it. CleanUp hands every subwave's targets back to the GameFactory pool.
 */
using System.Collections.Generic;
using System;

public class Wave
{

    public string ID;
    public int Difficulty = 0;

    // list of sub waves contained by the wave
    public SubWave[] SubWaves;

    // for the current wave, this index points to the first subwave in a sequence 
    private int subWaveIndex = 0;

    // the number of subs waves that are processing in sequence (this number is greater than one if there are SyvWAve.SubWaveSequenceSequenceType.With in the sequence
    private int subWavesUpdating = 0;

    /// <summary>
    /// The subwave array is stored by reference, so Init and Update change startDelay and targets
    /// on the caller's SubWave objects.
    /// </summary>
    public Wave(string inID, int inDifficulty, SubWave[] inSubWaves)
    {
        ID = inID;
        Difficulty = inDifficulty;
        SubWaves = inSubWaves;
    }

    /// <summary>
    /// An empty wave completes on its first Update, because a subWaveIndex of 0 already reaches the
    /// length of 0.
    /// </summary>
    public Wave()
    {
        ID = string.Empty;
        Difficulty = 0;
        SubWaves = new SubWave[0];
    }

    // update all sub waves
    // if all sub waves have completed return true
    public bool Update(float dt, GameMode gameMode)
    {

        // Only the active window from subWaveIndex to subWaveIndex + subWavesUpdating is updated.
        // Later subwaves wait untouched, so their targets stay idle until their group opens.
        for (int i = subWaveIndex; i < SubWaves.Length && i < subWaveIndex + subWavesUpdating; ++i)
        {
            SubWave subWave = (SubWave)SubWaves[i];
            if (subWave.Update(dt, gameMode))
            {
                // A subwave is retired only when it is at the front of the window. subWaveIndex
                // goes up and subWavesUpdating goes down together, so the loop bound stays the
                // same and the next i is the new front, which can retire in the same pass.
                // Example: in a window of 2..4, subwaves 3 and 4 already report done but 2 does
                // not. Nothing retires until 2 finishes; then 2, 3 and 4 all retire in one call,
                // because a subwave with no targets keeps returning true.
                if (i <= subWaveIndex)
                {
                    subWaveIndex++;
                    subWavesUpdating--;

                    subWave.CleanUp();
                }
            }
        }

        // This is checked before a new group opens, so the call that retires the last subwave
        // reports the wave complete.
        if (subWaveIndex >= SubWaves.Length)
        {
            return true;
        }

        // The window is empty only after its whole group has retired. The new group is counted
        // here but is first updated on the next call.
        if (subWavesUpdating == 0 && subWaveIndex < SubWaves.Length)
        {
            float currentDelay = 0;
            for (int i = subWaveIndex; i < SubWaves.Length; i++)
            {
                // The group is the subwave at subWaveIndex plus each following eWithPrev subwave,
                // stopping at the first one that is not. Each start delay is added to the previous
                // one, so delays of 1, 2 and 0.5 become 1, 3 and 3.5 seconds after the group's
                // first update.
                if (i == subWaveIndex || SubWaves[i].sequenceType == SubWaveEditorData.SubWaveTargetSequenceType.eWithPrev)
                {
                    subWavesUpdating++;

                    SubWaves[i].startDelay += currentDelay;
                    currentDelay = SubWaves[i].startDelay;
                }
                else
                {
                    break;
                }
            }


        }

        return false;
    }

    // Reset the sequence state and initialise all sub waves
    public void Init()
    {
        if (UnityEngine.Debug.isDebugBuild || UIPreferences.IsConsoleLog)
        {
            UnityEngine.Debug.Log("Init Wave Name: " + ID);
        }
        subWaveIndex = 0;
        subWavesUpdating = 0;

        // count stays true while the leading run of subwaves forms the first group. Every subwave
        // is still initialised, so all targets of the wave are drawn from the pool here. Unlike
        // the groups opened in Update, the first group's start delays are not chained.
        bool count = true;
        for (int i = 0; i < SubWaves.Length; ++i)
        {
            if (count)
            {
                if (i == 0 || SubWaves[i].sequenceType == SubWaveEditorData.SubWaveTargetSequenceType.eWithPrev)
                {
                    subWavesUpdating++;
                }
                else
                {
                    count = false;
                }
            }
            SubWaves[i].Init();
        }
    }

    /// <summary>
    /// Returns every subwave's targets to the pool. It does not reset subWaveIndex, so Init must
    /// run before the wave is updated again.
    /// </summary>
    public void CleanUp()
    {
        for (int i = 0; i < SubWaves.Length; ++i)
        {
            SubWaves[i].CleanUp();
        }
    }

    /// <summary>
    /// One spawn batch. Init picks target names, takes targets from the GameFactory and places them
    /// at spawn points. Update waits out startDelay and then ticks the targets until each one
    /// reports finished.
    /// </summary>
    public class SubWave
    {

        /// <summary>
        /// Init replaces this with a copied array of the same entries.
        /// </summary>
        public SpawnPointEditorData[] spawnPointDatas;
        public SubWaveEditorData.SubWaveSpawnPointSelectionType subWaveSpawnPointSelectionType;
        /// <summary>
        /// Range for the random gap that Init adds to timeToTarget between consecutive targets.
        /// </summary>
        public float minInterval, maxInterval;

        /// <summary>
        /// Starts at startDelayMin. Init rerolls it within startDelayMin to startDelayMax, and
        /// Wave.Update may raise it when this subwave's group opens.
        /// </summary>
        public float startDelay;
        private float startDelayMin;
        private float startDelayMax;
        /// <summary>
        /// Game-time seconds accumulated by Update and scaled by GameTime.timeScale. Reset to zero
        /// at the end of a successful Init.
        /// </summary>
        private float timeSinceStart;

        /// <summary>
        /// Upper bound on the targets spawned; Init spawns fewer when it runs out of usable names.
        /// </summary>
        public int numTargets;
        public string[] targetNames;
        public SubWaveEditorData.SubWaveTargetSelectionType targetSelectionType;
        public string targetGroupName;

        /// <summary>
        /// Targets currently owned by this subwave. Each one is returned to the GameFactory when it
        /// finishes or on CleanUp.
        /// </summary>
        public MTools.MArray targets;
        /// <summary>
        /// eWithPrev joins this subwave to the previous one's group in Wave.
        /// </summary>
        public SubWaveEditorData.SubWaveTargetSequenceType sequenceType;



        public SubWave(SubWaveEditorData.SubWaveSpawnPointSelectionType inSubWaveSpawnPointSelectionType, SpawnPointEditorData[] inSpawnPointDatas, float inMinInterval, float inMaxInterval, float inStartDelayMin, float inStartDelayMax, int inNumTargets, string[] inTargetNames, string inTargetGroupName, SubWaveEditorData.SubWaveTargetSelectionType inTargetSelectionType, SubWaveEditorData.SubWaveTargetSequenceType inSequenceType)
        {
            spawnPointDatas = inSpawnPointDatas;
            subWaveSpawnPointSelectionType = inSubWaveSpawnPointSelectionType;
            targetSelectionType = inTargetSelectionType;
            targetGroupName = inTargetGroupName;
            minInterval = inMinInterval;
            maxInterval = inMaxInterval;
            startDelayMin = inStartDelayMin;
            startDelayMax = inStartDelayMax;

            startDelay = startDelayMin;

            numTargets = inNumTargets;
            targetNames = inTargetNames;

            sequenceType = inSequenceType;


            targets = new MTools.MArray();

        }

        /// <summary>
        /// Returns false without spawning when a spawn point name cannot be found, when no target
        /// names are available or when there are no spawn points.
        /// </summary>
        public bool Init()
        {
            startDelay = UnityEngine.Random.Range(startDelayMin, startDelayMax);

            int spawnPointDataCount = spawnPointDatas.Length;
            MTools.MArray emptySpawnPointDatasIndex = MTools.MArrayFactory.MArray(spawnPointDataCount);
            for (int i = 0; i < spawnPointDataCount; ++i)
            {
                SpawnPointManager.SpawnPoint spawnPoint = SpawnPointManager.Instance.GetSpawnPointByName(spawnPointDatas[i].name);
                if (spawnPoint == null)
                {
                    emptySpawnPointDatasIndex.addObject(i);
                    UnityEngine.Debug.Log("SubWave : failed to locate spawn point with name " + spawnPointDatas[i].name + ".");
                    return false;
                }
            }

            // A missing spawn point returns above, so numSkippedIndexes is zero here and
            // numUsedDatas equals the full count.
            int numSkippedIndexes = emptySpawnPointDatasIndex.count();
            int numUsedDatas = spawnPointDataCount - numSkippedIndexes;
            SpawnPointEditorData[] newSpawnPointDatas = new SpawnPointEditorData[spawnPointDataCount];

            bool validIndex = true;
            int j = 0;
            int newArrayIndex = 0;
            for (; j < numUsedDatas; ++j)
            {
                validIndex = true;
                for (int i = 0; i < numSkippedIndexes; ++i)
                {
                    if (j == (int)emptySpawnPointDatasIndex.objectAtIndex(i))
                    {
                        validIndex = false;
                        break;
                    }
                }

                if (!validIndex)
                {
                    continue;
                }

                // Each kept entry is copied field by field (name, velocity range, DOF range) into
                // a new object, so the subwave no longer references the original entries.
                SpawnPointEditorData newSpawnPointData = new SpawnPointEditorData();
                SpawnPointEditorData original = spawnPointDatas[j];

                newSpawnPointData = new SpawnPointEditorData();
                newSpawnPointData.name = original.name;
                newSpawnPointData.minVelocityMagnitude = original.minVelocityMagnitude;
                newSpawnPointData.maxVelocityMagnitude = original.maxVelocityMagnitude;
                newSpawnPointData.minDOF = original.minDOF;
                newSpawnPointData.maxDOF = original.maxDOF;

                newSpawnPointDatas[newArrayIndex] = newSpawnPointData;
                newArrayIndex++;
            }

            spawnPointDatas = newSpawnPointDatas;
            MTools.MArrayFactory.ReturnMArray(emptySpawnPointDatasIndex);

            // With group selection, the names come from the game mode's target group and are
            // replaced on every Init. Without a game mode or a groups manager the list stays
            // empty, and Init fails below.
            if (targetSelectionType == SubWaveEditorData.SubWaveTargetSelectionType.eTargetGroup)
            {
                targetNames = new string[0];
                if (Game.Instance.gameMode != null && Game.Instance.gameMode.targetGroupsManager != null)
                {
                    targetNames = Game.Instance.gameMode.targetGroupsManager.GetTargetGroup(targetGroupName).ToArray();
                }
            }

            // determine if this sub wave has any targets
            if (targetNames.Length <= 0)
            {

                UnityEngine.Debug.Log("SubWave : sub wave cannot be created because no targets are assigned to spawn.");
                return false;

            }

            // determine if this sub wave has any waypoints
            if (spawnPointDatas.Length <= 0)
            {
                UnityEngine.Debug.Log("SubWave : sub wave cannot be created because no spawn points are assigned to wave.");
                return false;
            }

            // clean up if necessary
            if (targets == null)
            {
                targets = new MTools.MArray();
            }
            else if (targets.count() != 0)
            {
                targets.fullClear();
            }

            string targetName;

            float timeToTarget = 0.0f;
            List<string> usedNamesList = new List<string>();
            List<Target> currentTargets = GameFactory.Instance.activeTargets;
            // A name is dropped when the first active target with that name is unique. Names of
            // non-unique targets always stay.
            for (int nameIndex = 0; nameIndex < targetNames.Length; nameIndex++)
            {
                bool isValidName = true;
                for (int i = 0; i < currentTargets.Count; i++)
                {
                    Target target = currentTargets[i];
                    if (target.name.Equals(targetNames[nameIndex]))
                    {
                        if (target.IsUnique)
                        {
                            isValidName = false;
                        }
                        break;
                    }
                }
                if (isValidName)
                {
                    usedNamesList.Add(targetNames[nameIndex]);
                }
            }

            for (int i = 0; i < numTargets; i++)
            {
                // Stops early when no usable names remain, so fewer than numTargets targets may
                // spawn.
                if (usedNamesList.Count <= 0)
                {
                    break;
                }
                targetName = usedNamesList[UnityEngine.Random.Range(0, usedNamesList.Count)];
                Target target = (Target)GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eTarget, targetName);
                // A unique target's name is removed so the same subwave cannot take it twice.
                if (target.IsUnique)
                {
                    usedNamesList.Remove(targetName);
                }

                int spawnPointIndex;
                if (subWaveSpawnPointSelectionType == SubWaveEditorData.SubWaveSpawnPointSelectionType.eRandom)
                {
                    spawnPointIndex = ChooseRandomSpawnPoint(target);
                }
                else
                {
                    // Sequential selection cycles through the spawn points: with 3 points and 5
                    // targets the indices are 0, 1, 2, 0, 1.
                    spawnPointIndex = i % spawnPointDatas.Length;
                }
                var spawnPointData = spawnPointDatas[spawnPointIndex];
                // Occupancy is recorded per side so that ChooseRandomSpawnPoint can keep later
                // friendly and hostile targets apart.
                if (target.IsFriendly())
                {
                    Game.Instance.gameMode.occupiedByFriendly.Add(spawnPointData.name);
                }
                else
                {
                    Game.Instance.gameMode.occupiedByTarget.Add(spawnPointData.name);
                }
                var spawnPoint = SpawnPointManager.Instance.GetSpawnPointByName(spawnPointData.name);
                // timeToTarget staggers the targets. The first gets 0 and each next one adds a
                // random gap, so with a 1 to 2 second range the values might be 0, 1.4 and 3.1.
                target.Initialize(spawnPoint.transform.position, spawnPoint.transform.rotation, UnityEngine.Random.Range(spawnPointData.minVelocityMagnitude, spawnPointData.maxVelocityMagnitude), spawnPointData.minDOF, spawnPointData.maxDOF, timeToTarget);
                timeToTarget += UnityEngine.Random.Range(minInterval, maxInterval);

                targets.addObject(target);
            }

            timeSinceStart = 0.0f;

            return true;
        }

        /// <summary>
        /// A friendly target avoids points taken by hostile targets, and the reverse. If every
        /// point is taken, it falls back to any index. The int overload of Random.Range excludes
        /// its upper bound, so results stay inside the array.
        /// </summary>
        private int ChooseRandomSpawnPoint(Target target)
        {
            var occupiedList = target.IsFriendly() ? Game.Instance.gameMode.occupiedByTarget : Game.Instance.gameMode.occupiedByFriendly;
            List<int> unoccupiedIndices = new List<int>();
            for (int i = 0; i < spawnPointDatas.Length; i++)
            {
                if (!occupiedList.Contains(spawnPointDatas[i].name))
                {
                    unoccupiedIndices.Add(i);
                }
            }
            // We don't have enough spawn points for everyone - choose one at random.
            if (unoccupiedIndices.Count < 1)
            {
                return UnityEngine.Random.Range(0, spawnPointDatas.Length);
            }
            return unoccupiedIndices[UnityEngine.Random.Range(0, unoccupiedIndices.Count)];
        }

        /// <summary>
        /// Returns each target to the pool under its own ID, then clears the list.
        /// </summary>
        public void CleanUp()
        {
            for (int i = 0; i < targets.count(); ++i)
            {
                Target target = (Target)targets.objectAtIndex(i);
                GameFactory.Instance.ReturnObject(target, GameFactoryBaseObj.GameFactoryObjIDs.eTarget, target.ID);
            }
            targets.fullClear();
        }

        //if there are no more targets then return true
        public bool Update(float dt, GameMode gameMode)
        {
            // The delay and the target updates both use game time scaled by GameTime.timeScale.
            timeSinceStart += dt * GameTime.timeScale;

            if (timeSinceStart < startDelay)
            {
                return false;
            }

            for (int i = 0; i < targets.count(); i++)
            {
                Target currentTarget = (Target)targets.objectAtIndex(i);
                // A finished target is returned to the pool at once and removed. i-- makes the
                // loop revisit the index that the next target has shifted into.
                if (currentTarget.UpdateTarget(dt, gameMode))
                {
                    GameFactory.Instance.ReturnObject(currentTarget, GameFactoryBaseObj.GameFactoryObjIDs.eTarget, currentTarget.ID);
                    targets.removeObjectAtIndex(i);
                    i--;
                }
            }

            // A subwave that spawned no targets reports done as soon as its delay has passed.
            return (targets.count() == 0);
        }

    }
}
