/*
 * Holds sheets of quest rows as a ScriptableObject, where each Param row keeps raw table values
 * and derives localized text, progress, unlock checks and rewards from them. InitString resolves
 * the string IDs into Str values and parses the unlock day window, so the text accessors and
 * IsUnlock depend on it having run. Progress lives in countKeyAmount, which callers set or add to
 * and which is compared against KeyAmount. GetReward applies at most one reward kind, chosen in a
 * fixed priority, through the player, equipment, item and character singletons.
 */
using System.Collections.Generic;
using UnityEngine;

public class Entity_QuestData : ScriptableObject
{
	public List<Sheet> sheets = new List<Sheet> ();

	[System.Serializable]
	public class Sheet
	{
		public string name = string.Empty;
		public List<Param> list = new List<Param>();
	}
	[System.Serializable]
	public class Param
	{
		public int Id;
		public int Level;
		public string NameStrId;
		public int RequesterTypeId;
		public string RequesterId;
		public int TypeId;
		public string DescFormatStrId;
		public int StageId;
		public string DescShort;
		public int KeyItemId;
		public int KeyEquipId;
		public int KeyMaterialId;
		public int KeyMonsterId;
		public int KeyAmount;
		public int KeyCharId;
		public int KeyInfoId;
		public int RewardItemId;
		public int RewardEquipId;
		public int RewardAmount;
		public int RewardGold;
		public int RewardStone;
		public string CharaQuestClearLabel;
		public string UnlockDayRange;

		/// <summary>
		/// Indexed by TypeId in TypeName, in the same order as QuestType, so TypeId must stay
		/// within 0..3 or that lookup throws.
		/// </summary>
		private Str[] listStyQuestType = new Str[]
		{
			Str.QUEST_TYPE_COLLECTION,Str.QUEST_TYPE_EXAMINATION
			,Str.QUEST_TYPE_SEARCH,Str.QUEST_TYPE_INFORMATION
		};

		public enum QuestType
		{
			Collection,Examination,Search,Information
		}
		public int UnlockLevel;


		public int CountKeyAmount{get{return countKeyAmount;}}

		public void SetCountKeyAmount(int count)
		{
			countKeyAmount = count;
		}

		/// <summary>
		/// Adds to the running count and reports completion, e.g. KeyAmount 5 with count 3, adding
		/// 2 gives 5 and returns true.
		/// </summary>
		public bool AddKeyAmount(int count)
		{
			countKeyAmount += count;
			return IsCompleteKeyAmount();
		}
		public bool IsCompleteKeyAmount()
		{
			// Reaching or passing the target counts as complete, so a KeyAmount of 0 is complete
			// from the start.
			return (KeyAmount <= countKeyAmount);
		}




		public QuestType Type { get{return (QuestType)TypeId;}}

		public string TypeName{get{return StringData.Get(listStyQuestType[TypeId]);}}

		public string RequesterName { get { return StringData.Get(strRequesterName); } }
		public string Name { get { return StringData.Get(strName); } }


		public RequesterType GetRequesterType()
		{
			return (RequesterType)RequesterTypeId;
		}
		public bool IsBarQuest
		{
			get { return (GetRequesterType() == RequesterType.Bar); }
		}
		public bool IsCharacterQuest
		{
			get { return (GetRequesterType() == RequesterType.PlayableCharacter); }
		}

		Str strRequesterName = Str.DUMMY_TEXT;
		Str strName = Str.DUMMY_TEXT;
		Str strDescFormat = Str.DUMMY_TEXT;
		Str strDescShortFormat = Str.DUMMY_TEXT;
		int UnlockDayMin = 0;
		int UnlockDayMax = 0;

		/// <summary>
		/// Must run before Name, RequesterName, GetDesc or IsUnlock. Until then the Str fields are
		/// Str.DUMMY_TEXT, and the day window is 0..0, so only day 0 unlocks.
		/// </summary>
		public void InitString()
		{
			strName = StringData.GetStrByName(NameStrId);
			strDescFormat = StringData.GetStrByName(DescFormatStrId);
			strDescShortFormat = StringData.GetStrByName(DescShort);

			string requesterNameId = RequesterId;
			if (GetRequesterType() == RequesterType.PlayableCharacter)
			{
				// For character quests RequesterId holds a numeric character index rather than a
				// string ID, so the name ID comes from that character's NameId.
				requesterNameId = CharacterData.GetInstance().GetCharacterByIndex(RequestCharacterId).NameId;
			}
			strRequesterName = StringData.GetStrByName(requesterNameId);

			var strDayList = UnlockDayRange.Split('-');
			// A single value such as "5" gives min 5 and max 99999; "3-10" gives min 3 and max 10.
			UnlockDayMax = 99999;
			if (strDayList.Length == 2)
			{
				UnlockDayMin = Lib.StringToInt(strDayList[0]);
				UnlockDayMax = Lib.StringToInt(strDayList[1]);
			}
			else
			{
				UnlockDayMin = Lib.StringToInt(UnlockDayRange);
			}



		}

