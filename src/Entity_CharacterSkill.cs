/*
 * Character skill rows in named sheets. The integer columns skillType, upType and WeaponId are
 * cast to enums by Type, UpType and WeaponType, and Desc picks the Japanese or English text for
 * the current language.
 */
using System.Collections.Generic;
using UnityEngine;

public class Entity_CharacterSkill : ScriptableObject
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
		public int skillType;
		public int upType;
		public int BoostPercent;	// 全体% 20 = 1.2倍
		public int HPPercent;		// HPThreshold: 最大HPのこの%以下で発動
		public float UpPercent;		// HPThreshold時の回避率上昇(%)
		public float UpValue;		// それ以外の回避率上昇(%)
		public int WeaponId;		// AttackBoostByWeapon: Entity_EquipData.Param.Type
		public string DescJp;
		public string DescEn;

		public string Desc { get { return StringData.IsLangJp() ? DescJp : DescEn; } }

		public enum SkillType
		{
			HPThreshold,AttackBoostByWeapon,
		}
		public enum UpValueType
		{
			PhysicalAtk,PhysicalDef,MagicalAtk,MagicalDef,EvasionRate,
		}
		/// <summary>
		/// The stored number is cast directly, so a value outside the enum gives an unnamed
		/// SkillType instead of an error.
		/// </summary>
		public SkillType Type{get{return (SkillType)skillType;}}
		public UpValueType UpType{get{return (UpValueType)upType;}}
		/// <summary>
		/// WeaponId is used only when the skill boosts attack by weapon type; the cast maps it onto
		/// the equipment table's Type enum.
		/// </summary>
		public Entity_EquipData.Param.Type WeaponType{get{return (Entity_EquipData.Param.Type)WeaponId;}}
	}
}
