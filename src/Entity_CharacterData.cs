using UnityEngine;
using System.Collections.Generic;
using System;

//Entity_Character_Dataクラス
public class Entity_CharacterData : ScriptableObject{
	public List<Sheet>  sheets = new List<Sheet>();

    [Serializable]
	public class Sheet{
		public string			name = string.Empty;
		public List<Param>	list = new List<Param>();
	}

    [Serializable]
	public class Param{
		public int		Id;
		public string	NameId;				//名前(Str名)
		public string	FirstLookNameId;	//初見の名前(Str名)
		public string	SecondNameId;		//二つ名(Str名)
		public string	DescriptionId;		//説明(Str名)
		public string	JobId;				//職業(Str名)
		public int		GrowType;			//成長タイプ(PlayerData.GrowType)
		public string	JumpName;			//出会った時のシナリオラベル
		public string	Image;				//画像ファイル名
		public int		charSkillId;		//キャラスキルID
		public int		growVIT;			//成長コスト
		public int		growSTR;
		public int		growINT;
		public int		growAGI;
		public int		growDEX;
		public int		growMEN;
		public bool		isNPC;
		public bool		isDefaultUnlock;	//最初から魂移し可能
		public string	Place;				//出現場所(TownData.Placeの名前)
		public string	Days;				//出現する月齢 "1,2,3" 空なら毎日
		public int		HourStart;			//出現時間 HourStart <= hour < HourEnd
		public int		HourEnd;

		// セーブデータの値 (CharacterDataが読み書きする)
		int friendship = 0;
		bool isUnlock = false;

		Str strName = Str.DUMMY_TEXT;
		Str strFirstLookName = Str.DUMMY_TEXT;
		Str strSecondName = Str.DUMMY_TEXT;
		Str strDescription = Str.DUMMY_TEXT;
		Str strJob = Str.DUMMY_TEXT;
		List<int> listDay = new List<int>();

		/// <summary>
		/// Friendship of 5 or more is middle, 10 or more high, so high also counts as middle.
		/// </summary>
		const int FRIENDSHIP_MIDDLE = 5;
		const int FRIENDSHIP_HIGH = 10;

		/// <summary>
		/// Must run before the name getters or IsMatchPlaceTime; until then they read DUMMY_TEXT
		/// and no day.
		/// </summary>
		public void InitString(){
			strName = StringData.GetStrByName(NameId);
			strFirstLookName = StringData.GetStrByName(FirstLookNameId);
			strSecondName = StringData.GetStrByName(SecondNameId);
			strDescription = StringData.GetStrByName(DescriptionId);
			strJob = StringData.GetStrByName(JobId);
			// Days "1,2,3" becomes the day list; an empty Days leaves it empty.
			Lib.SetIntListByString(listDay, Days);
		}

		public string Name{
			get{ return StringData.Get(strName); }
		}

		public string SecondName{
			get{ return StringData.Get(strSecondName); }
		}

		/// <summary>
		/// Until friendship is gained the bar shows the first-look name instead of the real one.
		/// </summary>
		public string BarName{
			get{ return StringData.Get(friendship == 0 ? strFirstLookName : strName); }
		}

		public string Description{
			get{ return StringData.Get(strDescription); }
		}

		public string Job{
			get{ return StringData.Get(strJob); }
		}

		public string ImagePathFace{
			get{ return "Images/Character/Face/" + Image; }
		}

		public string ImagePathLarge{
			get{ return "Images/Character/Large/" + Image; }
		}

		public bool IsNPC{
			get{ return isNPC; }
		}

		public int Friendship{
			get{ return friendship; }
		}

		public void SetFriendship(int value){
			// No bounds are applied here or in AddFriendship.
			friendship = value;
		}

		public void AddFriendship(int value){
			friendship += value;
		}

		public bool IsFriendshipMiddle(){
			return friendship >= FRIENDSHIP_MIDDLE;
		}

		public bool IsFriendshipHigh(){
			return friendship >= FRIENDSHIP_HIGH;
		}

		public bool IsUnlock{
			get{ return isUnlock; }
		}

		public void SetFlagUnlock(bool isUnlock){
			this.isUnlock = isUnlock;
		}

		// 魂移しできるか
		public bool IsUnlockedCharacter(){
			// A default-unlocked character counts whatever the isUnlock flag says.
			return isDefaultUnlock || isUnlock;
		}

		/// <summary>
		/// An empty Days list matches every day. HourStart above HourEnd runs past midnight, so 20
		/// and 2 match 20:00 to 1:59.
		/// </summary>
		public bool IsMatchPlaceTime(TownData.Place place, int day, int hour){
			// Place must match the enum member's name exactly.
			if( place.ToString() != Place ){
				return false;
			}
			if( listDay.Count > 0 && !listDay.Contains(day) ){
				return false;
			}
			// Equal hours make an empty range, so 8 and 8 match no hour.
			if( HourStart <= HourEnd ){
				return HourStart <= hour && hour < HourEnd;
			}
			return HourStart <= hour || hour < HourEnd;
		}
	};
};
