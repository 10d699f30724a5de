/*
 * Dungeon rows in named sheets: id, difficulty, floor count, a tower flag, and Japanese and
 * English texts. Name and DescNoEvent return whichever language StringData.IsLangJp selects.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//Entity_Dungeon_Dataクラス
public class Entity_DungeonData : ScriptableObject{
	public List<Sheet>  sheets = new List<Sheet>();

    [Serializable]
	public class Sheet{
		public string			name = string.Empty;
		public List<Param>	list = new List<Param>();
	}

    [Serializable]
	public class Param{
		public int	    Id;
		public string	NameJp;	        //名前
		public string	NameEn;	        //名前(英語)
		public int	    Level;	        //難易度
		public int	    MaxFloor;	    //階層数
		public bool	    IsUpStair;	    //上り階段のダンジョン(塔)
		public string	DescNoEventJp;	//イベントが無い時の説明
		public string	DescNoEventEn;	//イベントが無い時の説明(英語)

		public string Name{
			get{
				return StringData.IsLangJp() ? NameJp : NameEn;
			}
		}

		public string DescNoEvent{
			get{
				return StringData.IsLangJp() ? DescNoEventJp : DescNoEventEn;
			}
		}
	};
};
