/*
 * Card rows grouped in named sheets. CardStatus.CopyCardData copies one row's id and level into a
 * hand card and picks its effect from the id.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//Entity_Card_Dataクラス
public class Entity_CardData : ScriptableObject{
	public List<Sheet>  sheets = new List<Sheet>();

    [Serializable]
	public class Sheet{
		public string			name = string.Empty;
		public List<Param>	list = new List<Param>();
	}

    [Serializable]
	public class Param{
		public int	    CardID;		    //カードID 11-15物理 16-20魔法 21-25スキル
		public string	CardImage;	    //画像ファイル名 (Images/Card/)
		public int	    CardLevel;	    //レベル 1-5
	};
};
