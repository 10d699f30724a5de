/*
 * Holds the level table as a Unity asset: each row gives a level, the experience needed for that
 * level-up and five growth values, with no logic of its own.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//Entity_Level_Dataクラス
public class Entity_LevelData : ScriptableObject{
	public List<Sheet>  sheets = new List<Sheet>();

    [Serializable]
	public class Sheet{
		public string         name = string.Empty;
		public List<Param> list = new List<Param>();
	}

    [Serializable]
	public class Param{
		public int Level;              // レベル
		public int Exp;                 // レベルアップEXP
		public int GrowType1;         // 成長率１
		public int GrowType2;         // 成長率２
		public int GrowType3;         // 成長率３
		public int GrowType4;         // 成長率４
		public int GrowType5;         // 成長率５
	};
};