		public int RequestCharacterId { get{ return Lib.StringToInt(RequesterId);}}
		int countKeyAmount = 0;


		public string GetDesc(Color colorKeyItem,Color colorStage,Color colorItem,Color colorAmount)
		{
			return GetDesc(strDescFormat,colorKeyItem,colorStage,colorItem,colorAmount);
		}
		public string GetDescShort(Color colorKeyItem,Color colorStage,Color colorItem,Color colorAmount)
		{
			return GetDesc(strDescShortFormat,colorKeyItem,colorStage,colorItem,colorAmount);
		}
		/// <summary>
		/// Each placeholder is replaced by its value wrapped in a colour tag; keyamount, monster
		/// and character reuse colorKeyItem. The stage lookup runs on every call whether or not the
		/// format contains {stage}.
		/// </summary>
		public string GetDesc(Str strFormat,Color colorKeyItem,Color colorStage,Color colorItem,Color colorAmount)
		{

			string desc =
				StringData.Get(strFormat)
				.Replace("{item}", Lib.GetStringWithColorTag(NameKeyItem, colorKeyItem))
				.Replace("{stage}", Lib.GetStringWithColorTag(DungeonData.GetInstance().GetData(StageId).Name, colorStage))
				.Replace("{reward}", Lib.GetStringWithColorTag(NameRewardItem, colorItem))
				.Replace("{amount}", Lib.GetStringWithColorTag(RewardAmount.ToString(), colorAmount))
				.Replace("{keyamount}", Lib.GetStringWithColorTag(KeyAmount.ToString(), colorKeyItem))
				.Replace("{monster}", Lib.GetStringWithColorTag(NameMonster, colorKeyItem))
				.Replace("{character}", Lib.GetStringWithColorTag(NameCharacter, colorKeyItem))
			;
			return desc;
		}
		public string NameKeyItem
		{
			get
			{
				string name = "";
				// Only Collection quests name a key item; the other types yield an empty string,
				// so {item} becomes an empty coloured tag.
				if (Type == QuestType.Collection)
				{
					name = GetItemName(KeyItemId, KeyEquipId, KeyMaterialId);
				}
				return name;
			}
		}
		public string NameRewardItem
		{
			get
			{
				string name = "";
				// The materialId of -1 skips the material lookup; a stone reward overrides a gold
				// reward, which overrides the item or equipment name.
				name = GetItemName(RewardItemId, RewardEquipId,-1);
				if (RewardGold > 0)
				{
					name = StringData.Get(Str.QWC_COIN);
				}
				if (RewardStone > 0)
				{
					name = StringData.Get(Str.QWC_STONE);
				}
				return name;
			}
		}

		public string RewardDesc
		{
			get
			{
				// Character quests always describe the soul transfer, whatever reward fields they
				// carry.
				if (IsCharacterQuest)
				{
					return StringData.Get(Str.QWC_SOUL_TRANSFER);
				}

				string desc = StringData.Get(Str.QWC_REWARD_NONE);
				string name = NameRewardItem;
				// An empty reward name leaves the "none" text; otherwise stone is chosen before
				// gold, and gold before the item with its amount.
				if (name != "")
				{
					if (RewardStone > 0)
					{
						desc = string.Format(StringData.Get(Str.QWC_REWARD_FMT_STONE), StringData.Get(Str.QWC_STONE), RewardStone);
					}
					else
					if (RewardGold > 0)
					{
						desc = string.Format(StringData.Get(Str.QWC_REWARD_FMT_COIN), StringData.Get(Str.QWC_COIN), RewardGold);
					}
					else
					{
						desc = string.Format(StringData.Get(Str.QWC_REWARD_ITEM_FMT), name, RewardAmount);
					}
				}
				return desc;
			}
		}
		/// <summary>
		/// Each ID of -1 is skipped, and later lookups overwrite earlier ones, so material wins
		/// over equipment and equipment over item; equipment names are Material followed by Name.
		/// </summary>
		string GetItemName(int itemId,int equipId,int materialId)
		{

			string name = "";
			if (itemId != -1)
			{
				name = ItemData.GetInstance().GetItemData(itemId).Name;
			}
			if (equipId != -1)
			{
				var data = EquipData.GetInstance().GetItemData(equipId);
				name = data.Material + data.Name;
			}
			if (materialId != -1)
			{
				name = MaterialData.GetInstance().GetMaterialData(materialId).Name;
			}

			return name;
		}

