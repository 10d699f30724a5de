/*
 * Per-floor event rows for each dungeon, kept in named sheets. They hold the random-event
 * percentages, the rope chance, comma-separated monster and material id lists, the special monster
 * ids and the boss scenario labels. GetRandomNormalMonster and GetRandomMaterial each pick one id
 * from their list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//Entity_Dungeon_Eventクラス
public class Entity_DungeonEvent : ScriptableObject{
	public List<Sheet>  sheets = new List<Sheet>();

    [Serializable]
	public class Sheet{
		public string			name = string.Empty;
		public List<Param>	list = new List<Param>();
	}

    [Serializable]
	public class Param{
		public int	    DungeonId;
		public int	    Floor;	            //階層 1～
		// ランダムイベントの発生率(%)
		public int	    None;
		public int	    Monster;
		public int	    Merchant;
		public int	    Heal;
		public int	    PowerUp;
		public int	    Shining;
		public int	    Devil;
		public int	    God;
		public int	    Chase;
		public int	    Treasure;
		public int	    Rope;	            //行き止まりにロープがある確率(%)

		public string	NormalMonsterIdList;	//通常戦闘のモンスターID "1,2,3"
		public string	MaterialIdList;	        //光る床で拾える素材ID "1,2"
		public int	    MonsterIdBoss;	    //-1: ボス無し
		public int	    MonsterIdGod;
		public int	    MonsterIdMimic;
		public int	    MonsterIdChase1;
		public int	    MonsterIdChase2;
		public string	BossScenarioLabelStart;	//"": 無し
		public string	BossScenarioLabelEnd;	//"": 無し

		// 通常戦闘のモンスターをランダムに選ぶ
		public int GetRandomNormalMonster(){
			return GetRandomId(NormalMonsterIdList);
		}

		// 光る床の素材をランダムに選ぶ
		public int GetRandomMaterial(){
			return GetRandomId(MaterialIdList);
		}

		/// <summary>
		/// Each listed id is equally likely, so repeating an id raises its chance.
		/// </summary>
		int GetRandomId(string idList){
			// The list is parsed again from the string on every call, so the row keeps no parsed
			// state between picks.
			List<int> list = new List<int>();
			Lib.SetIntListByString(list, idList);
			// For example, the list "1,1,2" yields 1 in two picks out of three, because each entry
			// is one candidate.
			return list[Lib.GetRandomValue(list.Count)];
		}
	};
};
