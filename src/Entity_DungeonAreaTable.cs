/*
 * Per-floor layout rows for each dungeon, kept in named sheets. Each row holds room and dead-end
 * counts with their spread, a spring flag, the rare-equipment rate, and comma-separated rarity
 * lists for chests, rare equipment, crystal chests and items.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//Entity_DungeonArea_Tableクラス
public class Entity_DungeonAreaTable : ScriptableObject{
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
		public string	DataFileName;	    //背景画像フォルダ名
		public int	    MaxArea;	        //部屋数
		public int	    MaxDeadEnd;	        //行き止まり数
		public int	    PlusMinus;	        //部屋数と行き止まり数の振れ幅
		public bool	    IsExistSpring;	    //泉がある
		public float	PercentRareEquip;	//レア装備の出現率(%)
		public string	TreasureLvList;	    //宝箱装備のレア度リスト "1,1,2"
		public string	RareEquipLvList;	//レア装備のレア度リスト
		public string	TreasureExLvList;	//結晶宝箱装備のレア度リスト
		public string	ItemeLvList;	    //アイテム・素材のレア度リスト
	};
};