		public string NameMonster
		{
			get
			{
				string name = "";
				if (KeyMonsterId != -1)
				{
					var data = MonsterDataTable.GetInstance().GetItemData(KeyMonsterId);
					if (data != null)
					{
						name = data.Name;
					}
				}
				return name;
			}
		}

		public string NameCharacter
		{
			get
			{
				string name = "";
				if (KeyCharId != -1)
				{
					var data = CharacterData.GetInstance().GetCharacterByIndex(KeyCharId);
					if (data != null)
					{
						name = data.Name;
					}
				}
				return name;
			}
		}


		public string GetClearText()
		{
			string text = "";

			// Both branches format Name with the same clear format.
			if (IsCharacterQuest)
			{
				text = string.Format(StringData.Get(Str.QUEST_CLEAR_NORMALFMT), Name);
			}
			else
			{
				QuestType type = Type;
				text = string.Format(StringData.Get(Str.QUEST_CLEAR_NORMALFMT), Name);
			}


			return text;
		}

		/// <summary>
		/// Returns false only when equipment slots or item capacity cannot take RewardAmount, and
		/// in that case nothing is granted. Character quests unlock and save the character and
		/// return true even if the character is not found.
		/// </summary>
		public bool GetReward()
		{

			if (IsCharacterQuest)
			{
				var charaData = CharacterData.GetInstance().GetCharacterByIndex(RequestCharacterId);
				if (charaData != null)
				{
					charaData.SetFlagUnlock(true);
					CharacterData.GetInstance().Save();
				}
				else
				{
					Debug.LogErrorFormat("GetReward: cannot unlock : charaId = {0}", RequestCharacterId);
				}
				return true;
			}

			var playerData = PlayerData.GetInstance();

			// The checks run in the order stone, gold, equipment, item, and the first that matches
			// is the only reward granted.
			if (RewardStone > 0)
			{
				playerData.AddCrystal(RewardStone, true);
				return true;
			}
			if (RewardGold > 0)
			{
				playerData.AddGold(RewardGold);
				return true;
			}
			if (RewardEquipId != -1)
			{
				// All RewardAmount copies must fit before any are added, e.g. 3 copies with 2
				// empty slots returns false and adds none.
				if (EquipManager.GetInstance().GetCountEmptySlot() < RewardAmount)
				{
					return false;
				}
				for (int i = 0; i < RewardAmount; i++)
				{
					EquipManager.GetInstance().AddRewardItem(RewardEquipId);
				}
				return true;
			}
			if (RewardItemId != -1)
			{
				if (!ItemManager.GetInstance().IsCanAddItem(RewardAmount))
				{
					return false;
				}
				for (int i = 0; i < RewardAmount; i++)
				{
					ItemManager.GetInstance().AddItem(RewardItemId);
				}
				return true;
			}

			Debug.LogError("GetItem: reward is none!");
			return true;
		}
		public TreasureEvent.EventType GetRewardItemType()
		{

			// Uses the same equipment-before-item order as GetReward; stone, gold and no-reward
			// quests map to Normal.
			if (RewardEquipId != -1)
			{
				return TreasureEvent.EventType.EquipReplace;
			}
			if (RewardItemId != -1)
			{
				return TreasureEvent.EventType.ItemReplace;
			}
			return TreasureEvent.EventType.Normal;
		}

		public bool IsUnlock(int day,int level)
		{
			// Both day bounds and the level are inclusive, e.g. range "3-10" with UnlockLevel 2
			// unlocks on day 10 at level 2 but not on day 11.
			return (UnlockDayMin <= day && day <= UnlockDayMax && UnlockLevel <= level);
		}

	}

	/// <summary>
	/// RequesterTypeId is cast directly, so 0 is Bar and 1 is PlayableCharacter.
	/// </summary>
	public enum RequesterType
	{
		Bar,
		PlayableCharacter,
	}
}
