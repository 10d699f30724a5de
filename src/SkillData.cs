/*
 * Loads the skill table from the Resources asset Data/SkillData into one lazily created shared
 * instance and answers lookups over the first sheet's rows by Id or weapon type. Static helpers
 * pick the Japanese or English name and description from StringData's current language.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillData {
	private const string data_file = "Data/SkillData";
	private static SkillData instance = null;

	private Entity_SkillData	data = null;
	private List< Entity_SkillData.Param >	list;
	public List< Entity_SkillData.Param > ListItem { get { return list; } }

	// シングルトン
	public static SkillData	GetInstance()
	{
		if ( instance == null ) {
			instance = new SkillData();
		}
		return	instance;
	}

	// コンストラクタ
	public SkillData()
	{
		GetExcelData();
	}

	// Excelのデータを取得する
	private void	GetExcelData()
	{
		data = Resources.Load( data_file ) as Entity_SkillData;
		if ( data == null ) {
			Debug.Log( "Excel Data Read Error!" );
			return;
		}
		list = data.sheets[ 0 ].list;
	}

	// アイテムデータを取得する
	public Entity_SkillData.Param	GetItemData( int itemId )
	{
		if ( itemId == -1 ) {
			// スキルを所持していない
			return	null;
		}
		foreach ( Entity_SkillData.Param param in list ) {
			if ( param.Id ==  itemId ) {
				return	param;
			}
		}
		// An unknown id falls back to the first row rather than null, and only non-negative ids
		// are logged: -5 returns list[0] silently, while 7 with no matching row logs first.
		if ( itemId >= 0 ) {
			Debug.LogError( "GetItemData: invalid itemId = " + itemId );
		}
		return	list[ 0 ];
	}

	// 武器種類に対応したスキルを返す
	public Entity_SkillData.Param	GetWeaponSkill( Entity_EquipData.Param.Type type )
	{
		// The first row whose WeaponType matches wins; null when none does.
		foreach ( Entity_SkillData.Param param in list ) {
			if ( param.WeaponType == type ) {
				return	param;
			}
		}
		return	null;
	}

	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------

	// 【静的関数】 必ず適切な文字列が取得できる
	public static string	GetName( Entity_SkillData.Param skillData )
	{
		// Any language other than Japanese uses the English field.
		if ( StringData.IsLangJp() == false ) {
			return	skillData.NameEn;
		}
		else {
			return	skillData.Name;
		}
	}

	// 【静的関数】 必ず適切な文字列が取得できる
	public static string	GetDescription( Entity_SkillData.Param skillData )
	{
		if ( StringData.IsLangJp() == false ) {
			return	skillData.DescEn;
		}
		else {
			return	skillData.DescJp;
		}
	}
}
