/*
 * Holds named sheets of skill rows as a ScriptableObject. The language-dependent properties pick
 * the Jp or En column by StringData.IsLangJp, and the integer columns are exposed as enums by
 * direct casts.
 */
using System.Collections.Generic;
using UnityEngine;

public class Entity_SkillData : ScriptableObject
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
		public string NameJp;
		public string NameEn;
		public string DescJp;
		public string DescEn;
		public string DescShortJp;
		public string DescShortEn;
		public int targetType;
		public int skillType;
		public float SkillUpRate;
		public int addSkillType;
		public float AddSkillTypeRate;
		public int WeaponId;
		public string EffectPath;
		public string DescShort2Jp;
		public string DescShort2En;

		public string Name { get { return StringData.IsLangJp() ? NameJp : NameEn; } }
		public string Desc { get { return StringData.IsLangJp() ? DescJp : DescEn; } }
		public string DescShort { get { return StringData.IsLangJp() ? DescShortJp : DescShortEn; } }
		public string DescShort2 { get { return StringData.IsLangJp() ? DescShort2Jp : DescShort2En; } }

		public Entity_EquipData.Param.Type WeaponType
		{
			get
			{
				// Any WeaponId outside 0..23 maps to Max, which means no weapon, e.g. -1 gives Max
				// so IsWeaponSkill is false, while 5 becomes equipment type 5.
				if (WeaponId < 0||WeaponId>=24) return Entity_EquipData.Param.Type.Max;
				return (Entity_EquipData.Param.Type)WeaponId;
			}
		}
		public bool IsWeaponSkill { get { return (WeaponType != Entity_EquipData.Param.Type.Max);} }

		public enum DamageType
		{
			DexPlus,StrPlus,NormalDouble,
			MagUp,
			Thunder,Ice,Fire,
		}
		public enum Target
		{
			Single,All,Random,MySelf,
		}
		public enum PlusSkillType
		{
			None,DefDown,TurnStop,Barrage
		}
		/// <summary>
		/// These casts do no range check, so an out-of-range column value yields an unnamed enum
		/// value.
		/// </summary>
		public Target TargetType{get{return (Target)targetType;}}
		public DamageType Type{get{return (DamageType)skillType;}}
		public PlusSkillType AddSkillType{get{return (PlusSkillType)addSkillType;}}
	}
}
