/*
 * Table of card-level odds in named sheets. Each row covers stat totals below its ParamSum and
 * gives the percent of Lv1, Lv2 and Lv3 cards.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//Entity_CardLevel_Dataクラス
public class Entity_CardLevelData : ScriptableObject{
	public List<Sheet>  sheets = new List<Sheet>();

    [Serializable]
	public class Sheet{
		public string			name = string.Empty;
		public List<Param>	list = new List<Param>();
	}

    [Serializable]
	public class Param{
		public int	    ParamSum;	    //この値未満の能力合計に適用
		public int	    LV1Percent;	    //Lv1カードの割合(%)
		public int	    LV2Percent;	    //Lv2カードの割合(%)
		public int	    LV3Percent;	    //Lv3カードの割合(%)
	};
};
