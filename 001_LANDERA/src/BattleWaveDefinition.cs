/*
 * Parses one battle wave from a remote Hashtable into a definition holding its stage, priority and
 * a list of enemy spawn entries, then files it in a static map of waves grouped by stage ID. Each
 * ParseRemote call creates the stage's OrderedList on first use and adds the new wave to it with
 * its Priority. GetWaveList reads that map back for one stage, and ClearDefinition empties it so
 * waves can be parsed again.
 */
using System.Collections;
using System.Collections.Generic;
using Toast;
using Toast.Chameleon;

public class BattleWaveDefinition : IKeyDefinitionData
{
    #region Inner Classes
    /// <summary>
    /// One enemy spawn inside a wave, filled from one entry of the remote "enemy" list.
    /// </summary>
    public class WaveEnemyData
    {
        private string enemyID;
        private float offset_X;
        private float delay;
        private int level;

        public string EnemyID
        {
            get { return enemyID; }
            set { enemyID = value; }
        }

        public float Offset_X 
        {
			get{return offset_X;}
			set{offset_X = value;}
		}

        public float Delay
        {
            get { return delay; }
            set { delay = value; }
        }

        public int Level
        {
            get { return level; }
            set { level = value; }
        }
    }
    #endregion
    #region Fields
    private string id;
    private List<WaveEnemyData> enemyDatas = new List<WaveEnemyData>();
    private string stageID;
    private int priority;
    #endregion

    #region Static Methods
    /// <summary>
    /// Shared by every wave definition, filled only by ParseRemote and emptied by ClearDefinition;
    /// keys are StageID values.
    /// </summary>
    private static Dictionary<string, OrderedList<BattleWaveDefinition>> orderedListByStage = new Dictionary<string, OrderedList<BattleWaveDefinition>>();
    #endregion

    #region Instance Methods
    public string GetDefinitionKeyName()
    {
        return this.id;
    }

    public void DisposeDefinition()
    {
    }

    public void UpdateOutsideLink()
    {
    }
    #endregion

    #region Properties
    public static Dictionary<string, OrderedList<BattleWaveDefinition>> OrderedListByStage
    {
        get { return BattleWaveDefinition.orderedListByStage; }
    }

    public List<WaveEnemyData> EnemyDatas
    {
        get { return enemyDatas; }
        set { enemyDatas = value; }
    }

    public string ID
    {
        get { return id; }
        set { id = value; }
    }

    public string StageID
    {
        get { return stageID; }
        set { stageID = value; }
    }

    public int Priority
    {
        get { return priority; }
        set { priority = value; }
    }
    #endregion

    /// <summary>
    /// Returns the stage's OrderedList through its List type, or null when no wave for that stage
    /// has been parsed since the last ClearDefinition.
    /// </summary>
    public static List<BattleWaveDefinition> GetWaveList(string stage_id)
    {
        OrderedList<BattleWaveDefinition> result = null;
        if (OrderedListByStage.TryGetValue(stage_id, out result))
        {
            return result;
        }

        return null;
    }

    public static void ClearDefinition()
    {
        orderedListByStage.Clear();
    }

    public static BattleWaveDefinition ParseRemote(Hashtable h)
    {
        BattleWaveDefinition def = new BattleWaveDefinition();

        foreach (string key in h.Keys)
        {
            switch (key)
            {
                case "id":
                    def.ID = h[key] as string;
                    break;
                case "stage_id":
                    def.StageID = h[key] as string;
                    break;
                case "priority":
                    // The boxed value must be a float, since unboxing demands the exact type; a
                    // value of 3.7 is truncated to priority 3.
                    def.Priority = (int)(float)h[key];
                    break;
                case "enemy":
					// "enemy" must hold an ArrayList of Hashtables; each table becomes one
					// WaveEnemyData, and keys other than the four below are ignored.
					ArrayList enemyObjectList = h[key] as ArrayList;
					foreach (Hashtable item in enemyObjectList)
                    {
						WaveEnemyData waveEnemyData = new WaveEnemyData();
						foreach(string enemyKey in item.Keys){
							switch(enemyKey){
							case "id":
								waveEnemyData.EnemyID = item[enemyKey] as string;
								break;
							case "offset_x":
								waveEnemyData.Offset_X = (float)item[enemyKey];
								break;
							case "delay":
								waveEnemyData.Delay = (float)item[enemyKey];
								break;
							case "level":
								// Level arrives as a float and is truncated, so 12.9 becomes level
								// 12.
								float lv = (float)item[enemyKey];
								waveEnemyData.Level = (int)lv;
								break;
							}
					    }
						def.EnemyDatas.Add(waveEnemyData);
                    }
                    break;
            }
        }

        // StageID must be set by this point, because a null dictionary key throws
        // ArgumentNullException.
        if (BattleWaveDefinition.orderedListByStage.ContainsKey(def.StageID) == true)
        {
            BattleWaveDefinition.orderedListByStage[def.StageID].Add(def.Priority, def);
        }
        else
        {
            OrderedList<BattleWaveDefinition> newOrderedList = new OrderedList<BattleWaveDefinition>();
            BattleWaveDefinition.orderedListByStage.Add(def.StageID, newOrderedList);
            BattleWaveDefinition.orderedListByStage[def.StageID].Add(def.Priority, def);
        }

        return def;
    }
}
